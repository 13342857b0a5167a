/*
 * Shows the last page of the restore wizard, built on a navigation page. On PageEnter it reads the
 * Hashtable in Frame.Tag that the wizard's pages share. Its "destination_folder" entry sets the
 * text and clickable part of the link label, and its "restore_errors" entry fills the error list.
 * Clicking the link opens the folder through ShellExecute. Hovering over the list sets a tooltip,
 * and selecting a row copies that row's message into the read-only details box. Going to the next
 * page exits the application.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Resources;
using Microsoft.Windows.Forms.Navigation;
using Galvilix.BMU.BusinessLogic;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using System.ComponentModel;

namespace Restore2 {
	public class RestoreComplete : Microsoft.Windows.Forms.Navigation.Page {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.ListView mRestoreErrorsList;
		private System.Windows.Forms.Label mRestoreErrorsLabel;
		private System.Windows.Forms.ColumnHeader FileColumn;
		private System.Windows.Forms.ColumnHeader ErrorColumn;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.TextBox mErrorDetails;
		private System.ComponentModel.IContainer components;

		[DllImport("shell32.dll", EntryPoint = "ShellExecute")]
		public static extern int ShellExecuteA(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd );
		const int SW_SHOWNORMAL = 1;

		/// <summary>
		/// The culture named by the "CurrentCulture" app setting, used for the localized string
		/// lookups in PageEnter.
		/// </summary>
		private System.Globalization.CultureInfo ci	= new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentCulture"], false);
		private System.Resources.ResourceManager resources;
		public RestoreComplete() {
			// This field is distinct from the local ComponentResourceManager of the same name
			// inside InitializeComponent.
			resources = new ResourceManager("Restore2.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) if (components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreComplete));
			this.label1 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.mRestoreErrorsList = new System.Windows.Forms.ListView();
			this.FileColumn = new System.Windows.Forms.ColumnHeader();
			this.ErrorColumn = new System.Windows.Forms.ColumnHeader();
			this.mRestoreErrorsLabel = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.mErrorDetails = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.toolTip1.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
			// 
			// linkLabel1
			// 
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.toolTip1.SetToolTip(this.linkLabel1, resources.GetString("linkLabel1.ToolTip"));
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// mRestoreErrorsList
			// 
			resources.ApplyResources(this.mRestoreErrorsList, "mRestoreErrorsList");
			this.mRestoreErrorsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								 this.FileColumn,
																								 this.ErrorColumn});
			this.mRestoreErrorsList.FullRowSelect = true;
			this.mRestoreErrorsList.MultiSelect = false;
			this.mRestoreErrorsList.Name = "mRestoreErrorsList";
			this.toolTip1.SetToolTip(this.mRestoreErrorsList, resources.GetString("mRestoreErrorsList.ToolTip"));
			this.mRestoreErrorsList.View = System.Windows.Forms.View.Details;
			this.mRestoreErrorsList.SelectedIndexChanged += new System.EventHandler(this.mRestoreErrorsList_SelectedIndexChanged);
			this.mRestoreErrorsList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mRestoreErrorsList_MouseMove);
			// 
			// FileColumn
			// 
			resources.ApplyResources(this.FileColumn, "FileColumn");
			// 
			// ErrorColumn
			// 
			resources.ApplyResources(this.ErrorColumn, "ErrorColumn");
			// 
			// mRestoreErrorsLabel
			// 
			resources.ApplyResources(this.mRestoreErrorsLabel, "mRestoreErrorsLabel");
			this.mRestoreErrorsLabel.Name = "mRestoreErrorsLabel";
			this.toolTip1.SetToolTip(this.mRestoreErrorsLabel, resources.GetString("mRestoreErrorsLabel.ToolTip"));
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 5000;
			this.toolTip1.InitialDelay = 1000;
			this.toolTip1.ReshowDelay = 500;
			// 
			// mErrorDetails
			// 
			resources.ApplyResources(this.mErrorDetails, "mErrorDetails");
			this.mErrorDetails.Name = "mErrorDetails";
			this.mErrorDetails.ReadOnly = true;
			this.toolTip1.SetToolTip(this.mErrorDetails, resources.GetString("mErrorDetails.ToolTip"));
			// 
			// RestoreComplete
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mErrorDetails);
			this.Controls.Add(this.mRestoreErrorsLabel);
			this.Controls.Add(this.mRestoreErrorsList);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.label1);
			this.Name = "RestoreComplete";
			this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.RestoreComplete_PageEnter);
			this.ResumeLayout(false);

		}

		public override bool GoNextPage() {
			Application.Exit();
			return true;
		}

		public override void Go(Microsoft.Windows.Forms.Navigation.Page page) {
			// Ignores the page argument and always navigates to RestoreSelection3.
			Frame.Go(typeof(RestoreSelection3));
		}

		private void RestoreComplete_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e) {
			// The cast and the later Length call require Frame.Tag to be a Hashtable whose
			// "destination_folder" is a non-null string; otherwise they throw.
			Hashtable mTag = (Hashtable)Frame.Tag;

			//Jump Link
			string de = (string)mTag["destination_folder"];
			if (de.Length == 0) {
				linkLabel1.Text = resources.GetString("linkLabel1.Text", ci);
				linkLabel1.LinkArea = new LinkArea(linkLabel1.Text.Length, linkLabel1.Text.Length);
			} else {
				// The link start comes from the unformatted default-culture template. A
				// 30-character template, for example, gives a link starting at index 26 that spans
				// the formatted text's length.
				int i = resources.GetString("strText.Text").Length;
				string text = string.Format(resources.GetString("strText.Text", ci), de);
				linkLabel1.LinkArea = new LinkArea(i - 4, text.Length);
				linkLabel1.Text = text;
			} //end if

			//Error list
			// clear values
			mRestoreErrorsList.Items.Clear();
			// Clearing first keeps a repeat visit to the page from showing stale rows or details.
			mErrorDetails.Text = "";
			// get values
			ArrayList restoreErrors = (ArrayList) mTag["restore_errors"];
			// With no errors recorded, the list and details box are hidden and only the success
			// message is shown.
			if (restoreErrors == null || restoreErrors.Count == 0) {
				mRestoreErrorsList.Visible = false;
				mErrorDetails.Visible = false;
				mRestoreErrorsLabel.Text = resources.GetString("RestoreErrorsMessage1.Text", ci);
			} else { 
				// display list
				mRestoreErrorsList.Visible = true;
				mErrorDetails.Visible = true;
				mRestoreErrorsLabel.Text = resources.GetString("RestoreErrorsMessage2.Text", ci);
				// Every entry must be a RestoreProgressEventArgs, or the foreach cast throws.
				// Sub-items are file name, result and message. Only two columns exist, so the
				// message is not displayed in the list but is read by the selection handler.
				foreach(RestoreProgressEventArgs restoreError in restoreErrors) {
					ListViewItem newItem = new ListViewItem(restoreError.FileName);
					newItem.SubItems.Add(restoreError.Result.ToString());
					newItem.SubItems.Add(restoreError.Message);
					mRestoreErrorsList.Items.Add(newItem);
				} //end foreach
			}//end if
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			Hashtable mTag = (Hashtable)Frame.Tag;
			string de = (string)mTag["destination_folder"];
			if (de.Length != 0 || this.linkLabel1.Enabled)
				ShellExecuteA(0, "explore", de, null, null, SW_SHOWNORMAL);
		}

		private void mRestoreErrorsList_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			ListViewItem item = mRestoreErrorsList.GetItemAt(e.X, e.Y);
			if (item != null) {
				// A cursor right of the first column's width shows the result text, and otherwise
				// the file name.
				if (e.X > mRestoreErrorsList.Columns[0].Width)
					toolTip1.SetToolTip(mRestoreErrorsList, item.SubItems[1].Text);
				else 
					toolTip1.SetToolTip(mRestoreErrorsList, item.SubItems[0].Text);
			} else {
				toolTip1.SetToolTip(mRestoreErrorsList, "");
			}//end if
		}

		private void mRestoreErrorsList_SelectedIndexChanged(object sender, System.EventArgs e) {
			ListView lv = (ListView)sender;
			// MultiSelect is off, so at most one row is selected, and sub-item 2 holds its
			// message.
			if (lv.SelectedItems.Count > 0)
				mErrorDetails.Text = lv.SelectedItems[0].SubItems[2].Text;
			else
				mErrorDetails.Text = "";
		}
	}
}
