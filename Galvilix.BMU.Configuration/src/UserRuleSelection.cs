using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using XMLSettings;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Lets the user pick which file types of a quick pick are backed up (QuickPick2): the types the
	/// user's rule options file lists for the rule, each with its check box.
	/// </summary>
	public class UserRuleSelection : Form
	{
		private CheckedListBox mExtensionsListBox;
		private Button mOKButton;
		private Button mCancelButton;
		private ProcessingRules.ProcessingRuleRow mRule;
		private ArrayList mTypes = new ArrayList();

		public UserRuleSelection()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The rule whose file types are shown.
		/// </summary>
		public ProcessingRules.ProcessingRuleRow Rule
		{
			get { return mRule; }
			set
			{
				mRule = value;
				Text = value.Description;
				mTypes.Clear();
				mExtensionsListBox.Items.Clear();
				Hashtable extensions = UserRuleDefine.Instance.GetExtensions(value.ID);
				if (extensions != null)
				{
					foreach (ExtType type in extensions.Values)
					{
						mTypes.Add(type);
						mExtensionsListBox.Items.Add(type.Name + " (" + type.Extension2 + ")", type.Enable);
					}
				}
			}
		}

		/// <summary>
		/// The checked types, as file patterns (*.jpg).
		/// </summary>
		public string[] ActiveExtensions
		{
			get
			{
				ArrayList active = new ArrayList();
				foreach (int index in mExtensionsListBox.CheckedIndices)
				{
					active.Add(((ExtType)mTypes[index]).Extension2);
				}
				return (string[])active.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Writes the choice to the user's rule options file ("*.ext,true|false" under the rule id).
		/// </summary>
		public void SaveSetttings()
		{
			Settings options = new Settings("User's Rule options", UserRuleDefine.Instance.UserExtOptionFile());
			for (int i = 0; i < mTypes.Count; i++)
			{
				ExtType type = (ExtType)mTypes[i];
				options.SaveSettingStr(mRule.ID, type.Name, type.Extension2 + "," + mExtensionsListBox.GetItemChecked(i).ToString().ToLower());
			}
		}

		private void InitializeComponent()
		{
			this.mExtensionsListBox = new CheckedListBox();
			this.mOKButton = new Button();
			this.mCancelButton = new Button();
			this.SuspendLayout();
			this.mExtensionsListBox.CheckOnClick = true;
			this.mExtensionsListBox.Location = new Point(12, 12);
			this.mExtensionsListBox.Size = new Size(300, 214);
			this.mExtensionsListBox.Name = "mExtensionsListBox";
			this.mOKButton.DialogResult = DialogResult.OK;
			this.mOKButton.Location = new Point(156, 236);
			this.mOKButton.Size = new Size(75, 25);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Text = "OK";
			this.mCancelButton.DialogResult = DialogResult.Cancel;
			this.mCancelButton.Location = new Point(237, 236);
			this.mCancelButton.Size = new Size(75, 25);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Text = "Cancel";
			this.AcceptButton = this.mOKButton;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new Size(324, 273);
			this.Controls.Add(this.mExtensionsListBox);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserRuleSelection";
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
