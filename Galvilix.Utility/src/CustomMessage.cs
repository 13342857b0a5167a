/*
 * Shows a branded dialog with two buttons, two text labels, a logo and a check box. The form
 * records which button closed it and whether the check box was ticked. Both constructors build the
 * controls from resources, save the designed X positions of both buttons and then apply branding.
 * The full constructor then overwrites the icon, image, title, labels and button texts. Both
 * buttons return DialogResult.OK, so after ShowDialog callers tell them apart through
 * Button1Selected and read DontShow.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	public class CustomMessage : System.Windows.Forms.Form
	{
		private int mButton1X;
		private int mButton2X;
		/// <summary>
		/// Stays false if the form is closed any way other than button 1, so that case looks the
		/// same as choosing button 2.
		/// </summary>
		private bool bButton1Selected; // true if button 1 is selected or false if button 2 is selected

		public bool Button1Selected
		{
			get
			{
				return bButton1Selected;
			}
		}
		
		public bool DontShow
		{
			get
			{
				return mDontShowCheckBox.Checked;
			}
		}

		#region InitializeComponent

		private System.Windows.Forms.CheckBox		mDontShowCheckBox;
		private System.Windows.Forms.Label			label1;
		private System.Windows.Forms.Button			mButton2;
		private System.Windows.Forms.PictureBox		mLogoPic;
		private System.Windows.Forms.Label			label2;
		private System.Windows.Forms.Button			mButton1;
		private System.ComponentModel.Container		components;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomMessage));
			this.mDontShowCheckBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mButton2 = new System.Windows.Forms.Button();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.label2 = new System.Windows.Forms.Label();
			this.mButton1 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mDontShowCheckBox
			// 
			resources.ApplyResources(this.mDontShowCheckBox, "mDontShowCheckBox");
			this.mDontShowCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.mDontShowCheckBox.Name = "mDontShowCheckBox";
			this.mDontShowCheckBox.UseVisualStyleBackColor = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Name = "label1";
			// 
			// mButton2
			// 
			resources.ApplyResources(this.mButton2, "mButton2");
			this.mButton2.BackColor = System.Drawing.SystemColors.Control;
			this.mButton2.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mButton2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mButton2.FlatAppearance.BorderSize = 0;
			this.mButton2.Name = "mButton2";
			this.mButton2.UseVisualStyleBackColor = false;
			this.mButton2.Click += new System.EventHandler(this.mButton2_Click);
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Name = "label2";
			// 
			// mButton1
			// 
			resources.ApplyResources(this.mButton1, "mButton1");
			this.mButton1.BackColor = System.Drawing.SystemColors.Control;
			this.mButton1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mButton1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mButton1.FlatAppearance.BorderSize = 0;
			this.mButton1.Name = "mButton1";
			this.mButton1.UseVisualStyleBackColor = false;
			this.mButton1.Click += new System.EventHandler(this.mButton1_Click);
			// 
			// CustomMessage
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mButton1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mButton2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mDontShowCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomMessage";
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		public CustomMessage()
		{
			InitializeComponent();

			// These are read right after InitializeComponent, before anything moves the buttons.
			// SetVisible relies on them to restore the two-button layout after a one-button layout
			// has shifted a button.
			mButton1X = mButton1.Location.X;
			mButton2X = mButton2.Location.X;

			DoBranding();
		}

		public CustomMessage(Branding.IconType iType, string title, string label1, string label2, string button1, string button2)
		{
			InitializeComponent();

			mButton1X = mButton1.Location.X;
			mButton2X = mButton2.Location.X;

			DoBranding();
			SetImage(iType);
			SetTitle(title);
			SetLabel1(label1);
			SetLabel2(label2);
			SetButton1Text(button1);
			SetButton2Text(button2);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Branding
		/// </summary>
		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			branding.SetWindowIcon(this);
			
			// Retrieve the colors of the background and any text.  We'll manually color ourselves.
			bool windowbackground = branding.SetWindowBackground(this);
			// Label and check box text colors are branded only when SetWindowBackground returns
			// true.
			if (windowbackground)
			{
				branding.SetRegularTextColor(this.label1);
				branding.SetRegularTextColor(this.label2);
				branding.SetRegularTextColor(this.mDontShowCheckBox);
			}
			branding.SetImage(this.mLogoPic);

			branding.SetButton(this.mButton1);
			branding.SetButton(this.mButton2);

			string sSoftware = branding.GetName(Branding.NameType.AutoShare);
			this.Text = sSoftware;

			// The resource text is used as a format string, and {0} becomes the product name. The
			// full constructor then replaces it, so strings passed to it are shown without
			// formatting.
			this.label1.Text = string.Format(label1.Text, sSoftware);
			this.label2.Text = string.Format(label2.Text, sSoftware);
		}

		/// <summary>
		/// SetImage
		/// </summary>
		public void SetImage(Branding.IconType iType)
		{
			Branding branding = Branding.Instance;
			branding.SetWindowIcon(this, iType);

			// Any other icon type keeps the logo set by DoBranding.
			switch (iType)
			{
				case Branding.IconType.AutoBackupIcon:
					branding.SetImage(mLogoPic, Branding.ImageType.AutoBackupImage);
					break;

				case Branding.IconType.AutoSyncIcon:
					branding.SetImage(mLogoPic, Branding.ImageType.AutoSyncImage);
					break;

				case Branding.IconType.RestoreIcon:
					branding.SetImage(mLogoPic, Branding.ImageType.RestoreImage);
					break;
			}
		}

		public void SetTitle(string text)
		{
			this.Text = text;
		}

		public void SetLabel1(string text)
		{
			this.label1.Text = text;
		}

		public void SetLabel2(string text)
		{
			this.label2.Text = text;
		}

		public void SetButton1Text(string text)
		{
			this.mButton1.Text = text;
		}

		public void SetButton2Text(string text)
		{
			this.mButton2.Text = text;
		}

		public void SetVisible(bool button1Visible, bool button2Visible)
		{
			mButton1.Visible = button1Visible;
			mButton2.Visible = button2Visible;
			if (button1Visible && button2Visible)
			{
				mButton1.Location = new Point(mButton1X, mButton1.Location.Y);
				mButton2.Location = new Point(mButton2X, mButton2.Location.Y);
			}
			else 
			{
				Button button = mButton1;
				if (button2Visible)
					button = mButton2;
				// Only one button is shown. It goes to button 1's current X plus half of button
				// 1's width, at button 1's Y. For example, with X=100 and Width=80 it lands at
				// X=140.
				button.Location = new Point(mButton1.Location.X + mButton1.Width/2, mButton1.Location.Y);
			}
		}

		private void mButton1_Click(object sender, System.EventArgs e)
		{
			bButton1Selected = true;
			Close();
		}

		private void mButton2_Click(object sender, System.EventArgs e)
		{
			bButton1Selected = false;
			Close();
		}
	}
}
