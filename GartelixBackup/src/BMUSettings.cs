/*
 * Builds a fixed-size, localized settings dialog with one tab page holding a group of four check
 * boxes, a text box and labels, above OK, Cancel, Apply and Help buttons. Each constructor first
 * sets the thread's UI culture from the branding language, then creates the controls from
 * culture-specific resources, then applies branding to the font, title and buttons. The second
 * constructor also keeps the given settings object in mSettings.
 */
namespace Galvilix.BMU.Tools
{
	using System.Reflection;
	using System.Resources;
	using System.Threading;
	using System.Globalization;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Security.Permissions;

	using InteropUser32;

	using Galvilix.Utility;
	using Galvilix.EvriMex;
	using Galvilix.Utility.Framework;
	using Galvilix.Interop;

	using Gartelix.Client.UI;

	[PermissionSetAttribute(SecurityAction.LinkDemand,Name="FullTrust")]
	[PermissionSetAttribute(SecurityAction.InheritanceDemand,Name="FullTrust")]
	public class BMUSettings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Null after the parameterless constructor; only the settings constructor assigns it, once
		/// the controls already exist.
		/// </summary>
		private XMLSettings.Settings mSettings;
		private System.Windows.Forms.TabControl tabControl1;


		public BMUSettings()
		{
			// The UI culture must be set before InitializeComponent, because ApplyResources loads
			// the layout and text for the current UI culture.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);
					
			InitializeComponent();
			// Must run after InitializeComponent, because it formats the title text loaded by
			// ApplyResources and styles buttons created there.
			DoBranding();
		}

		public BMUSettings( XMLSettings.Settings settings )
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);
					
			InitializeComponent();
			DoBranding();

			mSettings = settings;
		}


		/// <summary>
		/// OK and Cancel carry DialogResult values and are the form's AcceptButton and
		/// CancelButton, so Enter or Esc ends a ShowDialog call with that result without a click
		/// handler.
		/// </summary>
		private CustomButton mOKButton;
		private CustomButton mCancelButton;
		private CustomButton mApplyButton;
		private CustomButton mHelpButton;


		/// <summary>
		/// Positions, sizes and texts come from ApplyResources by control name, so changing them
		/// means editing the resource files.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BMUSettings));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.mSelectionTabPage = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mOKButton = new Galvilix.Utility.CustomButton();
			this.mCancelButton = new Galvilix.Utility.CustomButton();
			this.mApplyButton = new Galvilix.Utility.CustomButton();
			this.mHelpButton = new Galvilix.Utility.CustomButton();
			this.tabControl1.SuspendLayout();
			this.mSelectionTabPage.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.mSelectionTabPage);
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// mSelectionTabPage
			// 
			this.mSelectionTabPage.BackColor = System.Drawing.Color.WhiteSmoke;
			this.mSelectionTabPage.Controls.Add(this.groupBox1);
			this.mSelectionTabPage.Controls.Add(this.label1);
			resources.ApplyResources(this.mSelectionTabPage, "mSelectionTabPage");
			this.mSelectionTabPage.Name = "mSelectionTabPage";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBox1);
			this.groupBox1.Controls.Add(this.checkBox1);
			this.groupBox1.Controls.Add(this.checkBox2);
			this.groupBox1.Controls.Add(this.checkBox3);
			this.groupBox1.Controls.Add(this.checkBox4);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.ForeColor = System.Drawing.Color.Black;
			this.label2.Name = "label2";
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.ForeColor = System.Drawing.Color.Black;
			this.textBox1.Name = "textBox1";
			// 
			// checkBox1
			// 
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.ForeColor = System.Drawing.Color.Black;
			this.checkBox1.Name = "checkBox1";
			// 
			// checkBox2
			// 
			resources.ApplyResources(this.checkBox2, "checkBox2");
			this.checkBox2.ForeColor = System.Drawing.Color.Black;
			this.checkBox2.Name = "checkBox2";
			// 
			// checkBox3
			// 
			resources.ApplyResources(this.checkBox3, "checkBox3");
			this.checkBox3.ForeColor = System.Drawing.Color.Black;
			this.checkBox3.Name = "checkBox3";
			// 
			// checkBox4
			// 
			resources.ApplyResources(this.checkBox4, "checkBox4");
			this.checkBox4.ForeColor = System.Drawing.Color.Black;
			this.checkBox4.Name = "checkBox4";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// mOKButton
			// 
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.ShieldIcon = false;
			this.mOKButton.TabStop = true;
			// 
			// mCancelButton
			// 
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.mCancelButton, "mCancelButton");
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.ShieldIcon = false;
			this.mCancelButton.TabStop = true;
			// 
			// mApplyButton
			// 
			resources.ApplyResources(this.mApplyButton, "mApplyButton");
			this.mApplyButton.Name = "mApplyButton";
			this.mApplyButton.ShieldIcon = false;
			this.mApplyButton.TabStop = true;
			// 
			// mHelpButton
			// 
			resources.ApplyResources(this.mHelpButton, "mHelpButton");
			this.mHelpButton.Name = "mHelpButton";
			this.mHelpButton.ShieldIcon = false;
			this.mHelpButton.TabStop = true;
			// 
			// BMUSettings
			// 
			this.AcceptButton = this.mOKButton;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.mCancelButton;
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mApplyButton);
			this.Controls.Add(this.mHelpButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BMUSettings";
			this.ShowInTaskbar = false;
			this.tabControl1.ResumeLayout(false);
			this.mSelectionTabPage.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		private System.Windows.Forms.TabPage mSelectionTabPage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBox4;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// Errors from base disposal are logged and swallowed, so this Dispose does not throw
			// from that call.
			try
			{
				base.Dispose( disposing );
			}
			catch( Exception e )
			{
				DBG.ERROR( e.ToString() );
			}
		}

		private void DoBranding()
		{
			Branding brand = Branding.Instance;

			brand.SetFont(this);	

            // The resource title holds a format placeholder filled with the branded name, e.g.
            // "{0} Settings" becomes the name followed by " Settings". A stray brace in the
            // localized text would throw FormatException.
            Text = String.Format(Text, brand.GetName(Branding.NameType.DBU));			

			// Each of the four buttons gets the same style, so a newly added button needs its own
			// call here.
			mOKButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
			mCancelButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
			mApplyButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
			mHelpButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
		}

		#region FormStrings

		/// <summary>
		/// The base name must match the embedded FormStrings resource. Lookups use the UI culture
		/// current at the time of each call.
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = 
			new System.Resources.ResourceManager("Galvilix.BMU.Tools.FormStrings",	
			System.Reflection.Assembly.GetExecutingAssembly());

		#endregion
	}
}
