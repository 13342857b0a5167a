/*
 * Asks for one e-mail address in a fixed-size dialog and passes it back to the caller. Find, or
 * Enter through AcceptButton, runs mSubmit_Click, which checks the text with
 * ValidateEmail.isValid. A valid address goes into UserToAddToList and the dialog closes with OK.
 * Otherwise a message box appears and the dialog stays open. Cancel or Escape closes it with
 * Cancel and leaves UserToAddToList empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.EvriMex.UI
{
	public class AddUserToShareListDlg : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label mDescriptionLabel;
		private System.Windows.Forms.TextBox mEmailAdressToAdd;
		private System.Windows.Forms.Button mCancel;
		private System.Windows.Forms.Button mSubmit;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Initializes a new instance of the AddUserToShareListDlg class.
		/// </summary>
		public AddUserToShareListDlg()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			// Starts empty rather than null, so a caller reading it after Cancel gets an empty
			// string.
			mUserToAddToList = string.Empty;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddUserToShareListDlg));
            this.mDescriptionLabel = new System.Windows.Forms.Label();
            this.mEmailAdressToAdd = new System.Windows.Forms.TextBox();
            this.mCancel = new System.Windows.Forms.Button();
            this.mSubmit = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mDescriptionLabel
            // 
            this.mDescriptionLabel.Font = new System.Drawing.Font("Arial", 9F);
            this.mDescriptionLabel.Location = new System.Drawing.Point(12, 14);
            this.mDescriptionLabel.Name = "mDescriptionLabel";
            this.mDescriptionLabel.Size = new System.Drawing.Size(420, 37);
            this.mDescriptionLabel.TabIndex = 0;
            this.mDescriptionLabel.Text = "You can find Sharing Circles™ by entering an E-mail address below:";
            // 
            // mEmailAdressToAdd
            // 
            this.mEmailAdressToAdd.Location = new System.Drawing.Point(114, 58);
            this.mEmailAdressToAdd.Name = "mEmailAdressToAdd";
            this.mEmailAdressToAdd.Size = new System.Drawing.Size(303, 20);
            this.mEmailAdressToAdd.TabIndex = 1;
            // 
            // mCancel
            // 
            this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancel.Location = new System.Drawing.Point(342, 88);
            this.mCancel.Name = "mCancel";
            this.mCancel.Size = new System.Drawing.Size(75, 27);
            this.mCancel.TabIndex = 2;
            this.mCancel.Text = "Cancel";
            this.mCancel.UseVisualStyleBackColor = true;
            // 
            // mSubmit
            // 
            this.mSubmit.Location = new System.Drawing.Point(255, 88);
            this.mSubmit.Name = "mSubmit";
            this.mSubmit.Size = new System.Drawing.Size(75, 27);
            this.mSubmit.TabIndex = 3;
            this.mSubmit.Text = "Find";
            this.mSubmit.UseVisualStyleBackColor = true;
            this.mSubmit.Click += new System.EventHandler(this.mSubmit_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 9F);
            this.label1.Location = new System.Drawing.Point(8, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 23);
            this.label1.TabIndex = 4;
            this.label1.Text = "User E-mail: ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // AddUserToShareListDlg
            // 
            this.AcceptButton = this.mSubmit;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.CancelButton = this.mCancel;
            this.ClientSize = new System.Drawing.Size(439, 126);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mSubmit);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mEmailAdressToAdd);
            this.Controls.Add(this.mDescriptionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddUserToShareListDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Find Users";
            this.ResumeLayout(false);
            this.PerformLayout();
		}

		private string mUserToAddToList;
		public string UserToAddToList
		{
			get{ return mUserToAddToList;}
		}

		private void mSubmit_Click(object sender, System.EventArgs e)
		{
			if(ValidateEmail.isValid(mEmailAdressToAdd.Text))
			{
				// Stored exactly as typed, with no trimming.
				mUserToAddToList = mEmailAdressToAdd.Text;
				DialogResult = DialogResult.OK;
				this.Close();
			}
			else
			{
				MessageBox.Show("Your E-mail format is incorrect. Please try again.");
			}
		}
	}
}
