/*
 * Lets the user configure a plan that backs up the latest pictures: which source folder to read
 * and how many items to process per run. The form shows a two-item drop-down. Item 0 holds the
 * current folder, either as a real path or as the localized name for My Pictures. Item 1 opens a
 * folder browser and writes the chosen path back into item 0. The SourceFolder and MaxCount
 * properties turn those controls into the values the caller reads after the dialog closes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Resources;
using System.Threading;
using System.Configuration;
using Vista.Api;
using XMLSettings;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration{
  /// <summary>
  /// Summary description for ConfigLatestPictures.
  /// </summary>
	public class ConfigLatestPictures : Form{
    private Label label1;
    private Button mOKButton;
    private Button mCancelButton;
    private ComboBox mSourceFolderComboBox;
    private NumericUpDown mMaxCountUpDown;
    private Label label2;
    private Label label3;
    private Vista.Api.FolderBrowserDialog mFolderBrowserDialog;
    private Label label5;
    private Label label4;
    private Label label7;
    private PictureBox mLogoPic;

    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Loads the same localized strings the designer used for the combo items, so the code can
    /// recognize the My Pictures placeholder and the choose-folder entry by their text.
    /// </summary>
    private ResourceManager resourcesMgr = new ResourceManager(typeof(ConfigLatestPictures));

    #region Public Methods and Properties
    /// <summary>
    /// Hold the source folder of the BackupLatestPictures plan.
    /// </summary>
    public string SourceFolder{
      // If the selected text equals the localized My Pictures entry, the user's Pictures path is
      // returned. Any other text is returned as a literal path.
      get{ 
        string selectedFolder = (string)this.mSourceFolderComboBox.SelectedItem;
        if ( String.Compare( selectedFolder, resourcesMgr.GetString("mSourceFolderComboBox.Items")) == 0 ) {
          //MyPictures is selected.
          string myPictures = Environment.SpecialFolder.MyPictures.ToString();
          // The enum member is turned into its name and parsed back to the same value, which is
          // then passed to GetFolderPath.
          return Environment.GetFolderPath ( (Environment.SpecialFolder)Enum.Parse( typeof(Environment.SpecialFolder), myPictures ) ) ;
        }
        else{
          return (string)this.mSourceFolderComboBox.SelectedItem;
        }
      }
      set{ 
        string dir = value;
        
        // The comparison ignores case, so a path that differs from the Pictures folder only in
        // letter case is still shown as the localized My Pictures name.
        if( string.Compare( dir, Environment.GetFolderPath( Environment.SpecialFolder.MyPictures), true)==0 ){
          dir = resourcesMgr.GetString("mSourceFolderComboBox.Items");
        }

        // Only item 0 is replaced; item 1 must stay the choose-folder entry, because the selection
        // handler finds it by its exact text.
        this.mSourceFolderComboBox.Items[0] = dir;
        this.mSourceFolderComboBox.SelectedItem = 0; 

      }
    }

    
    /// <summary>
    /// Hold the maximum number to process for each BackupLatestPictures action.
    /// </summary>
    public int MaxCount{
      // The range is 1 to 1000, from Minimum and Maximum, and the step is 10. The decimal value is
      // cast to int.
      get { return (int)this.mMaxCountUpDown.Value; }
      set { this.mMaxCountUpDown.Value = (Decimal)value; }
    }
    #endregion

    #region Constructors and destructors
    public ConfigLatestPictures(){
		// The UI culture is set from the app setting before InitializeComponent, so the localized
		// resources load in that culture.
		Thread.CurrentThread.CurrentUICulture = new CultureInfo( ConfigurationManager.AppSettings[ "CurrentUICulture"] );

      InitializeComponent();

      // Branding runs after InitializeComponent because it restyles controls that method creates.
      DoBranding();
    }

    protected override void Dispose( bool disposing ){
      if
        ( disposing ){
        if (components != null){
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #endregion

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigLatestPictures));
      this.mFolderBrowserDialog = new Vista.Api.FolderBrowserDialog();
      this.label1 = new System.Windows.Forms.Label();
      this.mOKButton = new System.Windows.Forms.Button();
      this.mCancelButton = new System.Windows.Forms.Button();
      this.mSourceFolderComboBox = new System.Windows.Forms.ComboBox();
      this.mMaxCountUpDown = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.mLogoPic = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.mMaxCountUpDown)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
      this.SuspendLayout();
      // 
      // mFolderBrowserDialog
      // 
      resources.ApplyResources(this.mFolderBrowserDialog, "mFolderBrowserDialog");
      // 
      // label1
      // 
      this.label1.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // mOKButton
      // 
      this.mOKButton.BackColor = System.Drawing.SystemColors.Control;
      this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
      this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.mOKButton.FlatAppearance.BorderSize = 0;
      resources.ApplyResources(this.mOKButton, "mOKButton");
      this.mOKButton.Name = "mOKButton";
      this.mOKButton.UseVisualStyleBackColor = false;
      // 
      // mCancelButton
      // 
      this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
      this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
      this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.mCancelButton.FlatAppearance.BorderSize = 0;
      resources.ApplyResources(this.mCancelButton, "mCancelButton");
      this.mCancelButton.Name = "mCancelButton";
      this.mCancelButton.UseVisualStyleBackColor = false;
      // 
      // mSourceFolderComboBox
      // 
      this.mSourceFolderComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.mSourceFolderComboBox, "mSourceFolderComboBox");
      this.mSourceFolderComboBox.Items.AddRange(new object[] {
            resources.GetString("mSourceFolderComboBox.Items"),
            resources.GetString("mSourceFolderComboBox.Items1")});
      this.mSourceFolderComboBox.Name = "mSourceFolderComboBox";
      this.mSourceFolderComboBox.SelectedIndexChanged += new System.EventHandler(this.mSourceFolderComboBox_SelectedIndexChanged);
      // 
      // mMaxCountUpDown
      // 
      resources.ApplyResources(this.mMaxCountUpDown, "mMaxCountUpDown");
      this.mMaxCountUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
      this.mMaxCountUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      this.mMaxCountUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.mMaxCountUpDown.Name = "mMaxCountUpDown";
      this.mMaxCountUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
      this.mMaxCountUpDown.Validating += new System.ComponentModel.CancelEventHandler(this.mMaxCountUpDown_Validating);
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label3
      // 
      this.label3.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // label5
      // 
      this.label5.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // label4
      // 
      this.label4.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // label7
      // 
      this.label7.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label7, "label7");
      this.label7.Name = "label7";
      // 
      // mLogoPic
      // 
      this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.mLogoPic, "mLogoPic");
      this.mLogoPic.Name = "mLogoPic";
      this.mLogoPic.TabStop = false;
      // 
      // ConfigLatestPictures
      // 
      this.AcceptButton = this.mOKButton;
      resources.ApplyResources(this, "$this");
      this.BackColor = System.Drawing.Color.WhiteSmoke;
      this.CancelButton = this.mCancelButton;
      this.Controls.Add(this.mLogoPic);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.mMaxCountUpDown);
      this.Controls.Add(this.mSourceFolderComboBox);
      this.Controls.Add(this.mOKButton);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.mCancelButton);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label5);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ConfigLatestPictures";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.Load += new System.EventHandler(this.ConfigLatestPictures_Load);
      ((System.ComponentModel.ISupportInitialize)(this.mMaxCountUpDown)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
      this.ResumeLayout(false);

    }

    private void DoBranding() {
    Branding brand = Branding.Instance;
      brand.SetFont(this);   
      brand.SetWindowIcon(this);
      bool windowHasPanelImage = brand.SetWindowBackground(this);
      // Label text colors change only when SetWindowBackground reports a panel image; otherwise
      // the designer colors stay.
      if ( windowHasPanelImage ) {
        brand.SetRegularTextColor(this.label1);
        brand.SetRegularTextColor(this.label2);
        brand.SetRegularTextColor(this.label3);
        brand.SetRegularTextColor(this.label4);
        brand.SetRegularTextColor(this.label5);
        brand.SetRegularTextColor(this.label7);
      }
      brand.SetImage(this.mLogoPic);
      brand.SetButton(this.mCancelButton);
      brand.SetButton(this.mOKButton);
    }

    //==================================ControlEvents=========================================

    private void ConfigLatestPictures_Load(object sender, EventArgs e) {
      // Selects item 0 so the current folder is shown on open. The SelectedIndexChanged this
      // raises does nothing, because index 0 is not the choose-folder entry.
      this.mSourceFolderComboBox.SelectedIndex = 0;
    }

    /// <summary>
    /// When the choose-folder entry is selected, the browser is seeded with item 0 and, on OK, item
    /// 0 is overwritten with the chosen path. Either way the selection returns to index 0 at the
    /// end. That reset raises this handler again, but at index 0 it opens no dialog.
    /// </summary>
    private void mSourceFolderComboBox_SelectedIndexChanged(object sender, EventArgs e){
      try {
        //choice of "Choose Folder..." index=1
        if ( this.mSourceFolderComboBox.SelectedIndex == 
						this.mSourceFolderComboBox.FindStringExact(resourcesMgr.GetString("mSourceFolderComboBox.Items1"))
	      ) {
	        //-------------------------------------------------------------
	        //Let user pick a valid directory.
	        //Reset the comboBox text. If not, user clicks outside the
	        //dialog causes the comboBox to have the (non-existent!) text.
	        //-------------------------------------------------------------

          //selected path must be set, especially when it is the 2nd time around!
          //the path does not reset to the last path unless it is reset here.
          this.mFolderBrowserDialog.SelectedPath = (string)this.mSourceFolderComboBox.Items[0];

	        DialogResult res = this.mFolderBrowserDialog.ShowDialog(this);
	        if ( res == DialogResult.OK ) {
		        // Update the TextBox text with the folder 
		        // name that the user selected in the
		        // FolderBrowserDialog.
		        this.mSourceFolderComboBox.Items[0] = this.mFolderBrowserDialog.SelectedPath;
	        } 

        }
      }
      //the moved/deleted/unshared dirs are all treated as this kind of exceptions.
      catch( System.Runtime.InteropServices.SEHException e0 ){
        // A failure while browsing is logged and explained to the user in a dialog with a link,
        // headed by the branded product name.
        DBG.ERROR("ConfigLatestPictures::mSourceFolderComboBox_SelectedIndexChanged - " + e0.ToString());
        string linkText = resourcesMgr.GetString("Here.Text");
        string linkUrl = "http://support.microsoft.com/kb/941132";
			string product = Branding.Instance.GetName(Branding.NameType.Product);

        MessageBoxWithLinkLabel message = new MessageBoxWithLinkLabel(
          resourcesMgr.GetString("InstallHotFixTitle.Text"),
          String.Format( resourcesMgr.GetString("InstallHotFix.Text"),product,linkText) 
          , linkText, linkUrl);
        message.ShowDialog();
      }
      catch (Exception e0 ){
        //the moved/deleted/unshared dirs are all treated as this kind of exceptions.
        DBG.ERROR("ConfigLatestPictures::mSourceFolderComboBox_SelectedIndexChanged - " + e0.ToString());
      }

      //---------------------------------
      //synchronize the display text!
      //Without this, the display text is 
      //not in sync; this is a combobox!
      //---------------------------------
      this.mSourceFolderComboBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Input is valid if it is in range.
    /// </summary>
    private void mMaxCountUpDown_Validating(object sender, System.ComponentModel.CancelEventArgs e){
      // Mirrors the control's 1 to 1000 range; cancelling keeps focus in the control until the
      // value is in range.
      if ( this.mMaxCountUpDown.Value > 1000 || this.mMaxCountUpDown.Value < 1) 
        e.Cancel = true;
    }
  }
}
