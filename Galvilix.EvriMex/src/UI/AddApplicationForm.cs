using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using Galvilix.EvriMex;
using System.Resources;
using System.Configuration;
using System.Globalization;
using System.Threading;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Summary description for AddApplicationForm.
	/// </summary>
	[System.Security.Permissions.PermissionSet(
		 System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust"  )]
	[System.Security.Permissions.PermissionSet(
		 System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust"  )]
	public class AddApplicationForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;
		private System.Windows.Forms.TabControl mApplicationsTabControl;
		private System.Windows.Forms.TabPage mMajorAppsTab;
		private System.Windows.Forms.TabPage mOtherAppsTab;
		private System.Windows.Forms.ListView mMajorAppsListView;
		/// <summary>
		/// header for the first column of mMajorAppsListView, displays the "Name" of the app
		/// </summary>
		private System.Windows.Forms.ColumnHeader columnHeader1;
		/// <summary>
		/// Doc types for the second column of mMajorAppsListView, the doc types are in "DOC1, DOC2,..."
		/// </summary>
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private KnownDocTypesListView mOtherAppsListView;
		private System.Windows.Forms.PictureBox mLogoPic;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        #region Resource Strings
        /// <summary>
        /// accesses the resource file which contains form strings
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings =
            new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings",
            System.Reflection.Assembly.GetExecutingAssembly());
        #endregion

        /// <summary>
        /// returns the selected type, either KnownDocTypesListView.SelectedExtension or 
        /// the selected ApplicationRow
        /// </summary>
        public System.Object SelectedType
		{
			get
			{
				if( IsDisposed )
				{
					throw new System.ObjectDisposedException( "Object Disposed" );
				}
				
				// The type of the result depends on the tab. Major Applications gives an
				// ApplicationRow, any other tab gives an extension string, and an empty selection
				// on that tab gives null. Callers must check the type.
				ListView lv = mApplicationsTabControl.SelectedTab == mMajorAppsTab? 
					this.mMajorAppsListView: this.mOtherAppsListView;

				if (lv.SelectedItems.Count > 0)
				{
					System.Windows.Forms.ListViewItem item = lv.SelectedItems[0];
					return item.Tag;
				}
				return null;
			}
		}

		/// <summary>
		/// ctor
		/// </summary>
		public AddApplicationForm()
		{
            // The UI culture is set on this thread before InitializeComponent so the localized
            // resources are applied. It stays set afterwards, and a missing CurrentUICulture
            // setting throws here.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This runs after InitializeComponent, which creates mMajorAppsListView and its
			// columns.
			this.PopulateApplications();
			this.PopulateOthers();
		}
	
		/// <summary>
		/// this method populates the mMajorAppsListView with the known applications
		/// </summary>
		private void PopulateApplications()
		{
			// populate the "Major Applications" tab
			foreach( KnownApplications.ApplicationRow app in 
				KnownApplicationsHelper.Instance.KnownApplications.Application )
			{
				AddAppToListView( app, this.mMajorAppsListView );
			}
		}

		/// <summary>
		/// adds an application to the specified listview
		/// </summary>
		/// <param name="app"></param>
		/// <param name="list"></param>
		private void AddAppToListView( KnownApplications.ApplicationRow app, 
			ListView list )
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			// get the comma separated list of extensions
			char[] trim = { ' ', ',' };
			// new Guid throws FormatException when app.ID is not a GUID string.
			foreach( string filetype in KnownApplicationsHelper.Instance.GetFileTypes( 
				new Guid( app.ID ) ) )
			{
				// Each type is followed by ", ", and TrimEnd later strips the last one. For
				// example, DOC and XLS give "DOC, XLS, " and then "DOC, XLS". An app with no types
				// gets an empty second column.
				sb.AppendFormat( "{0}, ", filetype );
			}
			{
				// the item to be placed into the MajorApps/Other listview
				string [] item;
				System.Windows.Forms.ListViewItem listItem;
					
				// set the first item to be the name of this row item
				item = new string[] { app.Name, sb.ToString().TrimEnd( trim ) };

				// create a new item
				listItem = new System.Windows.Forms.ListViewItem( item );
				
				// store the application row in the non-visible tag
				listItem.Tag = app;

				// add this item to the list view
				list.Items.Add( listItem );
			}
		}

		/// <summary>
		/// this method populates the mOtherAppsListView
		/// </summary>
		private void PopulateOthers()
		{
			// populate the "Other" tab with all filename extensions
			mOtherAppsListView.Populate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed check makes a second Dispose do nothing. An exception from
			// base.Dispose is logged and swallowed.
			if( !IsDisposed )
			{
				try
				{
					if( disposing )
					{
						if (components != null) 
						{
							components.Dispose();
						}
					}
				}
				finally
				{
					try
					{
						base.Dispose( disposing );
					}
					catch(System.Exception ex)
					{
						DBG.ERROR(ex.ToString());
					}
				}
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddApplicationForm));
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.mApplicationsTabControl = new System.Windows.Forms.TabControl();
			this.mMajorAppsTab = new System.Windows.Forms.TabPage();
			this.mMajorAppsListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.mOtherAppsTab = new System.Windows.Forms.TabPage();
			this.mOtherAppsListView = new Galvilix.EvriMex.UI.KnownDocTypesListView();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mApplicationsTabControl.SuspendLayout();
			this.mMajorAppsTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mOKButton
			// 
			this.mOKButton.BackColor = System.Drawing.SystemColors.Control;
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.UseVisualStyleBackColor = false;
			// 
			// mCancelButton
			// 
			this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
			this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mCancelButton, "mCancelButton");
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.UseVisualStyleBackColor = false;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// mApplicationsTabControl
			// 
			this.mApplicationsTabControl.Controls.Add(this.mMajorAppsTab);
			this.mApplicationsTabControl.Controls.Add(this.mOtherAppsTab);
			resources.ApplyResources(this.mApplicationsTabControl, "mApplicationsTabControl");
			this.mApplicationsTabControl.Name = "mApplicationsTabControl";
			this.mApplicationsTabControl.SelectedIndex = 0;
			// 
			// mMajorAppsTab
			// 
			this.mMajorAppsTab.BackColor = System.Drawing.SystemColors.Control;
			this.mMajorAppsTab.Controls.Add(this.mMajorAppsListView);
			resources.ApplyResources(this.mMajorAppsTab, "mMajorAppsTab");
			this.mMajorAppsTab.Name = "mMajorAppsTab";
			// 
			// mMajorAppsListView
			// 
			this.mMajorAppsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								 this.columnHeader1,
																								 this.columnHeader2});
			resources.ApplyResources(this.mMajorAppsListView, "mMajorAppsListView");
			this.mMajorAppsListView.FullRowSelect = true;
			this.mMajorAppsListView.GridLines = true;
			this.mMajorAppsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.mMajorAppsListView.MultiSelect = false;
			this.mMajorAppsListView.Name = "mMajorAppsListView";
			this.mMajorAppsListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.mMajorAppsListView.UseCompatibleStateImageBehavior = false;
			this.mMajorAppsListView.View = System.Windows.Forms.View.Details;
			this.mMajorAppsListView.SelectedIndexChanged += new System.EventHandler(this.mMajorAppsListView_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// mOtherAppsTab
			// 
			this.mOtherAppsTab.BackColor = System.Drawing.SystemColors.Control;
			this.mOtherAppsTab.Controls.Add(this.mOtherAppsListView);
			this.mOtherAppsListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mOtherAppsListView.Name = "mOtherAppsListView";
			resources.ApplyResources(this.mOtherAppsTab, "mOtherAppsTab");
			this.mOtherAppsTab.Name = "mOtherAppsTab";
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			this.mLogoPic.Image = Galvilix.EvriMex.FormStrings.GartelixShare48X481;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// AddApplicationForm
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.mCancelButton;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mApplicationsTabControl);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mOKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddApplicationForm";
			this.mApplicationsTabControl.ResumeLayout(false);
			this.mMajorAppsTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void mMajorAppsListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
