/*
 * The last wizard page: it confirms a backup plan, commits its provider settings and, if the user
 * agrees, sends the configuration as feedback. On entry it reads the shared wizard hashtable from
 * Frame.Tag and fills the page text with the product and instance names. GoNextPage runs
 * DoCommitProc on a thread-pool thread while a modal progress window is shown. It then reads the
 * success and cancel flags that thread set. On success it stores the send-info choice and starts a
 * SendConfigInfoThread, which collects the current, previous and rule configuration and submits it
 * as an error report.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using Galvilix.Utility;
using Galvilix.Interop;
using System.Threading;
using System.Globalization;
using System.Configuration;
using Microsoft.Windows.Forms.Navigation;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.BMU.Configuration{
  /// <summary>
  /// Summary description for Confirm.
  /// </summary>
  [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
  [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class Confirm : Page{
    private System.ComponentModel.Container components = null;
    private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings",System.Reflection.Assembly.GetExecutingAssembly());
    /// <summary>
    /// Wizard state taken from Frame.Tag. It is read for provider_instance_name,
    /// config_panel_container, provider_instance_settings, task and configured_rules.
    /// </summary>
    private Hashtable mRuleConfig;
    private Galvilix.Utility.IProgressCallback progressCallback = null;
    private ProgressWindow progressWnd = null;

    /// <summary>
    /// Written by DoCommitProc on the pool thread and read by GoNextPage after the progress dialog
    /// returns.
    /// </summary>
    bool mCommitSuccess = false;
    bool mUserCancelled = false;
    string mProductName;
    string mCompanyName;
    string mTechSupportInfo;
    string mBackupPlanLabel;

    /// <summary>
    /// Kept so that a second sender is not started while an earlier one is still alive.
    /// </summary>
    Thread mSendConfigInfoThread = null;

    private Galvilix.EvriMex.UI.ProviderConfigPanelContainer mProviderConfigPanelContainer;
    private DevComponents.DotNetBar.PanelEx panelEx1;
    private DevComponents.DotNetBar.PanelEx panelEx2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.CheckBox mSendInfoCheckBox;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label6;

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Confirm));
      this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
      this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.mSendInfoCheckBox = new System.Windows.Forms.CheckBox();
      this.label6 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.panelEx2.SuspendLayout();
      this.SuspendLayout();
      // 
      // panelEx1
      // 
      resources.ApplyResources(this.panelEx1, "panelEx1");
      this.panelEx1.Name = "panelEx1";
      this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
      this.panelEx1.Style.BackColor1.Alpha = ((byte)(200));
      this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
      this.panelEx1.Style.BackColor2.Alpha = ((byte)(200));
      this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
      this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
      this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
      this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
      this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
      this.panelEx1.Style.GradientAngle = 90;
      // 
      // panelEx2
      // 
      this.panelEx2.CanvasColor = System.Drawing.SystemColors.Control;
      this.panelEx2.Controls.Add(this.label5);
      this.panelEx2.Controls.Add(this.label4);
      this.panelEx2.Controls.Add(this.mSendInfoCheckBox);
      this.panelEx2.Controls.Add(this.label6);
      this.panelEx2.Controls.Add(this.label3);
      this.panelEx2.Controls.Add(this.label2);
      resources.ApplyResources(this.panelEx2, "panelEx2");
      this.panelEx2.Name = "panelEx2";
      this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
      this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
      this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
      this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
      this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
      this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
      this.panelEx2.Style.GradientAngle = 90;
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
      this.label4.ForeColor = System.Drawing.SystemColors.WindowText;
      this.label4.Name = "label4";
      // 
      // mSendInfoCheckBox
      // 
      this.mSendInfoCheckBox.BackColor = System.Drawing.Color.Transparent;
      this.mSendInfoCheckBox.Checked = true;
      this.mSendInfoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
      resources.ApplyResources(this.mSendInfoCheckBox, "mSendInfoCheckBox");
      this.mSendInfoCheckBox.Name = "mSendInfoCheckBox";
      this.mSendInfoCheckBox.UseVisualStyleBackColor = false;
      this.mSendInfoCheckBox.CheckedChanged += new System.EventHandler(this.mSendInfoCheckBox_CheckedChanged);
      // 
      // label6
      // 
      this.label6.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // label3
      // 
      this.label3.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label3, "label3");
      this.label3.ForeColor = System.Drawing.Color.Black;
      this.label3.Name = "label3";
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.label2, "label2");
      this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
      this.label2.Name = "label2";
      // 
      // Confirm
      // 
      this.BackColor = System.Drawing.Color.WhiteSmoke;
      this.Controls.Add(this.panelEx2);
      this.Controls.Add(this.panelEx1);
      this.Name = "Confirm";
      this.ScrollBars = System.Windows.Forms.ScrollBars.None;
      resources.ApplyResources(this, "$this");
      this.Load += new System.EventHandler(this.Confirm_Load);
      this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.Confirm_PageEnter);
      this.panelEx2.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

  // Constructors and destructors
  #region Constructors and destructors

    /// <summary>
    ///  Constructs a new instance of this class.
    /// </summary>
    public Confirm(){
		Thread.CurrentThread.CurrentUICulture = new CultureInfo( ConfigurationManager.AppSettings["CurrentUICulture"]);
      InitializeComponent();

      DoBranding();	

      mDescription = "";

      // Keeps the unformatted label2 text as a template, so each page entry formats from
      // placeholders again and not from text already filled in.
      mBackupPlanLabel = label2.Text;

      // Marks this page as the wizard's final page.
      mIsLastPage = true;
    }

    /// <summary>
    ///  Disposes the object.
    /// </summary>
    protected override void Dispose( bool disposing ){
      // The IsDisposed guard makes repeated Dispose calls do nothing. Exceptions from the base
      // dispose are logged and not rethrown.
      if (!IsDisposed){
        try{
          if (disposing){
            if (components != null){
              components.Dispose();
            }
          }
        }
        finally{
          try{
            base.Dispose(disposing);
          }
          catch (Exception e){
            DBG.ERROR("### Confirm::Dispose() " + e.ToString());
          }
        }
      }
    }
  #endregion
  
 
    private void DoBranding(){
      Branding brand = Branding.Instance;
      brand.SetFont(this);   
      brand.SetWindowBackground(this);
      brand.SetPanelImage(this.panelEx1);
      mProductName = brand.GetName(Branding.NameType.Product);
      mCompanyName = brand.GetName(Branding.NameType.Company);
      mTechSupportInfo = brand.GetName(Branding.URLType.TechSupport);
    }

    private void Confirm_Load(object sender, System.EventArgs e){
      // The stored setting defaults to "True" when absent. Setting Checked here can raise
      // CheckedChanged, which writes the value back.
      bool sendConfigInfo = System.Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Configuration, "Setting","SendConfigInfo", Boolean.TrueString));
      this.mSendInfoCheckBox.Checked = sendConfigInfo;
    }


    private void Confirm_PageEnter(object sender, PageEventArgs e){

      // The page must be hosted in a ConfigWizard; otherwise wizard is null and the next call
      // throws.
      ConfigWizard wizard = this.ParentForm as ConfigWizard;
      wizard.SetStepNumber(0);

      mRuleConfig = (Hashtable)Frame.Tag;

      //----------------------
      // Expand string tokens.
      //----------------------
      ResourceManager resources = new ResourceManager(typeof(Confirm));

      if ( mRuleConfig.ContainsKey("provider_instance_name") ){
        string providerInstanceName = (string)mRuleConfig["provider_instance_name"];

        // Example: a template with {0} and {1}, product P and instance I, gives text naming P and
        // I.
        label2.Text = String.Format(mBackupPlanLabel,mProductName,providerInstanceName);
        label3.Text = String.Format(label3.Text, mProductName);
        label4.Text = String.Format(label4.Text, mProductName);
      }

      //-----------------------------------------------------
      // Fetch provider configuration panels.
      //-----------------------------------------------------
      mProviderConfigPanelContainer = (Galvilix.EvriMex.UI.ProviderConfigPanelContainer) mRuleConfig["config_panel_container"];
    }


    /// <summary>
    /// Perform final operations using the callback methods.
    /// </summary>
    /// <returns>true if it's ok to proceed to the next page.</returns>
    public override bool GoNextPage() {
      this.resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings",System.Reflection.Assembly.GetExecutingAssembly());

      try{
			progressWnd = new Galvilix.Utility.ProgressWindow(Branding.NameType.Product);
			// The commit runs off the UI thread while ShowDialog blocks here. The progress window
			// is passed as the work item's state so the worker can report progress to it.
			ThreadPool.QueueUserWorkItem(new WaitCallback(DoCommitProc), progressWnd);		
			progressWnd.ShowDialog(mProviderConfigPanelContainer);
			// Waits one second after the dialog returns, then closes the window.
			Thread.Sleep(1000);
			progressWnd.Close();		

			Cursor.Current = System.Windows.Forms.Cursors.Default;

        // The cancel flag is cleared so the next attempt starts clean; returning false keeps the
        // wizard on this page.
        if ( mUserCancelled ){
          mUserCancelled = false;
          return false;
        }

        // A failed commit shows the branded error message with company and support info, and the
        // wizard stays on this page.
        if ( !mCommitSuccess ){
          MessageBox.Show(this,
             String.Format( resourcesFormStrings.GetString("MessageBoxSettingError.Text"), this.mCompanyName, this.mTechSupportInfo ),
             resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
             MessageBoxButtons.OK, MessageBoxIcon.Error );                                                   
          return false;
        }
      }
      catch(Exception e){
        MessageBox.Show(this,
          String.Format( resourcesFormStrings.GetString("MessageBoxSettingError.Text"), this.mCompanyName, this.mTechSupportInfo ),
          resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
          MessageBoxButtons.OK, MessageBoxIcon.Error );                                       
        DBG.ERROR("### Confirm::GoNextPage() - " + e.ToString());
        return false;
      }

			DBG.INFO("Confirm::GoNextPage() - Config:");
			// Each wizard key and value is logged before saving.
			foreach( string key in mRuleConfig.Keys ){
			    DBG.INFO("Confirm::GoNextPage() - key = " + key + 
                  ", value = " + Convert.ToString(mRuleConfig[key]));
			}

      XMLSettings.Settings instanceSettings = (XMLSettings.Settings)mRuleConfig["provider_instance_settings"];
			// The send-info choice is stored in the provider instance settings as "True" or
			// "False".
			instanceSettings.SaveSettingStr("ProviderSettings","SendConfig", mSendInfoCheckBox.Checked.ToString() );     

      if ( mSendInfoCheckBox.Checked ) {
			  // A new sender starts only if none exists or the previous one has finished.
			  if ( mSendConfigInfoThread == null || !mSendConfigInfoThread.IsAlive ){
				  SendConfigInfoThread sendConfigInfoThread = new SendConfigInfoThread((Hashtable)Frame.Tag, instanceSettings);
	  			
				  mSendConfigInfoThread = new Thread(new ThreadStart(sendConfigInfoThread.SendConfigInfo));
				  mSendConfigInfoThread.Start();
			  }
		  }
      return true;
    }

    /// <summary>
		/// Commit provider settings to the provider instance file!
    /// </summary>
    /// <param name="status"></param>
    private void DoCommitProc(object status) {
      try {
		// Thread-pool threads do not take the UI thread's culture, so it is set again here before
		// localized strings are read.
		Thread.CurrentThread.CurrentUICulture = new CultureInfo( ConfigurationManager.AppSettings["CurrentUICulture"]);
        progressCallback = status as IProgressCallback;
        // Progress runs 0 to 100: 25 before the commit, 75 after it, and 100 in finally.
        progressCallback.Begin(0, 100);
        progressCallback.SetRange(0, 100);
        progressCallback.SetText(this.resourcesFormStrings.GetString("Committing.Text")); 
        Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

        progressCallback.StepTo(25);

        // Get the instance file name.
        mRuleConfig = (Hashtable)Frame.Tag;
        XMLSettings.Settings instanceSettings = (XMLSettings.Settings)mRuleConfig["provider_instance_settings"];
        
        //save all settings to the instance settings file!
        mCommitSuccess = mProviderConfigPanelContainer.CommitConfiguration(instanceSettings, (Galvilix.EvriMex.Providers.RuleTask)mRuleConfig["task"]);

        // An abort requested during the commit is reported as a cancel, not a failure. The finally
        // block still runs.
        if (progressCallback.IsAborting) {
          mUserCancelled = true;
          return;
        }
        progressCallback.StepTo(75);
      }
      catch(Exception e) {
        DBG.ERROR("### Confirm::DoCommitProc() - " + e.ToString());
        mCommitSuccess = false;
      }
      finally {
        // The cursor reset, the step to 100 and End run on success, abort and exception alike.
        // progressCallback is null only if the status object was not an IProgressCallback.
        Cursor.Current = System.Windows.Forms.Cursors.Default;

        if(progressCallback != null) {
          progressCallback.StepTo(100);
          progressCallback.End();
        }
      }
    }

    private void mSendInfoCheckBox_CheckedChanged(object sender, System.EventArgs e) {
      // Each toggle is saved at once to the application configuration, separate from the
      // per-instance SendConfig value saved in GoNextPage.
      ConfigManager.Instance.SaveSettingStr( ConfigManager.ConfigFile.Configuration, "Setting", "SendConfigInfo", this.mSendInfoCheckBox.Checked.ToString() );
    }
	}

  /// <summary>
  /// Summary description for SendConfigInfoThread.
  /// </summary>
  public class SendConfigInfoThread {
    Hashtable mRuleConfig;
    XMLSettings.Settings mInstanceSettings;

    ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings",System.Reflection.Assembly.GetExecutingAssembly());
		
		/// <summary>
		/// Holds the wizard hashtable and instance settings so SendConfigInfo can run on its own
		/// thread after the page has moved on.
		/// </summary>
		public SendConfigInfoThread(Hashtable ruleConfig, XMLSettings.Settings instanceSettings){
			mRuleConfig = ruleConfig;
			mInstanceSettings = instanceSettings;
		}

		public void SendConfigInfo(){

			// Nothing is sent without an internet connection.
			if ( !NetWatcher.IsInternetConnected() )
				return;

			FeedbackForm feedbackform = new FeedbackForm();

			try{
				// Current configuration is always added; previous configuration only when
				// configinfo reports at least one entry.
				ProviderConfigInfo configinfo = new ProviderConfigInfo(ConfigManager.Instance.InstanceDir);
				feedbackform.AddInfo(resourcesFormStrings.GetString("CurrentConfigText.Text") , configinfo.GetCurrentConfigInfo(mRuleConfig));
				if ( configinfo.Count()>0 )
					feedbackform.AddInfo(resourcesFormStrings.GetString("PreviousConfigText.Text"), configinfo.GetPreviousConfigInfo());

				ProcessingRules rules = (ProcessingRules)mRuleConfig["configured_rules"];
				feedbackform.AddInfo(resourcesFormStrings.GetString("RulesText.Text"), rules.GetXml());
			}
			catch ( Exception ex ){
				DBG.ERROR("### Confirm::SendConfigInfo() - " + ex.ToString());
			}

			try{
				// Reads AnonymousID from the registry, falling back to a fresh GUID string, which
				// is used to tag the report.
				string anonymousID = (string)RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				ErrorReport exitreport = feedbackform.Report;
				// Project, area and description identify the report as a configuration submission.
				exitreport.Project = "Configuration";
				exitreport.Area = "AutoBackup";
				exitreport.Description = "Config " + anonymousID;
				exitreport.Submit();
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
			catch ( Exception ex ){
				DBG.ERROR("### Confirm::SendConfigInfo() - Failed to submit config info: " + ex.ToString());
			}
		}

	}
}
