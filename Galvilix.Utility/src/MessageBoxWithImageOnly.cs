/*
 * Shows one bitmap in a dialog whose only control besides the picture is an OK button that closes
 * it. The constructors set the thread's UI culture to the branding language before
 * InitializeComponent, so the designer resources load in that language, and then apply branding.
 * The constructor that takes an image grows or shrinks the window by the same amount as the
 * picture box, so the bitmap is shown at its own size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Galvilix.Utility
{
	public class MessageBoxWithImageOnly : Form
	{
		private System.ComponentModel.IContainer components;

		CustomButton mOKButton;
		System.Windows.Forms.PictureBox mPic;

		System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);
	
		public MessageBoxWithImageOnly()
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			DoBranding();
		}

		public MessageBoxWithImageOnly(string title, Bitmap image)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			DoBranding();
			// The title is set after DoBranding because DoBranding overwrites Text with the
			// product name.
			this.Text = title;
			int diffX = image.Width - mPic.Width;
			int diffY = image.Height - mPic.Height;
			// For example, a 200x100 picture box and a 300x150 image add 100 to the width and 50
			// to the height; a smaller image gives negative differences and shrinks the form.
			this.Size = new Size(this.Width + diffX, this.Height + diffY);
			this.mPic.Size = image.Size;
			this.mPic.Image = image;
		}

		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			branding.SetWindowIcon(this);
			branding.SetWindowBackground(this);
			Text = branding.GetName(Branding.NameType.AutoBackup);

			mOKButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
		}

		private void mOKButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxWithImageOnly));
			this.mOKButton = new Galvilix.Utility.CustomButton();
			this.mPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mOKButton
			// 
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.ShieldIcon = false;
			this.mOKButton.TabStop = true;
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			// 
			// mPic
			// 
			this.mPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mPic, "mPic");
			this.mPic.Name = "mPic";
			this.mPic.TabStop = false;
			// 
			// MessageBoxWithImageOnly
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mPic);
			this.Controls.Add(this.mOKButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageBoxWithImageOnly";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.mPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion	

	}
}
