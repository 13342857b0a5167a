/*
 * Shows a wizard page with a splash image and a checkbox over it, both built by
 * InitializeComponent, which the constructor calls. Advancing sets a flag on the shared
 * ConfigManager instance, then navigates to SelectProviderType2. Each toggle of the checkbox saves
 * its state to the app config at once, so leaving the page saves nothing further.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Windows.Forms.Navigation;

using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
	#region Page3

	/// <summary>
	/// A new page
	/// </summary>
	public class AutoShareSplashPage : Page
	{

		#region Instance Variables (3) 

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.PictureBox pictureBox1;
		private CheckBox mDontShowCheckBox;

		#endregion Instance Variables 

		#region Methods (2) 

		// Protected Methods (1) 

		protected override void Dispose(bool disposing)
		{
			// The null check is needed because InitializeComponent never assigns components.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// Private Methods (1) 

		/// <summary>
		///  required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.mDontShowCheckBox = new CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::Galvilix.BMU.FormStrings.splash1;
			this.pictureBox1.Location = new System.Drawing.Point(4, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(755, 403);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// mDontShowCheckBox
			// 
			this.mDontShowCheckBox.AutoSize = true;
			this.mDontShowCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.mDontShowCheckBox.Location = new System.Drawing.Point(294, 351);
			this.mDontShowCheckBox.Name = "mDontShowCheckBox";
			this.mDontShowCheckBox.Size = new System.Drawing.Size(182, 17);
			this.mDontShowCheckBox.TabIndex = 2;
			this.mDontShowCheckBox.Text = "Do not show this message again.";
			this.mDontShowCheckBox.UseVisualStyleBackColor = false;
			this.mDontShowCheckBox.CheckedChanged += new System.EventHandler(this.mDontShowCheckBox_CheckedChanged);
			// 
			// AutoShareSplashPage
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.mDontShowCheckBox);
			this.Controls.Add(this.pictureBox1);
			this.Name = "AutoShareSplashPage";
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.Size = new System.Drawing.Size(775, 403);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Methods 

		#region Constructors (1) 

		public AutoShareSplashPage()
		{
			InitializeComponent();
		}

		#endregion Constructors 

		#region Overriden Methods (1) 

		public override bool GoNextPage()
		{
			ConfigManager config = ConfigManager.Instance;

			// The flag is set before Go, so it is already in place when the next page appears.
			config.IsFromSplashScreen = true;

			Go(typeof(SelectProviderType2));
			return true;
		}

		#endregion Overriden Methods 

		private void mDontShowCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.App, "Behavior", "ShowSplashScreen", mDontShowCheckBox.Checked.ToString());
		}
	}

	#endregion Page3
}
