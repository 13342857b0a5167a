/*
 * Shows a topmost, taskbar-less alert in the bottom-right corner of the working area under the
 * cursor. It reports how many files are affected, or a not-protected message, and offers a
 * more-info button, a remind-later link and an optional offer link. It derives from FadingForm,
 * starts at zero opacity, and Display shows it and then calls Persist. Each action hides the
 * alert, passes the choice to the BMUMonitorShell from the constructor, then closes it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	public class ExpireAlertForm : Galvilix.Utility.FadingForm
	{
		private BMUMonitorShell mShell; 
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());
		private CultureInfo ci = new CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpireAlertForm));
            this.mDesc = new System.Windows.Forms.Label();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mMoreInfoButton = new System.Windows.Forms.Button();
            this.mRemindLaterLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mBoldLabel = new System.Windows.Forms.Label();
            this.mOfferLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mDesc2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mDesc
            // 
            this.mDesc.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mDesc, "mDesc");
            this.mDesc.ForeColor = System.Drawing.Color.Red;
            this.mDesc.Name = "mDesc";
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mMoreInfoButton
            // 
            this.mMoreInfoButton.BackColor = System.Drawing.SystemColors.Control;
            this.mMoreInfoButton.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.mMoreInfoButton, "mMoreInfoButton");
            this.mMoreInfoButton.ForeColor = System.Drawing.Color.Black;
            this.mMoreInfoButton.Name = "mMoreInfoButton";
            this.mMoreInfoButton.UseVisualStyleBackColor = false;
            this.mMoreInfoButton.Click += new System.EventHandler(this.mMoreInfoButton_Click);
            // 
            // mRemindLaterLinkLabel
            // 
            this.mRemindLaterLinkLabel.ActiveLinkColor = System.Drawing.Color.Black;
            this.mRemindLaterLinkLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mRemindLaterLinkLabel, "mRemindLaterLinkLabel");
            this.mRemindLaterLinkLabel.LinkColor = System.Drawing.Color.Black;
            this.mRemindLaterLinkLabel.Name = "mRemindLaterLinkLabel";
            this.mRemindLaterLinkLabel.TabStop = true;
            this.mRemindLaterLinkLabel.UseCompatibleTextRendering = true;
            this.mRemindLaterLinkLabel.VisitedLinkColor = System.Drawing.Color.Black;
            this.mRemindLaterLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mRemindLaterLinkLabel_LinkClicked);
            // 
            // mBoldLabel
            // 
            this.mBoldLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mBoldLabel, "mBoldLabel");
            this.mBoldLabel.ForeColor = System.Drawing.Color.Black;
            this.mBoldLabel.Name = "mBoldLabel";
            // 
            // mOfferLinkLabel
            // 
            this.mOfferLinkLabel.ActiveLinkColor = System.Drawing.Color.Blue;
            this.mOfferLinkLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mOfferLinkLabel, "mOfferLinkLabel");
            this.mOfferLinkLabel.ForeColor = System.Drawing.Color.Blue;
            this.mOfferLinkLabel.LinkColor = System.Drawing.Color.Blue;
            this.mOfferLinkLabel.Name = "mOfferLinkLabel";
            this.mOfferLinkLabel.TabStop = true;
            this.mOfferLinkLabel.UseCompatibleTextRendering = true;
            this.mOfferLinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
            this.mOfferLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mOfferLinkLabel_LinkClicked);
            // 
            // mDesc2
            // 
            this.mDesc2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mDesc2, "mDesc2");
            this.mDesc2.ForeColor = System.Drawing.Color.Black;
            this.mDesc2.Name = "mDesc2";
            // 
            // ExpireAlertForm
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Alert;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.mDesc2);
            this.Controls.Add(this.mOfferLinkLabel);
            this.Controls.Add(this.mBoldLabel);
            this.Controls.Add(this.mRemindLaterLinkLabel);
            this.Controls.Add(this.mMoreInfoButton);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mDesc);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(114)))), ((int)(((byte)(196)))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExpireAlertForm";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Label mDesc;
		private System.Windows.Forms.Button mMoreInfoButton;
		private System.Windows.Forms.LinkLabel mRemindLaterLinkLabel;
		private System.Windows.Forms.Label mBoldLabel;
		private System.Windows.Forms.LinkLabel mOfferLinkLabel;
		private System.Windows.Forms.Label mDesc2;
		private System.Windows.Forms.PictureBox mLogoPic;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ExpireAlertForm(BMUMonitorShell shell, int files, bool bOffer)
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			mShell = shell;
			// A positive count fills {0} in the designer text; zero or a negative count replaces
			// the whole text with the not-protected message.
			if (files > 0)
			{
				mDesc.Text = string.Format(mDesc.Text, files);
			}
			else
			{
				mDesc.Text = FormStrings.FilesNotProtected_Text;
			}
			if (bOffer)
			{
				mOfferLinkLabel.Visible = true;
			}
			else
			{
				mOfferLinkLabel.Visible = false;
			}
			DoBranding();
			UpdateLocation();
			WindowLifetime = 10000; // 10 seconds
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// base.Dispose is wrapped so that an exception from the base teardown is logged
			// instead of leaving Dispose.
			try
			{
				base.Dispose(disposing);
			}
			catch (Exception exc)
			{
				DBG.ERROR("### ExpireAlertForm::Dispose() - " + exc.ToString());
			}
		}

		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			branding.SetFont(this);
			branding.SetWindowIcon(this);

			bool bColored = branding.SetWindowBackground(this);
			if (bColored)
			{
				branding.SetRegularTextColor(mBoldLabel);
				branding.SetRegularTextColor(mDesc2);
				Color textColor = branding.GetColor(Branding.ColorType.QuickLink);
				// Color.Empty means branding defines no QuickLink color, so the designer link
				// colors are kept.
				if (textColor != Color.Empty)
				{
					mRemindLaterLinkLabel.LinkColor = mOfferLinkLabel.LinkColor = textColor;
				}
			}

			string productName = branding.GetName(Branding.NameType.Monitor);
			Text = productName;
			mDesc2.Text = string.Format(mDesc2.Text, productName);
			branding.SetImage(mLogoPic);

			branding.SetButton(mMoreInfoButton);
		}
		#region Methods
		/// <summary>
		/// Uses the working area of the screen that contains the cursor, which excludes the
		/// taskbar, and places the form flush with its right and bottom edges.
		/// </summary>
		private void UpdateLocation()
		{
			Rectangle  rect = Screen.GetWorkingArea(Cursor.Position);
			SetDesktopLocation(rect.Right - Width, rect.Bottom - Height);
		}

		public void Display()
		{
			Show();
			Persist();
		}


		#endregion

		// controls
		private void mMoreInfoButton_Click(object sender, System.EventArgs e)
		{
			// Hide comes first so the alert is gone before the monitor and eval form open; on an
			// exception the error is logged and Close is skipped, leaving the alert hidden.
			try
			{
				Hide();
				mShell.ShowBackupMonitor();
				mShell.ShowEvalForm();
				Close();
			}
			catch (Exception exc)
			{
				DBG.ERROR("### ExpireAlertForm::mMoreInfoButton_Click() - " + exc.ToString());
			}
		}

		private void mRemindLaterLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Hide();
				mShell.DoRemindLater();
				Close();
			}
			catch (Exception exc)
			{
				DBG.ERROR("### ExpireAlertForm::mRemindLaterButton_Click() - " + exc.ToString());
			}
		}

		/// <summary>
		/// Unlike the other handlers this one has no try/catch, and it closes whatever DoPurchase
		/// returns.
		/// </summary>
		private void mOfferLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Hide();
			mShell.DoPurchase();
			Close();
		}
	}
}
