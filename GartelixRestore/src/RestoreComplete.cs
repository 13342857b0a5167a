/*
 * The final page of a restore wizard. On entering, it reads a Hashtable of restore results from
 * the navigation frame's Tag and fills in a status heading, a link to the restore folder, and a
 * list of per-file errors and messages. Selecting a row shows that row's message in a read-only
 * box, and hovering over a row shows a wrapped tooltip of the cell under the pointer. Next exits
 * the application, and Go sends the frame to RestoreSelection4. A small list-item class also pairs
 * a job name and instance id with a controller and settings.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.Configuration;
using System.Globalization;
using System.Resources;
using Galvilix.Utility;
using System.Runtime.InteropServices;

using Galvilix.EvriMex;

namespace Restore
{
	/// <summary>
	/// Summary description for RestoreComplete.
	/// </summary>
	public class RestoreComplete : Microsoft.Windows.Forms.Navigation.Page
	{
		System.Resources.ResourceManager resources             = new System.Resources.ResourceManager("Restore.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());		
		/// <summary>
		/// Built from the CurrentCulture app setting when the field initializers run, before the
		/// constructor body assigns it to the UI thread.
		/// </summary>
		System.Globalization.CultureInfo ci                    = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);
		
		private const int SW_SHOWNORMAL = 1;
		private System.Windows.Forms.Label mRestoreStatus;
		private System.Windows.Forms.LinkLabel mRestoreLocation;

        private string mProductName;
		private System.Windows.Forms.ColumnHeader mFileColumn;
		private System.Windows.Forms.ColumnHeader mMsgColumn;
		private System.Windows.Forms.ListView mRestoreMsgList;
		private System.Windows.Forms.Label mRestoreMsgLabel;
		private System.Windows.Forms.TextBox mRestoreMsgDetails;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Used by the link handler to open the restore folder in Explorer.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "ShellExecute")]
		public static extern int ShellExecuteA(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RestoreComplete));
			this.mRestoreStatus = new System.Windows.Forms.Label();
			this.mRestoreLocation = new System.Windows.Forms.LinkLabel();
			this.mRestoreMsgList = new System.Windows.Forms.ListView();
			this.mFileColumn = new System.Windows.Forms.ColumnHeader();
			this.mMsgColumn = new System.Windows.Forms.ColumnHeader();
			this.mRestoreMsgLabel = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.mRestoreMsgDetails = new System.Windows.Forms.TextBox();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mRestoreStatus
			// 
			resources.ApplyResources(this.mRestoreStatus, "mRestoreStatus");
			this.mRestoreStatus.Name = "mRestoreStatus";
			// 
			// mRestoreLocation
			// 
			resources.ApplyResources(this.mRestoreLocation, "mRestoreLocation");
			this.mRestoreLocation.Name = "mRestoreLocation";
			this.mRestoreLocation.TabStop = true;
			this.mRestoreLocation.UseCompatibleTextRendering = true;
			this.mRestoreLocation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mRestoreLocation_LinkClicked);
			// 
			// mRestoreMsgList
			// 
			resources.ApplyResources(this.mRestoreMsgList, "mRestoreMsgList");
			this.mRestoreMsgList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mFileColumn,
            this.mMsgColumn});
			this.mRestoreMsgList.FullRowSelect = true;
			this.mRestoreMsgList.MultiSelect = false;
			this.mRestoreMsgList.Name = "mRestoreMsgList";
			this.mRestoreMsgList.UseCompatibleStateImageBehavior = false;
			this.mRestoreMsgList.View = System.Windows.Forms.View.Details;
			this.mRestoreMsgList.SelectedIndexChanged += new System.EventHandler(this.mRestoreMsgList_SelectedIndexChanged);
			this.mRestoreMsgList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mRestoreMsgList_MouseMove);
			this.mRestoreMsgList.MouseLeave += new System.EventHandler(this.mRestoreMsgList_MouseLeave);
			// 
			// mFileColumn
			// 
			resources.ApplyResources(this.mFileColumn, "mFileColumn");
			// 
			// mMsgColumn
			// 
			resources.ApplyResources(this.mMsgColumn, "mMsgColumn");
			// 
			// mRestoreMsgLabel
			// 
			resources.ApplyResources(this.mRestoreMsgLabel, "mRestoreMsgLabel");
			this.mRestoreMsgLabel.Name = "mRestoreMsgLabel";
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 5000;
			this.toolTip1.InitialDelay = 1000;
			this.toolTip1.ReshowDelay = 500;
			// 
			// mRestoreMsgDetails
			// 
			resources.ApplyResources(this.mRestoreMsgDetails, "mRestoreMsgDetails");
			this.mRestoreMsgDetails.BackColor = System.Drawing.Color.White;
			this.mRestoreMsgDetails.Name = "mRestoreMsgDetails";
			this.mRestoreMsgDetails.ReadOnly = true;
			// 
			// mLogoPic
			// 
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// RestoreComplete
			// 
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mRestoreMsgDetails);
			this.Controls.Add(this.mRestoreMsgLabel);
			this.Controls.Add(this.mRestoreMsgList);
			this.Controls.Add(this.mRestoreLocation);
			this.Controls.Add(this.mRestoreStatus);
			this.Name = "RestoreComplete";
			resources.ApplyResources(this, "$this");
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.RestoreComplete_PageEnter);
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

		public RestoreComplete()
		{
			resources                                                 = new System.Resources.ResourceManager("Restore.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
			// Set before InitializeComponent so that ApplyResources loads the designer text for
			// this culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture    = ci;

			InitializeComponent();

			// Must run after InitializeComponent, because it formats the label text loaded from
			// resources and stores mProductName for DisplayErrors.
			DoBranding();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Brand the form.
		/// </summary>
		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			branding.SetFont(this);
			branding.SetImage(mLogoPic, Branding.ImageType.RESTORE_WIZ_652x76);

			mProductName = branding.GetName(Branding.NameType.APPLICATION);
			// The designer text acts as a format string, and its {0} placeholder receives the
			// application name.
			mRestoreMsgLabel.Text = String.Format(mRestoreMsgLabel.Text, mProductName);
		}

		public override bool GoNextPage()
		{
			// Next on this last page ends the whole application.
			Application.Exit();
			return true;
		}

		public override void Go(Microsoft.Windows.Forms.Navigation.Page page)
		{
			Frame.Go(typeof(RestoreSelection4));
		}


		private void RestoreComplete_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
		{
			// Frame.Tag must hold restore_count (int), restore_folder (string), user_cancelled
			// (bool), and restore_errors and restore_msg (ArrayLists that may be null). A missing
			// int or bool entry throws when unboxed.
			Hashtable restoreStatus               = (Hashtable) this.Frame.Tag;
			int restoreCount					  = (int) restoreStatus["restore_count"];
            string restoreCountStr                = restoreCount.ToString();
            // With a count of 1 this gives "1 " plus the lower-cased File.Text resource. Any other
            // count, including 0, uses Files.Text.
            if(restoreCount == 1)
            {
                restoreCountStr += " " + resources.GetString("File.Text").ToLower();
            }else
            {
                restoreCountStr += " " + resources.GetString("Files.Text").ToLower();
            }
			string restoreFolder				  = (string) restoreStatus["restore_folder"];
			bool   bAbort		                  = (bool) restoreStatus["user_cancelled"];
			ArrayList restoreErrors               = (ArrayList) restoreStatus["restore_errors"];
			ArrayList restoreMsg				  = (ArrayList) restoreStatus["restore_msg"];

			// Clears the previous contents so that entering the page again does not pile up rows
			// or leave old details.
			mRestoreMsgList.Items.Clear();
			mRestoreMsgList.Visible				  = false;
			mRestoreMsgDetails.Text               = "";
			mRestoreMsgDetails.Visible			  = false;

			// An empty folder means the files went back to their original location. LinkArea(0,0)
			// leaves nothing clickable.
			if(restoreFolder == string.Empty)
			{
				mRestoreLocation.Text = string.Format(resources.GetString("OriginalLocation.Text"), restoreCountStr);
				mRestoreLocation.LinkArea = new LinkArea(0,0);
			}else
			{
				string restoreLoc = resources.GetString("RestoredLocation.Text");
				int index = restoreLoc.IndexOf("{1}");
				string txt = String.Format(restoreLoc, restoreCountStr, restoreFolder);
				// The link starts where {1} ends up once {0} (3 characters) is replaced by the
				// count string. For "{0} restored to {1}", index is 16. With "2 files" (7
				// characters) the start is 16+7-3=20, where the folder begins. This relies on {0}
				// coming before {1}.
				mRestoreLocation.LinkArea = new LinkArea(index + restoreCountStr.Length - 3, restoreFolder.Length);
                mRestoreLocation.Text = txt;
			}

			// Passed to DisplayMsg as bAppend: when true, the message text is appended to the
			// label instead of replacing it.
			bool bError = false;
			// If errors exist as well, DisplayErrors below overwrites both the heading and the
			// label text set here.
			if(bAbort)
			{
				mRestoreStatus.Text		  = resources.GetString("RestoreCancelled.Text").ToUpper();
				mRestoreMsgLabel.Text	  = resources.GetString("AllFilesNotRestored.Text");
				bError = true;
				mRestoreMsgLabel.Visible  = true;
			}else if(restoreErrors ==  null || restoreErrors.Count == 0)
			{
				mRestoreStatus.Text		  = resources.GetString("RestoreComplete.Text").ToUpper();
                mRestoreMsgLabel.Visible  = false;
			}

			// Errors are shown before messages, so error rows come first and appended message text
			// follows the error sentence.
			if(restoreErrors != null && restoreErrors.Count > 0)
			{
				DisplayErrors(restoreErrors);
			}

			if(restoreMsg != null && restoreMsg.Count > 0)
			{
				if(restoreErrors != null && restoreErrors.Count > 0)
				{
					bError             = true;
				}
					
				DisplayMsg(restoreMsg, bError);
			}

			// The hint is added only when rows are shown and the restore was not cancelled.
			if(mRestoreMsgLabel.Visible && !bAbort)
			{
				mRestoreMsgLabel.Text += "  " + resources.GetString("SelectForMoreInfo.Text");
			}
		}

	
		private void mRestoreLocation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Hashtable restoreStatus               = (Hashtable) this.Frame.Tag;
			string restoreFolder                  = (string) restoreStatus["restore_folder"];

			if(restoreFolder.Length != 0 || mRestoreLocation.Enabled)
			{
				// Opens Explorer on the folder in a normal window (SW_SHOWNORMAL is 1), with no
				// owner window.
				RestoreComplete.ShellExecuteA(0,"explore", restoreFolder, null, null, SW_SHOWNORMAL);
			}
		}

		private void mRestoreMsgList_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ListViewItem item = this.mRestoreMsgList.GetItemAt(e.X, e.Y);

			string tf = null;
			if(item != null)
			{
				// A pointer right of the first column's width shows the second column (the
				// result). Otherwise it shows the file name.
				if(e.X > this.mRestoreMsgList.Columns[0].Width)
				{
					tf = item.SubItems[1].Text;
				}else
				{
					tf = item.SubItems[0].Text;
				}
			}

			if(tf == null)
			{
				// An empty string clears any tooltip while the pointer is not over a row.
				toolTip1.Show(string.Empty, this.mRestoreMsgList);
				return;
			}

			try
			{
				string s = tf;
				int length = 50;
				// Wraps roughly every 50 characters, at the next backslash or else the next space,
				// and inserts "\r" after it. A 60-character path with a backslash at 52 gets "\r"
				// at 53. Length then becomes 102, ending the loop.
				while(length < s.Length)
				{
					int lastStop = s.IndexOf(@"\", length);
					if(lastStop > 0)
						length = lastStop;
					else
					{
						int lastWhiteSpace = s.IndexOf(" ", length);
						if(lastWhiteSpace > 0)
							length = lastWhiteSpace;
						else
							break;
					}
					tf = tf.Insert(length+1, "\r");
					length += 50;
				}
			
				this.toolTip1.IsBalloon = false ;
				// Places the tip at the pointer's X position, two row heights below the item's
				// top.
				this.toolTip1.Show(tf, this.mRestoreMsgList, e.X, item.Position.Y + item.Bounds.Height * 2 );
			}
			catch{}
		}

		private void mRestoreMsgList_MouseLeave(object sender, System.EventArgs e)
		{
			this.toolTip1.Hide(this.mRestoreMsgList);

		}

		private void mRestoreMsgList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ListView listView        = (ListView) sender;
			string txt               = null;

			if(listView.SelectedItems.Count > 0)
			{
				// The third column holds the full message added by DisplayMsg or DisplayErrors.
				// Clearing the selection empties the details box.
				txt = listView.SelectedItems[0].SubItems[2].Text;
			}

			if(txt == null)
			{
				txt = string.Empty;
			}

			mRestoreMsgDetails.Text = txt;
		}	

		private void DisplayMsg(ArrayList restoreMsg, bool bAppend)
		{
			mRestoreMsgLabel.Visible              = true;
			mRestoreMsgList.Visible				  = true;
			mRestoreMsgDetails.Visible            = true;
			

			// Appending keeps any error sentence that DisplayErrors has already placed in the
			// label.
			if(bAppend)
			{
				mRestoreMsgLabel.Text             += "  " + resources.GetString("RestoreAdditionalMessage.Text");
			}else
			{
				mRestoreMsgLabel.Text			  = resources.GetString("RestoreAdditionalMessage.Text");
			}

			// Each entry must be a RestoreProgressEventArgs, or the cast throws. Rows hold the
			// file name, the result and the message, in that order.
			foreach(Galvilix.BMU.BusinessLogic.RestoreProgressEventArgs messageData in restoreMsg)
			{
				ListViewItem item     = new ListViewItem(messageData.FileName);
				item.SubItems.Add(messageData.Result.ToString());
				item.SubItems.Add(messageData.Message);
				mRestoreMsgList.Items.Add(item);			
			}
		}

		private void DisplayErrors(ArrayList restoreErrors)
		{
			mRestoreMsgLabel.Visible              = true;
			mRestoreMsgList.Visible				  = true;
			mRestoreMsgDetails.Visible            = true;

			// Replaces whatever heading PageEnter set, including the cancelled heading.
			mRestoreStatus.Text			          = resources.GetString("RestoreError.Text").ToUpper();
			mRestoreMsgLabel.Text		          = String.Format(resources.GetString("RestoreErrorMessage.Text"), mProductName);

			foreach(Galvilix.BMU.BusinessLogic.RestoreProgressEventArgs messageData in restoreErrors)
			{
				ListViewItem item     = new ListViewItem(messageData.FileName);
				item.SubItems.Add(messageData.Result.ToString());
				item.SubItems.Add(messageData.Message);
				mRestoreMsgList.Items.Add(item);			
			}
		}
	}

	/// <summary>
	/// Pairs a job name and instance id with a message-sink controller and settings. ToString
	/// returns the name so that list controls display it. The controller can be set only through
	/// the three-argument constructor.
	/// </summary>
	[CLSCompliant(false)]
	public class JobListItem
	{
		private string mName;
		private string mInstanceId;
		private XMLSettings.Settings mSettings;
		private IMessageSinkController mController;

		public string Name
		{
			get{return mName;}
			set{mName = value;}
		}

		public string InstanceId
		{
			get{return mInstanceId;}
			set{mInstanceId = value;}
		}

		public Galvilix.EvriMex.IMessageSinkController Controller
		{
			get{return mController;}
		}

		public XMLSettings.Settings InstanceSettings
		{
			get{return mSettings;}
			set{mSettings = value;}
		}

		/// <summary>
		/// Leaves every field null until the properties are set.
		/// </summary>
		public JobListItem()
		{
		}

		public JobListItem(string name, string instanceId, Galvilix.EvriMex.IMessageSinkController controller)
		{
			mName       = name;
			mInstanceId = instanceId;
			mController = controller;
		}

		public override string ToString()
		{
			return mName;
		}
	}

	public delegate void DelegateUpdateString(string s);
	
}
