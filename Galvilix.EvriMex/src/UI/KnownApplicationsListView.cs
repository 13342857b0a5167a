using System;
using System.Drawing;
using System.Security.Permissions;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Resources;

using Galvilix.EvriMex.DataAccess;
using Galvilix.Interop;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Represents a list view for known applications that enables users to select applications in the list or to
    /// add new known apps
	/// </summary>
    [PermissionSetAttribute( SecurityAction.LinkDemand,Name="FullTrust" ),
    PermissionSetAttribute( SecurityAction.InheritanceDemand,Name="FullTrust" )]
    public class KnownApplicationsListView : ListView
	{
        private bool mCheckByDefault = false;
        private bool mShowNewApplicationItem = false;
        private KnownApplications mKnownApplications;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ListViewItem mNewApplicationItem;
        private System.ComponentModel.Container components = null;

        #region Public Properties

        /// <summary>
        /// Gets/Sets whether items in the list are checked by default
        /// </summary>
        [DefaultValue(false)]
        [Category("Behavior")]
        [Description("Whether items in the list should be checked by default")]
        public bool CheckByDefault
        {
            get
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }
                return mCheckByDefault;
            }
            set
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }
                mCheckByDefault = value;
            }
        }

        /// <summary>
        /// Gets/Sets whether to show item to add new applications
        /// </summary>
        [DefaultValue(false)]
        [Category("Behavior")]
        [Description("Whether to include an item in the list that enables users to add file types")]
        public bool ShowNewApplicationItem
        {
            get
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }
                return mShowNewApplicationItem;
            }
            set
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }
                mShowNewApplicationItem = value;
            }
        }
        /// <summary>
        ///  List of known apps
        /// </summary>
        public KnownApplications Apps
        {
            set
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }
                // Setting Apps repopulates immediately, so CheckByDefault and
                // ShowNewApplicationItem must be set before it to take effect.
                mKnownApplications = value;
                // If we're in design mode, don't bother populating (will throw an exception )
                if (!DesignMode) Populate();
            }
        }
        #endregion

        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        #region Public Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public KnownApplicationsListView() : base()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
            InitializeComponent();

            // The same item instance is reused on every Populate; Items.Clear removes it first, so
            // adding it again is allowed.
            this.mNewApplicationItem = new ListViewItem(  resourcesFormStrings.GetString("NewApplicationItem.Text") );

        }
        #endregion

        #region Public Methods
			
		/// <summary>
		/// Returns the ListViewItem for the provided appID
		/// </summary>
		/// <param name="appID"></param>
		/// <returns></returns>
		public ListViewItem FindAppItemByID( string appID )
		{
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }
            foreach (ListViewItem lvi in this.Items)
			{
				// Tags hold appRow.ID as stored and appID is upper-cased before comparing, so a
				// match needs the stored ID in upper case; a null appID throws.
				if ((string)lvi.Tag == appID.ToUpper())
				{
					return lvi;
				}
			}
			return null;
		}

        /// <summary>
        /// Populate the list with known applications
        /// </summary>
        protected void Populate()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }
            Items.Clear();

            // A fresh image list per Populate keeps each row's image index equal to its position
            // in the list.
            SmallImageList = new ImageList();

            // Enumerate each app (skipping those without a file associations)
            foreach ( KnownApplications.ApplicationRow appRow in mKnownApplications.Application )
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} {1}", appRow.Vendor, appRow.Name);

                // The ID must parse as a Guid, otherwise the constructor throws and population
                // stops.
                string[] fileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(appRow.ID) );
                if (fileTypes.Length == 0)
                {
                    continue;
                }

                StringBuilder sbTypes = new StringBuilder();
                foreach (string strFileType in fileTypes)
                {
                    sbTypes.AppendFormat("{0}, ", strFileType);
                }

                // Strips the trailing ", " left by the loop, e.g. "doc, rtf, " becomes "doc, rtf".
                char[] chTrimChars = new Char[] {' ', ','};

                string[] subItems = new String[] { sb.ToString(), sbTypes.ToString().TrimEnd(chTrimChars) };
                // fileTypes[0] is safe here because applications without file types were skipped
                // above.
                Icon iconObj = ExtractIcon.GetIcon( fileTypes[0], true );
                SmallImageList.Images.Add(iconObj);

                // Image index is the last added icon, so row and icon stay paired.
                ListViewItem  oListViewItem = new ListViewItem(subItems, SmallImageList.Images.Count - 1);
                                                        
                oListViewItem.Checked = CheckByDefault;
                
                // Save off the appID in the tag
                oListViewItem.Tag = appRow.ID;
                Items.Add(oListViewItem);

            }

            // If we should show the new application item, add it
            // This uses a tiny bit of magic to detect when this item is checked to allow the user to add a new app
            if (mShowNewApplicationItem)
            {
                // Italic marks the row as an action rather than an application.
                mNewApplicationItem.Font = new Font(this.Font, FontStyle.Italic);
                
                mNewApplicationItem.Checked = false;
                Items.Add(mNewApplicationItem);
            }

        }

        #endregion

		#region Protected, internal, & private methods


        /// <summary>
        /// Called when the user selects the "new application" item
        /// </summary>
        private void DoAddApplication()
        {
            Form frmBuilder = new AddApplicationForm();
            DialogResult result = frmBuilder.ShowDialog(this);

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The IsDisposed guard makes a second Dispose call a no-op.
            if (!IsDisposed)
            {
                try
                {
                    if( disposing )
                    {
                        if(components != null)
                        {
                            components.Dispose();
                        }
                    }
                }
                finally
                {
                    try
                    {
                        // Errors from the base ListView disposal are logged and swallowed so
                        // disposal never throws to the caller.
                        base.Dispose( disposing );
                    }
                    catch (Exception ex)
                    {
                        Galvilix.Utility.DBG.ERROR(ex.ToString());
                    }
                }
            }
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(KnownApplicationsListView));
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();

            this.columnHeader1.Text = resources.GetString("columnHeader1.Text");
            this.columnHeader2.Text = resources.GetString("columnHeader2.Text");
            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																			   this.columnHeader1,
																			   this.columnHeader2});
            this.Font = ((System.Drawing.Font)(resources.GetObject("this.Font")));
            this.FullRowSelect = (( bool )(resources.GetObject("FullRowSelect.Enabled")));
            this.View = System.Windows.Forms.View.Details;
            this.Resize += new System.EventHandler(this.KnownApplicationsListView_Resize);
            this.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.KnownApplicationsListView_ItemCheck);

        }
        #endregion

        private void KnownApplicationsListView_Resize(object sender, System.EventArgs e)
        {
            // Splits the width by the golden ratio: at 500 pixels the first column gets 309 and
            // the second 191.
            columnHeader1.Width = (int) (this.Width / (double)1.618);
            columnHeader2.Width = this.Width - columnHeader1.Width;
        }

        private void KnownApplicationsListView_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // Ticking the new-application row is always reverted to unchecked, so the row works as
            // a button and never shows as checked.
            if (mShowNewApplicationItem && e.Index == mNewApplicationItem.Index)
            {
                e.NewValue = CheckState.Unchecked;

                // Bring up the dialog to add a new application
                DoAddApplication();
            }
        }
    }
}
