/*
 * Shows a dialog that lists suggested RSS feeds as checkable rows and lets the caller read back
 * the rows the user ticked. The constructor sets the UI culture, builds the controls and applies
 * branding. The Load event then fills the list from the default feed table, with the site name and
 * URL in the second and third columns. OK and Cancel close the form with the matching
 * DialogResult, after which RssListViewCheckedItems gives the chosen rows.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

namespace Galvilix.EvriMex.UI
{
    public class RssSuggestions : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeaderSite;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ColumnHeader columnHeaderUrl;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ListView listViewRss;

        /// <summary>
        /// Returns the live checked collection. In each row, SubItems[1] is the site name and
        /// SubItems[2] is the URL, because the first column is left blank.
        /// </summary>
        public System.Windows.Forms.ListView.CheckedListViewItemCollection RssListViewCheckedItems
        {
            get
            {
                return this.listViewRss.CheckedItems;
            }
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RssSuggestions));
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSite = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.columnHeaderUrl = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.listViewRss = new System.Windows.Forms.ListView();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeaderSite
            // 
            resources.ApplyResources(this.columnHeaderSite, "columnHeaderSite");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // columnHeaderUrl
            // 
            resources.ApplyResources(this.columnHeaderUrl, "columnHeaderUrl");
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = false;
            // 
            // listViewRss
            // 
            resources.ApplyResources(this.listViewRss, "listViewRss");
            this.listViewRss.CheckBoxes = true;
            this.listViewRss.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1,
				this.columnHeaderSite,
				this.columnHeaderUrl});
            this.listViewRss.FullRowSelect = true;
            this.listViewRss.GridLines = true;
            this.listViewRss.Name = "listViewRss";
            this.listViewRss.UseCompatibleStateImageBehavior = false;
            this.listViewRss.View = System.Windows.Forms.View.Details;
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // RssSuggestions
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.listViewRss);
            this.Name = "RssSuggestions";
            this.Load += new System.EventHandler(this.RssSuggestions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);

        }
        #region Public Methods
        public RssSuggestions()
        {
            // The culture is set before InitializeComponent so that ApplyResources loads the
            // strings and layout for the culture named in the CurrentUICulture app setting.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Do whatever branding we are supposed to do.
            DoBranding();
        }

        #endregion

        #region Protected, internal, & private methods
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

        private void DoBranding()
        {
            Galvilix.Utility.Branding branding = Galvilix.Utility.Branding.Instance;

            branding.SetWindowIcon(this);
            bool colors = branding.SetWindowBackground(this);
            // The label's text colour is changed only when branding reports that it changed the
            // window background.
            if (colors)
            {
                branding.SetRegularTextColor(this.label1);
            }
            branding.SetImage(this.mLogoPic);
            branding.SetButton(this.btnCancel);
            branding.SetButton(this.btnOK);

        }
        #endregion

		private void RssSuggestions_Load(object sender, System.EventArgs e)
		{
			LoadRssDefault();
		}
		private void LoadRssDefault()
		{
			Hashtable default_rss = Galvilix.EvriMex.Utility.RssFileMaker.RssFeedsDefault();
			// A Hashtable has no defined order, so the rows appear in no fixed order.
			IDictionaryEnumerator enumer = ( IDictionaryEnumerator )default_rss.GetEnumerator();
			while (enumer.MoveNext()) 
			{
				Console.WriteLine("\t{0}:\t{1}", enumer.Key, enumer.Value);
				ListViewItem item = new ListViewItem();
				// The first column stays empty and only shows the row's check box.
				item.Text = "";
				item.SubItems.Add(enumer.Key.ToString());
				item.SubItems.Add(enumer.Value.ToString());
				item.Checked = false;
				listViewRss.Items.Add(item);
			}        			
		}

		private void LoadRssFromFiles()
		{
			string path = Galvilix.Utility.ConfigManager.Instance.AppDataPath(RSS_SUGGESTION_FILE);
			if(System.IO.File.Exists(path))
			{
				XMLSettings.Settings os = new XMLSettings.Settings("Backup", path);
				string[,] t = os.GetSettingAll(SECTION_RSS_SITES);
				// GetLength(0) is the number of settings rows. Column 0 holds the site name and
				// column 1 holds the stored value.
				for (int i = 0; i < t.GetLength(0); i++) 
				{
					Console.WriteLine("Key: {0}  Values: {1}", t[i,0], t[i,1]);
					ListViewItem li = new ListViewItem();
					string s = t[i,1];
					string[] site = s.Split(new char[] {','});                
					li.Text = "";
					li.SubItems.Add(t[i,0]);
					li.SubItems.Add(site[0]);
					li.Checked = false;
					listViewRss.Items.Add(li);
				}
			}
		}
		private const string RSS_SUGGESTION_FILE = "rsssuggestion.xml";
		private const string SECTION_RSS_SITES = "RssSites";
	}
}
