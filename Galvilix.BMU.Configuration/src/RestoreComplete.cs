/*
 * Reports the outcome of a restore as a wizard page: how many files were restored, where they
 * went, and any per-file errors or messages. The constructor sets the UI culture, builds the
 * controls, and applies branding. On PageEnter the page reads a Hashtable shared through
 * Frame.Tag, picks the status text and link, and decides whether it is the last page.
 * DisplayErrors and DisplayMsg fill the list, and selecting a row shows its hidden third sub-item
 * in the details box. GoNextPage either finishes or moves on to ReactivatePrompt.
 */
using System;
using System.Collections;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Windows.Forms.Navigation;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Reflection;

using DevComponents.DotNetBar;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using Galvilix.BMU;
using Galvilix.BMU.BusinessLogic;
using Branding = Galvilix.Utility.Branding;

namespace Galvilix.BMU.Configuration
{
	public class RestoreComplete : Page
	{
		/// <summary>
		/// Set in DoBranding; DisplayErrors later substitutes it into the error message.
		/// </summary>
		private string mProductName;

		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
		private System.Globalization.CultureInfo ci = 
			new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);

		private const int SW_SHOWNORMAL = 1;

		private DevComponents.DotNetBar.PanelEx panelEx2;
		private DevComponents.DotNetBar.PanelEx panelEx1;
		private System.Windows.Forms.TextBox mRestoreMsgDetails;
		private System.Windows.Forms.Label mRestoreMsgLabel;
		private System.Windows.Forms.Label mRestoreStatus;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.ListView mRestoreMsgList;
		private System.Windows.Forms.ColumnHeader mFileColumn;
		private System.Windows.Forms.ColumnHeader mMsgColumn;
		private System.Windows.Forms.LinkLabel mRestoreLocation;
		private System.Windows.Forms.ToolTip toolTip1;

		// Required designer variable.
		private System.ComponentModel.IContainer components = null;

		public RestoreComplete()
		{
			// Set before InitializeComponent and before any resourcesFormStrings lookup, so
			// localized strings resolve for the configured culture.
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must run after InitializeComponent, because it formats the designer text of
			// mRestoreMsgLabel and replaces its {0} with the product name.
			DoBranding();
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
			base.Dispose( disposing );
		}

