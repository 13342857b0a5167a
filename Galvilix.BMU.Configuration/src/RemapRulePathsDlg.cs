using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Security.Principal;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for RemapRulePathsDlg.
	/// </summary>
	public class RemapRulePathsDlg : System.Windows.Forms.Form
	{
        /// <summary>
        /// Both resource managers read the same FormStrings resources.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

        private System.Resources.ResourceManager mResources = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

        private Label mUserRuleLabel;
        private ListViewItemHover mBadRuleList;
        private Button mCancelButton;
        private Label mNonUserRuleLabel;
        private Button mRemapButton;

        private ProcessingRules mRules = null;
        private bool mCheckUserRules = false;
        private string mDocumentsAndSettings = string.Empty;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.Windows.Forms.ToolTip mListViewToolTip;
        private System.Windows.Forms.ColumnHeader mRuleNameColumn;
        private System.Windows.Forms.ColumnHeader mPathColumn;
        private System.Windows.Forms.Label mUserRuleCancelLabel;

        public RemapRulePathsDlg(ProcessingRules rules, bool checkUserRules)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            DoBranding();
            mDocumentsAndSettings = SpecialPaths.GetSpecialPath("[DocumentsAndSettingsFolder]");

            mRules = rules;
            mCheckUserRules = checkUserRules;

            if (mCheckUserRules)
            {
                // The label text holds a {0} placeholder that receives the current user name.
                mUserRuleLabel.Text = string.Format(mUserRuleLabel.Text, System.Environment.UserName);
                mUserRuleLabel.Visible = true;
                mUserRuleCancelLabel.Visible = true;
                mNonUserRuleLabel.Visible = false;
                mRemapButton.Visible = true;
            }
            else
            {
                mUserRuleLabel.Visible = false;
                mUserRuleCancelLabel.Visible = false;
                mNonUserRuleLabel.Visible = true;

                // Move the list view up to take the place of the removed label.
                mBadRuleList.Location = new Point(mBadRuleList.Location.X, mUserRuleCancelLabel.Location.Y + 15);
                // The list grows into the space the hidden labels leave, keeping the bottom edge
                // near where it was.
                mBadRuleList.Height += mNonUserRuleLabel.Height - 15;
                mRemapButton.Visible = false;
                mCancelButton.Text = resourcesFormStrings.GetString("OK.Text");
                // The single remaining button takes the Remap button's place and becomes the
                // default, so Enter closes the dialog.
                mCancelButton.Location = mRemapButton.Location;
                this.AcceptButton = mCancelButton;
                this.Height -= mUserRuleCancelLabel.Height;
            }

            InitRuleListView();
        }

        private void InitRuleListView()
        {
            // A rooted drive path contains ":" followed by the separator, as in "C:\".
            string pathSeperators = ":" + Path.DirectorySeparatorChar;

            // Get the different paths and valid status for the paths in the processing rules.
            foreach (ProcessingRules.ProcessingRuleRow ruleRow in mRules.ProcessingRule)
            {
                if (ruleRow.Enabled)
                {
                    // Get the paths for the rule row.
                    PathSpec[] pathSpecArray = ProcessingRulesHelper.GetPathsForRule(ruleRow);

                    // Only show absolute paths.
                    // We attempt to rewrite portions of the absolute path relative to user's My Documents folder. 
                    //  e.g. C:\Documents and Settings\<user>\My Documents => C:\Documents and Settings\%username%\My Documents

                    // But other paths will not resolve and only show as regular directory paths.
                    foreach (PathSpec pathSpec in pathSpecArray)
                    {
                        // Unrooted path (non-absolute) will be missing the drive letter.
                        string ruleDescription = ruleRow.Description;
                        if (pathSpec.Path.IndexOf(pathSeperators) == -1)
                        {
                            // Relative paths cannot be checked against the disk, so they are never
                            // listed.
                            continue;
                        }

                        // Ignore rules that have a single directory separator as the last char.
                        if (pathSpec.Path.EndsWith(pathSeperators))
                        {
                            // A bare drive root such as "C:\" is skipped.
                            continue;
                        }

                        // We attempt to rewrite portions of the absolute path relative to user's My Documents folder. 
                        if (mCheckUserRules)
                        {
                            // We attempt to rewrite portions of the absolute path relative to user's My Documents folder. 
                            //  e.g. C:\Documents and Settings\<user>\My Documents => C:\Documents and Settings\%username%\My Documents
                            if (IsBadUserRulePath(pathSpec.Path))
                            {
                                ListViewItem lvItem = new ListViewItem(ruleDescription, 0);
                                lvItem.SubItems.Add(pathSpec.Path);
                                lvItem.Tag = ruleRow;
                                mBadRuleList.Items.Add(lvItem);
                            }
                        }
                        else
                        {
                            // But other paths will not resolve and only show as regular directory paths.
                            if (IsBadRulePath(pathSpec.Path))
                            {
                                // Paths under a missing profile folder are left out here because
                                // user mode lists them for remapping.
                                if (!IsBadUserRulePath(pathSpec.Path))
                                {
                                    ListViewItem lvItem = new ListViewItem(ruleDescription, 0);
                                    lvItem.SubItems.Add(pathSpec.Path);
                                    lvItem.Tag = ruleRow;
                                    mBadRuleList.Items.Add(lvItem);
                                }
                            }
                        }
                    }
                }
            }

            string sysDrive = SpecialPaths.GetSpecialPath("[SystemDrive]");
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemapRulePathsDlg));
            this.mUserRuleLabel = new System.Windows.Forms.Label();
            this.mBadRuleList = new Galvilix.Utility.ListViewItemHover();
            this.mRuleNameColumn = new System.Windows.Forms.ColumnHeader();
            this.mPathColumn = new System.Windows.Forms.ColumnHeader();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mNonUserRuleLabel = new System.Windows.Forms.Label();
            this.mRemapButton = new System.Windows.Forms.Button();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mListViewToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mUserRuleCancelLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mUserRuleLabel
            // 
            resources.ApplyResources(this.mUserRuleLabel, "mUserRuleLabel");
            this.mUserRuleLabel.BackColor = System.Drawing.Color.Transparent;
            this.mUserRuleLabel.Name = "mUserRuleLabel";
            // 
            // mBadRuleList
            // 
            resources.ApplyResources(this.mBadRuleList, "mBadRuleList");
            this.mBadRuleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mRuleNameColumn,
            this.mPathColumn});
            this.mBadRuleList.FullRowSelect = true;
            this.mBadRuleList.Name = "mBadRuleList";
            this.mBadRuleList.UseCompatibleStateImageBehavior = false;
            this.mBadRuleList.View = System.Windows.Forms.View.Details;
            this.mBadRuleList.Resize += new System.EventHandler(this.mBadRuleList_Resize);
            this.mBadRuleList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mBadRuleList_MouseMove);
            this.mBadRuleList.MouseLeave += new System.EventHandler(this.mBadRuleList_MouseLeave);
            // 
            // mRuleNameColumn
            // 
            resources.ApplyResources(this.mRuleNameColumn, "mRuleNameColumn");
            // 
            // mPathColumn
            // 
            resources.ApplyResources(this.mPathColumn, "mPathColumn");
            // 
            // mCancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.UseVisualStyleBackColor = false;
            // 
            // mNonUserRuleLabel
            // 
            resources.ApplyResources(this.mNonUserRuleLabel, "mNonUserRuleLabel");
            this.mNonUserRuleLabel.BackColor = System.Drawing.Color.Transparent;
            this.mNonUserRuleLabel.Name = "mNonUserRuleLabel";
            // 
            // mRemapButton
            // 
            resources.ApplyResources(this.mRemapButton, "mRemapButton");
            this.mRemapButton.BackColor = System.Drawing.SystemColors.Control;
            this.mRemapButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mRemapButton.Name = "mRemapButton";
            this.mRemapButton.UseVisualStyleBackColor = false;
            this.mRemapButton.Click += new System.EventHandler(this.mRemapButton_Click);
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mListViewToolTip
            // 
            this.mListViewToolTip.AutoPopDelay = 5000;
            this.mListViewToolTip.InitialDelay = 1000;
            this.mListViewToolTip.ReshowDelay = 500;
            // 
            // mUserRuleCancelLabel
            // 
            resources.ApplyResources(this.mUserRuleCancelLabel, "mUserRuleCancelLabel");
            this.mUserRuleCancelLabel.BackColor = System.Drawing.Color.Transparent;
            this.mUserRuleCancelLabel.Name = "mUserRuleCancelLabel";
            // 
            // RemapRulePathsDlg
            // 
            this.AcceptButton = this.mRemapButton;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.mCancelButton;
            this.Controls.Add(this.mUserRuleCancelLabel);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mRemapButton);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mBadRuleList);
            this.Controls.Add(this.mUserRuleLabel);
            this.Controls.Add(this.mNonUserRuleLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemapRulePathsDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);

        }

        private void DoBranding()
        {
            Branding branding = Branding.Instance;

            branding.SetFont(this);
            branding.SetWindowIcon(this);
            branding.SetImage(mLogoPic);
            if (branding.SetWindowBackground(this))
            {
                branding.SetRegularTextColor(mUserRuleCancelLabel);
                branding.SetRegularTextColor(mUserRuleLabel);
                branding.SetRegularTextColor(mNonUserRuleLabel);
            }
            branding.SetButton(mCancelButton);
            branding.SetButton(mRemapButton);

            // Handle "App Name" replacement for any control text.
            string appName = branding.GetName(Branding.NameType.App);
            // The label texts carry a {0} placeholder for the application name. This must run
            // before anything else formats these labels.
            mUserRuleCancelLabel.Text = string.Format(mUserRuleCancelLabel.Text, appName);
            mNonUserRuleLabel.Text = string.Format(mNonUserRuleLabel.Text, appName);
        }

        private void mRemapButton_Click(object sender, System.EventArgs e)
        {
            string userDir = Path.Combine(mDocumentsAndSettings, System.Environment.UserName);

            // Clear the errors, and overwrite the processing rules.
            foreach (ListViewItem lvItem in this.mBadRuleList.Items)
            {
                // Tag holds the rule row set in InitRuleListView. A rule with several bad paths
                // has one item per path, so its path rows are visited once per item.
                ProcessingRules.ProcessingRuleRow ruleRow = lvItem.Tag as ProcessingRules.ProcessingRuleRow;
                ProcessingRules.PathRow[] pathRowArray = ruleRow.GetPathRows();

                // Update the description as well a we have destroyed the path information in the desc.
                string oldPath = lvItem.SubItems[1].Text;
                foreach (ProcessingRules.PathRow pathRow in pathRowArray)
                {
                    int i = pathRow.Path_text.IndexOf(mDocumentsAndSettings);
                    if (i > -1 && IsBadUserRulePath(pathRow.Path_text))
                    {
                        // Reconstruct the path.
                        // Get where we stopped, should be followed by a drive seperatpr.
                        int jStart = mDocumentsAndSettings.Length + 2; // add one for the path seperator.
                        if (jStart > pathRow.Path_text.Length)
                        {
                            // The path ends at or just after the folder text, so it has no user
                            // segment to rewrite.
                            continue;
                        }

                        // IndexOf returns -1 when no separator follows, which makes jEnd equal
                        // jStart - 1. The next check catches that case.
                        int jEnd = pathRow.Path_text.Substring(jStart).IndexOf(Path.DirectorySeparatorChar) + jStart;
                        if (jEnd == jStart-1)
                        {
                            // The user name runs to the end of the path, so the whole tail is
                            // replaced.
                            jEnd = pathRow.Path_text.Length;
                        }

                        // Need to trim off the ending separator because it is not read in from the database
                        // in the description.  Adding it to the comparison causes the comparsion to fail 
                        // even if they are equivalent.
                        string pathWithoutEnd = pathRow.Path_text.Substring(0, pathRow.Path_text.Length-1);
                        // string.Compare here is case-sensitive, so a description that differs
                        // only in case is left unchanged.
                        if (string.Compare(pathWithoutEnd, ruleRow.Description) == 0)
                        {
                            ruleRow.Description = pathRow.Path_text.Replace(
                                pathRow.Path_text.Substring(i, jEnd - i), userDir);
                            // The rewritten description loses its last character, the trailing
                            // separator, to keep the stored description format.
                            ruleRow.Description = ruleRow.Description.Substring(0, ruleRow.Description.Length-1);
                        }
                        // Replace swaps every occurrence of the old profile prefix in the path,
                        // not only the one found at i.
                        pathRow.Path_text = pathRow.Path_text.Replace(pathRow.Path_text.Substring(i, jEnd - i), userDir);
                    }
                }
            }

            // Setting DialogResult on a modal form closes it. The caller sees OK only after the
            // rows have been rewritten.
            DialogResult = DialogResult.OK;
        }


        private void mBadRuleList_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ListViewItem lvItem = mBadRuleList.GetItemAt(e.X, e.Y);
            string subItemText = null;

            int lastXValue = 0;
            int currentXValue = 0;
            if (lvItem != null)
            {
                for (int i = 0; i < mBadRuleList.Columns.Count; i++)
                {
                    currentXValue = lastXValue + mBadRuleList.Columns[i].Width;
                    // The column under the cursor is found by summing column widths from the left.
                    // A pixel exactly on a column border matches no column.
                    if (e.X > lastXValue && e.X < currentXValue)
                    {
                        subItemText = lvItem.SubItems[i].Text;
                        break;
                    }

                    lastXValue = currentXValue;
                }
            }

            if (subItemText == null)
            {
                //Specify the blank string to clear the tooltip
                mListViewToolTip.Show(string.Empty, mBadRuleList);
            }
            else
            {
                //Specify the string to display as there is a tooltip
                try
                {
                    // pre-process the string to break lines after 50 characters.
                    string orgString = subItemText;
                    // Lines break at the first "\" at or after each 50-character step. For a
                    // 120-character path, a break follows the first separator at index 50 or
                    // later, and the search resumes 50 characters past it.
                    int end = 50;
                    while (end < orgString.Length)
                    {
                        // Find the directory separator, insert a <crlf> (the window style will do the right thing).
                        end = orgString.IndexOf(@"\", end);
                        if (end == -1)
                        {
                            break;
                        }
                        // "\r" is inserted after the separator, so each line ends with a "\".
                        subItemText = subItemText.Insert(end + 1, "\r");
                        end += 50;
                    }

                    mListViewToolTip.IsBalloon = false;
                    // The tooltip is placed two row heights below the item so it does not cover
                    // the hovered row.
                    mListViewToolTip.Show(subItemText, mBadRuleList, e.X, lvItem.Position.Y + lvItem.Bounds.Height * 2);
                }
                catch
                {
                }
            }
        }


        private void mBadRuleList_MouseLeave(object sender, System.EventArgs e)
        {
            mListViewToolTip.Hide(mBadRuleList);
        }

        private void mBadRuleList_Resize(object sender, System.EventArgs e)
        {
            // Resize the column widths based on the width of the list view and the window state.
            Control c = sender as Control;
            Form f = c.FindForm();

            if (f.WindowState == FormWindowState.Maximized)
            {
                for (int i = 0; i < mBadRuleList.Columns.Count; i++)
                {
                    if (mBadRuleList.Columns[i].Width > 0)
                    {
                        // A width of -2 auto-sizes the column. Columns of width 0 are left hidden.
                        mBadRuleList.Columns[i].Width = -2;
                    }
                }
            }
            else
            {
                // The name column takes 40% of the list width, and -2 on the last column fills the
                // remaining width.
                mRuleNameColumn.Width = (int)(mBadRuleList.Width * .4);
                mPathColumn.Width = -2;
            }
        }

        private bool IsBadRulePath(string path)
        {
            if (!Directory.Exists(path))
            {
                // Any path that Directory.Exists rejects counts as bad, including ones that cannot
                // be accessed.
                return true;
            }
            else
            {
                return false;
            }
        }


        private bool IsBadUserRulePath(string path)
        {
            // Rewrite the path out as the users directory structure.
            // We chop off the rest of the path to the last directory separator (non-inclusive).
            int i = path.IndexOf(mDocumentsAndSettings);
            if (i > -1)
            {
                // Reconstruct the path.
                // Get where we stopped, should be followed by a drive seperatpr.
                int jStart = mDocumentsAndSettings.Length + 2; // add one for the path seperator.
                if (jStart > path.Length)
                {
                	// The path is too short to hold a user segment, so it is not treated as a user
                	// path.
                	return false;
               }

                int jEnd = path.Substring(jStart).IndexOf(Path.DirectorySeparatorChar) + jStart;

                if (jEnd == jStart-1)
                {
                    jEnd = path.Length;
                }
                // This keeps the path up to the user folder only. For "<folder>\bob\Docs\x" it
                // checks "<folder>\bob".
                string pathPart = path.Substring(0, jEnd);
                if (!Directory.Exists(pathPart))
                {
                    // The user's profile folder itself is missing, so the path belongs to another
                    // or removed user.
                    return true;
                }
            }

            return false;
        }

    }
}
