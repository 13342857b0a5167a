using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;
using System.Reflection;
using System.Resources;
using System.Threading;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using XMLSettings;
using Galvilix.BMU;
using Galvilix.BMU.Providers;
using Galvilix.Interop;
using Microsoft.Samples.DPAPI;
using Microsoft.Win32;
using System.Security.Permissions;
using Microsoft.Windows.Forms.Navigation;

namespace Galvilix.BMU.Configuration
{
	partial class SelectProviderType2
        : Page
    {
		#region Embedded Windows Form designer code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectProviderType2));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.mProviderConfigPanelContainer = new Galvilix.EvriMex.UI.ProviderConfigPanelContainer();
			this.mSelectProviderPanel = new System.Windows.Forms.Panel();
			this.mSelectProviderLabel = new System.Windows.Forms.Label();
			this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panelEx3 = new DevComponents.DotNetBar.PanelEx();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.panelEx1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.mProviderConfigPanelContainer.SuspendLayout();
			this.mSelectProviderPanel.SuspendLayout();
			this.panelEx2.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// panelEx1
			// 
			this.panelEx1.Controls.Add(this.label1);
			this.panelEx1.Controls.Add(this.pictureBox1);
			this.panelEx1.Controls.Add(this.label2);
			resources.ApplyResources(this.panelEx1, "panelEx1");
			this.panelEx1.Name = "panelEx1";
			this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx1.Style.BackColor1.Alpha = ((byte)(150));
			this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.White;
			this.panelEx1.Style.BackColor2.Alpha = ((byte)(150));
			this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.White;
			this.panelEx1.Style.BackgroundImage = ((global::System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
			this.panelEx1.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Right;
			this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemBorder;
			this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
			this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.panelEx1.Style.GradientAngle = 90;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Gainsboro;
			this.panel2.Controls.Add(this.mProviderConfigPanelContainer);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// mProviderConfigPanelContainer
			// 
			this.mProviderConfigPanelContainer.BackColor = System.Drawing.Color.Gainsboro;
			this.mProviderConfigPanelContainer.Controls.Add(this.mSelectProviderPanel);
			resources.ApplyResources(this.mProviderConfigPanelContainer, "mProviderConfigPanelContainer");
			this.mProviderConfigPanelContainer.Name = "mProviderConfigPanelContainer";
			this.mProviderConfigPanelContainer.Settings = null;
			// 
			// mSelectProviderPanel
			// 
			this.mSelectProviderPanel.BackColor = System.Drawing.Color.Gainsboro;
			this.mSelectProviderPanel.Controls.Add(this.mSelectProviderLabel);
			resources.ApplyResources(this.mSelectProviderPanel, "mSelectProviderPanel");
			this.mSelectProviderPanel.Name = "mSelectProviderPanel";
			// 
			// mSelectProviderLabel
			// 
			resources.ApplyResources(this.mSelectProviderLabel, "mSelectProviderLabel");
			this.mSelectProviderLabel.Name = "mSelectProviderLabel";
			// 
			// panelEx2
			// 
			this.panelEx2.CanvasColor = System.Drawing.Color.Gainsboro;
			this.panelEx2.Controls.Add(this.panel3);
			this.panelEx2.Controls.Add(this.panel1);
			this.panelEx2.Controls.Add(this.panel2);
			resources.ApplyResources(this.panelEx2, "panelEx2");
			this.panelEx2.Name = "panelEx2";
			this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.Gainsboro;
			this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.Gainsboro;
			this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
			// 
			// panel3
			// 
			this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.Color.Gainsboro;
			this.panel1.Name = "panel1";
			// 
			// panelEx3
			// 
			resources.ApplyResources(this.panelEx3, "panelEx3");
			this.panelEx3.Name = "panelEx3";
			this.panelEx3.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx3.Style.BackColor1.Alpha = ((byte)(150));
			this.panelEx3.Style.BackColor1.Color = System.Drawing.Color.White;
			this.panelEx3.Style.BackColor2.Alpha = ((byte)(150));
			this.panelEx3.Style.BackColor2.Color = System.Drawing.Color.White;
			this.panelEx3.Style.BackgroundImage = global::Galvilix.BMU.FormStrings.Publish2;
			this.panelEx3.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Right;
			this.panelEx3.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemBorder;
			this.panelEx3.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.panelEx3.Style.GradientAngle = 90;
			// 
			// SelectProviderType2
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.panelEx3);
			this.Controls.Add(this.panelEx2);
			this.Controls.Add(this.panelEx1);
			this.Name = "SelectProviderType2";
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			resources.ApplyResources(this, "$this");
			this.Load += new System.EventHandler(this.SelectProviderType2_Load);
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.SelectProviderType2_PageEnter);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.panelEx1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.mProviderConfigPanelContainer.ResumeLayout(false);
			this.mSelectProviderPanel.ResumeLayout(false);
			this.panelEx2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
        private System.ComponentModel.IContainer components;
        ProviderConfigPanelContainer mProviderConfigPanelContainer;
        PictureBox pictureBox1;
        Panel panel2;
        Label label1;
        Label label2;
        Galvilix.Utility.IProgressCallback progressCallback;
        ProgressWindow progressWnd;
        private DevComponents.DotNetBar.PanelEx panelEx1;
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private Panel panel1;
        Hashtable mProviderIcons;
        ArrayList mProviderButtons;
        System.Collections.Hashtable ruleConfig;
        ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
        string mProductName;
        bool bProviderSelected;
        bool bNotValidated = true;
        Guid mProviderId = Guid.Empty;
        private Panel mSelectProviderPanel;
        private Label mSelectProviderLabel;
        private Panel panel3;
        private DevComponents.DotNetBar.PanelEx panelEx3;
        bool mCommitSuccess = false;
        bool mUserCancelled = false;
        ManualResetEvent mWaitHandle = new ManualResetEvent(false);
        Settings mRegisteredProviders;
        string mConfigureDriveLetter = String.Empty;
        String mCompanyName;
        String mTechSupportInfo;
    }
}