			#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreComplete));
			this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
			this.mRestoreMsgDetails = new System.Windows.Forms.TextBox();
			this.mRestoreMsgLabel = new System.Windows.Forms.Label();
			this.mRestoreStatus = new System.Windows.Forms.Label();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mRestoreMsgList = new System.Windows.Forms.ListView();
			this.mFileColumn = new System.Windows.Forms.ColumnHeader();
			this.mMsgColumn = new System.Windows.Forms.ColumnHeader();
			this.mRestoreLocation = new System.Windows.Forms.LinkLabel();
			this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panelEx2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// panelEx2
			// 
			this.panelEx2.Controls.Add(this.mRestoreMsgDetails);
			this.panelEx2.Controls.Add(this.mRestoreMsgLabel);
			this.panelEx2.Controls.Add(this.mRestoreStatus);
			this.panelEx2.Controls.Add(this.mLogoPic);
			this.panelEx2.Controls.Add(this.mRestoreMsgList);
			this.panelEx2.Controls.Add(this.mRestoreLocation);
			this.panelEx2.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.panelEx2.Location = new System.Drawing.Point(215, 13);
			this.panelEx2.Name = "panelEx2";
			this.panelEx2.Size = new System.Drawing.Size(540, 377);
			// 
			// 
			// 
			this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
			this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
			this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
			this.panelEx2.TabIndex = 1;
			// 
			// mRestoreMsgDetails
			// 
			this.mRestoreMsgDetails.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.mRestoreMsgDetails.BackColor = System.Drawing.Color.White;
			this.mRestoreMsgDetails.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.mRestoreMsgDetails.Location = new System.Drawing.Point(14, 282);
			this.mRestoreMsgDetails.Multiline = true;
			this.mRestoreMsgDetails.Name = "mRestoreMsgDetails";
			this.mRestoreMsgDetails.ReadOnly = true;
			this.mRestoreMsgDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.mRestoreMsgDetails.Size = new System.Drawing.Size(508, 80);
			this.mRestoreMsgDetails.TabIndex = 14;
			// 
			// mRestoreMsgLabel
			// 
			this.mRestoreMsgLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mRestoreMsgLabel.Font = new System.Drawing.Font("Tahoma", 9.75F);
			this.mRestoreMsgLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.mRestoreMsgLabel.Location = new System.Drawing.Point(14, 119);
			this.mRestoreMsgLabel.Name = "mRestoreMsgLabel";
			this.mRestoreMsgLabel.Size = new System.Drawing.Size(508, 53);
			this.mRestoreMsgLabel.TabIndex = 13;
			this.mRestoreMsgLabel.Text = "{0} was unable to restore the following files:";
			this.mRestoreMsgLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// mRestoreStatus
			// 
			this.mRestoreStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mRestoreStatus.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold);
			this.mRestoreStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.mRestoreStatus.Location = new System.Drawing.Point(86, 15);
			this.mRestoreStatus.Name = "mRestoreStatus";
			this.mRestoreStatus.Size = new System.Drawing.Size(436, 24);
			this.mRestoreStatus.TabIndex = 10;
			this.mRestoreStatus.Text = "RESTORE COMPLETE";
			// 
			// mLogoPic
			// 
			this.mLogoPic.Image = ((System.Drawing.Image)(resources.GetObject("mLogoPic.Image")));
			this.mLogoPic.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.mLogoPic.Location = new System.Drawing.Point(14, 15);
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.Size = new System.Drawing.Size(48, 48);
			this.mLogoPic.TabIndex = 15;
			this.mLogoPic.TabStop = false;
			// 
			// mRestoreMsgList
			// 
			this.mRestoreMsgList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mRestoreMsgList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
					this.mFileColumn,
					this.mMsgColumn});
			this.mRestoreMsgList.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.mRestoreMsgList.FullRowSelect = true;
			this.mRestoreMsgList.Location = new System.Drawing.Point(14, 172);
			this.mRestoreMsgList.MultiSelect = false;
			this.mRestoreMsgList.Name = "mRestoreMsgList";
			this.mRestoreMsgList.Size = new System.Drawing.Size(508, 110);
			this.mRestoreMsgList.TabIndex = 12;
			this.mRestoreMsgList.UseCompatibleStateImageBehavior = false;
			this.mRestoreMsgList.View = System.Windows.Forms.View.Details;
			this.mRestoreMsgList.SelectedIndexChanged += new System.EventHandler(this.mRestoreMsgList_SelectedIndexChanged);
			this.mRestoreMsgList.MouseLeave += new System.EventHandler(this.mRestoreMsgList_MouseLeave);
			// 
			// mFileColumn
			// 
			this.mFileColumn.Text = "File Location";
			this.mFileColumn.Width = 357;
			// 
			// mMsgColumn
			// 
			this.mMsgColumn.Text = "Message";
			this.mMsgColumn.Width = 147;
			// 
			// mRestoreLocation
			// 
			this.mRestoreLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mRestoreLocation.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.mRestoreLocation.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.mRestoreLocation.LinkArea = new System.Windows.Forms.LinkArea(33, 3);
			this.mRestoreLocation.Location = new System.Drawing.Point(86, 49);
			this.mRestoreLocation.Name = "mRestoreLocation";
			this.mRestoreLocation.Size = new System.Drawing.Size(436, 57);
			this.mRestoreLocation.TabIndex = 11;
			this.mRestoreLocation.Text = "{0} restored to {1}.";
			this.mRestoreLocation.UseCompatibleTextRendering = true;
			this.mRestoreLocation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mRestoreLocation_LinkClicked);
			// 
			// panelEx1
			// 
			this.panelEx1.Location = new System.Drawing.Point(13, 13);
			this.panelEx1.Name = "panelEx1";
			this.panelEx1.Size = new System.Drawing.Size(189, 377);
			// 
			// 
			// 
			this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx1.Style.BackColor1.Alpha = ((System.Byte)(150));
			this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackColor2.Alpha = ((System.Byte)(150));
			this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
			this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
			this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.panelEx1.Style.GradientAngle = 90;
			this.panelEx1.TabIndex = 2;
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 5000;
			this.toolTip1.InitialDelay = 1000;
			this.toolTip1.ReshowDelay = 500;
			// 
			// RestoreComplete
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.panelEx1);
			this.Controls.Add(this.panelEx2);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "RestoreComplete";
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.Size = new System.Drawing.Size(770, 402);
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.RestoreComplete_PageEnter);
			this.panelEx2.ResumeLayout(false);
			this.panelEx2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void DoBranding()
		{
			Branding branding = Branding.Instance;
	
			// set backgrounds
			branding.SetFont(this);
			branding.SetWindowBackground(this);
			branding.SetPanelImage(panelEx1);
	
			// set images
			branding.SetImage(mLogoPic, Branding.ImageType.RestoreConfigPic);

			mProductName = branding.GetName(Branding.NameType.Product);

			// Afterwards no placeholder is left, so a second call would leave the text unchanged.
			mRestoreMsgLabel.Text = string.Format(mRestoreMsgLabel.Text, this.mProductName);
		}

		private void RestoreComplete_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
		{
			ConfigWizard configWiz = this.ParentForm as ConfigWizard;
			configWiz.SetStepNumber(0);

			// initialize and set the values
			Hashtable values = (Hashtable)this.Frame.Tag;

			// This is an unboxing cast, so "restore_count" must be present and hold a boxed int,
			// or it throws.
			int iRestoreCount = (int)values["restore_count"];

			string szRestoreCount = iRestoreCount.ToString();

			// Chooses the singular word only for exactly one file. For example, 5 becomes "5 "
			// plus the lowercased "Files.Text" string.
			if (iRestoreCount == 1)
				szRestoreCount = szRestoreCount + " " + resourcesFormStrings.GetString("File.Text").ToLower();
			else
				szRestoreCount = szRestoreCount + " " + resourcesFormStrings.GetString("Files.Text").ToLower();

			string szRestoreFolder = (string)values["restore_folder"];

			// If the key is missing, unboxing null to bool throws. A missing string or ArrayList
			// key just yields null.
			bool bUserCancelled = (bool)values["user_cancelled"];
			ArrayList errors = (ArrayList)values["restore_errors"];
			ArrayList restoreMsg = (ArrayList)values["restore_msg"];

			// Resets the list and details box, because the page can be entered again with new
			// values.
			mRestoreMsgList.Items.Clear();
			mRestoreMsgList.Visible = false;
			mRestoreMsgDetails.Text = "";
			mRestoreMsgDetails.Visible = false;

			// Used when the Hashtable has no "task" entry.
			RuleTask task = RuleTask.RestoreAndReactivate;
			if (values.ContainsKey("task"))
				task = (RuleTask)values["task"];

			if (task == RuleTask.GetRestoreFiles)
			{
				// An empty folder means the files went back to their original location. In that
				// case this is not the last page, and GoNextPage continues to ReactivatePrompt.
				if (szRestoreFolder == string.Empty)
				{
					mIsLastPage = false;
					mRestoreLocation.Text = string.Format(resourcesFormStrings.GetString("OriginalLocation.Text"), szRestoreCount);
					mRestoreLocation.LinkArea = new LinkArea(0,0);
				}
				else
				{
					mIsLastPage = true;

					string szFormat = resourcesFormStrings.GetString("RestoredLocation.Text");
					int iPos = szFormat.IndexOf("{1}");
					string szMainMsg = string.Format(szFormat, szRestoreCount, szRestoreFolder);
					// The link starts where {1} lands after {0} (3 characters) is replaced by the
					// count text. With "{0} restored to {1}." and "5 files", iPos is 16 and the
					// start is 16 + 7 - 3 = 20, just after "5 files restored to ".
					mRestoreLocation.LinkArea = new LinkArea(iPos + szRestoreCount.Length - 3, szRestoreFolder.Length);
					mRestoreLocation.Text = szMainMsg;
				}
			}
			else
			{
				mIsLastPage = true;
				mRestoreLocation.Text = string.Format(resourcesFormStrings.GetString("OriginalLocation.Text"), szRestoreCount);
				mRestoreLocation.LinkArea = new LinkArea(0,0);
			}

			// When true, DisplayMsg appends its text to the label instead of replacing the cancel
			// or error text.
			bool appendErrorMsg = false;
			if (bUserCancelled)
			{
				if (task == RuleTask.GetRestoreFiles)
				{
					mRestoreStatus.Text = resourcesFormStrings.GetString("RestoreCancelled.Text").ToUpper();
					mRestoreMsgLabel.Text = resourcesFormStrings.GetString("AllFilesNotRestored.Text");
					appendErrorMsg = true;
					mRestoreMsgLabel.Visible = true;
				}
				else
				{
					mRestoreStatus.Text = resourcesFormStrings.GetString("RestoreAndReactivateCancelled.Text").ToUpper();
					mRestoreMsgLabel.Text = resourcesFormStrings.GetString("AllFilesNotRestored2.Text");
					appendErrorMsg = true;
					mRestoreMsgLabel.Visible = true;
				}
			}
			else if (errors == null || errors.Count == 0)
			{
				if (task == RuleTask.GetRestoreFiles)
				{
					mRestoreStatus.Text = resourcesFormStrings.GetString("RestoreComplete.Text").ToUpper();
					mRestoreMsgLabel.Visible = false;
				}
				else
				{
					mRestoreStatus.Text = resourcesFormStrings.GetString("RestoreAndReactivateComplete.Text").ToUpper();
					mRestoreMsgLabel.Visible = false;
				}
			}
			if (errors != null && errors.Count > 0)
			{
				// Overwrites both the status and the label text chosen above.
				DisplayErrors(errors);
			}

			if (restoreMsg != null && restoreMsg.Count > 0)
			{
				// After DisplayErrors the label holds the error message, so the additional message
				// is appended rather than replacing it.
				if (errors != null && errors.Count > 0) appendErrorMsg = true;
				DisplayMsg(restoreMsg, appendErrorMsg);
			}

			// The selection hint is added only when a list is shown and the user did not cancel.
			if (mRestoreMsgLabel.Visible && !bUserCancelled)
				mRestoreMsgLabel.Text += "  " + resourcesFormStrings.GetString("SelectForMoreInfo.Text");

		}

		/// <summary>
		/// Returns true in both branches. On the last page no navigation happens.
		/// </summary>
		public override bool GoNextPage()
		{
			if (mIsLastPage)
				return true;

			Go(typeof(ReactivatePrompt));
			return true;
		}

		private void mRestoreLocation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Hashtable values = (Hashtable)this.Frame.Tag;
			string szRestoreFolder = (string)values["restore_folder"];

			if (szRestoreFolder.Length != 0 || mRestoreLocation.Enabled)
			{
				// The "explore" verb opens the folder in a shell window. The return value of
				// ShellExecute is not checked.
				ShellExecuteA(0, "explore", szRestoreFolder, null, null, SW_SHOWNORMAL);
			}
		}

		private void mRestoreMsgList_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ListViewItem item = mRestoreMsgList.GetItemAt(e.X, e.Y);
			string msg = null;

			if (item != null)
			{
				if(e.X > mRestoreMsgList.Columns[0].Width)
					msg = item.SubItems[1].Text;
				else
					msg = item.SubItems[0].Text;
			}

			if (msg == null)
				toolTip1.Show(string.Empty, this.mRestoreMsgList);
			else
			{
				try
				{
					string s = msg;
					int position = 50;
					int i=1;

					while(position < s.Length)
					{
						position = s.IndexOf("\\", position);
						if (position < 0)
							break;
						msg = msg.Insert(position+(i++), "\r");
						position += 50;
					}

					toolTip1.IsBalloon = false;
					toolTip1.Show(msg, this.mRestoreMsgList, e.X, (item.Position.Y +(item.Bounds.Height*2)));
				}
				catch {}
			}
		}

		/// <summary>
		/// Hides any tooltip shown over the list when the pointer leaves it.
		/// </summary>
		private void mRestoreMsgList_MouseLeave(object sender, System.EventArgs e)
		{
			toolTip1.Hide(this.mRestoreMsgList);
		}

		private void mRestoreMsgList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ListView list = (ListView)sender;
			string msg = null;
			if (list.SelectedItems.Count > 0) 
				msg = list.SelectedItems[0].SubItems[2].Text;

			// With no selection, the details box is cleared.
			if (msg == null)
				msg = string.Empty;

			mRestoreMsgDetails.Text = msg;
		}

		/// <summary>
		/// bAppend decides whether the additional-message text is added to the current label or
		/// replaces it.
		/// </summary>
		private void DisplayMsg(ArrayList restoreMsg, bool bAppend)
		{
			mRestoreMsgLabel.Visible = true;
			mRestoreMsgList.Visible = true;
			mRestoreMsgDetails.Visible = true;

			if (bAppend)
				mRestoreMsgLabel.Text += "  " + resourcesFormStrings.GetString("RestoreAdditionalMessage.Text");
			else
				mRestoreMsgLabel.Text = resourcesFormStrings.GetString("RestoreAdditionalMessage.Text");

			ListViewItem item;
			
			// Each element must be a RestoreProgressEventArgs, or the foreach cast throws. Each
			// row holds the file name, the Result text, and the message.
			foreach (RestoreProgressEventArgs error in restoreMsg)
			{
				item = new ListViewItem(error.FileName);
				item.SubItems.Add(error.Result.ToString());
				item.SubItems.Add(error.Message);
				mRestoreMsgList.Items.Add(item);
			}
		}

		/// <summary>
		/// Sets the error status and message, then lists each failed file in the same three-part
		/// row layout as DisplayMsg.
		/// </summary>
		private void DisplayErrors(ArrayList restoreErrors)
		{
			mRestoreMsgLabel.Visible = true;
			mRestoreMsgList.Visible = true;
			mRestoreMsgDetails.Visible = true;

			mRestoreStatus.Text = resourcesFormStrings.GetString("RestoreError.Text").ToUpper();
			mRestoreMsgLabel.Text = string.Format(resourcesFormStrings.GetString("RestoreErrorMessage.Text"), mProductName);

			ListViewItem item;
			
			foreach (RestoreProgressEventArgs error in restoreErrors)
			{
				item = new ListViewItem(error.FileName);
				item.SubItems.Add(error.Result.ToString());
				item.SubItems.Add(error.Message);
				mRestoreMsgList.Items.Add(item);
			}
		}

		/// <summary>
		/// With the default ANSI character set, the "ShellExecute" entry point binds to the ANSI
		/// export of shell32.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "ShellExecute")]
		public static extern int ShellExecuteA(int hwnd, string lpOperation, string lpFile,
												string lpParameters, string lpDirectory, int nShowCmd);
	}
}
