using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Windows.Forms.Navigation;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// The Sharing Circle Information tab of EditSharePlan: whether the circle is private (members
	/// by invitation only) and whether members may add to it.
	/// </summary>
	public class SharingCircleOptions : Page
	{
		private GroupBox mShareTypeGroupBox;
		private RadioButton mPrivateRadioButton;
		private RadioButton mPublicRadioButton;
		private CheckBox mMembersPublishCheckBox;

		public SharingCircleOptions()
		{
			InitializeComponent();
		}

		public void SetShareType(bool privateShare)
		{
			mPrivateRadioButton.Checked = privateShare;
			mPublicRadioButton.Checked = !privateShare;
		}

		public void SetSharePermission(bool canPublish)
		{
			mMembersPublishCheckBox.Checked = canPublish;
		}

		private void InitializeComponent()
		{
			this.mShareTypeGroupBox = new GroupBox();
			this.mPrivateRadioButton = new RadioButton();
			this.mPublicRadioButton = new RadioButton();
			this.mMembersPublishCheckBox = new CheckBox();
			this.mShareTypeGroupBox.SuspendLayout();
			this.SuspendLayout();
			this.mPrivateRadioButton.Location = new Point(12, 20);
			this.mPrivateRadioButton.Size = new Size(400, 20);
			this.mPrivateRadioButton.Name = "mPrivateRadioButton";
			this.mPrivateRadioButton.Text = "Private: only the people I invite can join";
			this.mPublicRadioButton.Location = new Point(12, 44);
			this.mPublicRadioButton.Size = new Size(400, 20);
			this.mPublicRadioButton.Name = "mPublicRadioButton";
			this.mPublicRadioButton.Text = "Public: anyone can find and join this Sharing Circle";
			this.mShareTypeGroupBox.Controls.Add(this.mPrivateRadioButton);
			this.mShareTypeGroupBox.Controls.Add(this.mPublicRadioButton);
			this.mShareTypeGroupBox.Location = new Point(12, 12);
			this.mShareTypeGroupBox.Size = new Size(440, 76);
			this.mShareTypeGroupBox.Name = "mShareTypeGroupBox";
			this.mShareTypeGroupBox.Text = "Who can join";
			this.mMembersPublishCheckBox.Location = new Point(24, 100);
			this.mMembersPublishCheckBox.Size = new Size(420, 20);
			this.mMembersPublishCheckBox.Name = "mMembersPublishCheckBox";
			this.mMembersPublishCheckBox.Text = "Members can add their own files to this Sharing Circle";
			this.BackColor = Color.White;
			this.Controls.Add(this.mShareTypeGroupBox);
			this.Controls.Add(this.mMembersPublishCheckBox);
			this.Name = "SharingCircleOptions";
			this.Size = new Size(470, 140);
			this.mShareTypeGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
