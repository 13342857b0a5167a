/*
 * Lets the user edit a list of RSS feeds and choose how many articles to show, using a modal
 * dialog. The constructor sets the UI culture, builds the controls, applies branding and picks a
 * default article count. The Load event then fills the list from the user prefs file, or from the
 * built-in default feeds when that file is absent. The add, edit, delete and suggestion links
 * change only the in-memory ListView and open child dialogs for input. SaveRssSetttings later
 * writes the rows back as name keys with "url,checked" values, which is the format that loading
 * splits at the last comma.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using System.Globalization;
using System.Configuration;
using Galvilix.Utility;

namespace Galvilix.EvriMex.UI
{
    /// <summary>
    /// Dialog listing RSS feeds, one checkable row each. The first column stays blank; SubItems[1]
    /// holds the site name and SubItems[2] the URL, and every method here relies on those indexes.
    /// Its OK and Cancel handlers save nothing; feeds are written only when the caller invokes
    /// SaveRssSetttings.
    /// </summary>
    public class RssSelection : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListView listViewRss;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeaderSite;
        private System.Windows.Forms.ColumnHeader columnHeaderUrl;
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.PictureBox pictureBox2;
        /// <summary>
        /// Its items come from localized resources. SaveRssSetttings passes SelectedItem to
        /// Convert.ToInt32, so every item must be numeric text or saving throws a FormatException.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxArticlesNumber;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkLabelAdd;
        private System.Windows.Forms.LinkLabel linkLabelEdit;
        private System.Windows.Forms.LinkLabel linkLabelDelete;
        private System.Windows.Forms.LinkLabel linkLabelSuggestions;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// ApplyResources reads localized text, sizes and positions for the CurrentUICulture that
        /// the constructor set. Because AcceptButton and CancelButton are wired, Enter and Esc act
        /// as OK and Cancel, and the DialogResult on each button closes the modal form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RssSelection));
            this.listViewRss = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSite = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderUrl = new System.Windows.Forms.ColumnHeader();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.comboBoxArticlesNumber = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabelAdd = new System.Windows.Forms.LinkLabel();
            this.linkLabelEdit = new System.Windows.Forms.LinkLabel();
            this.linkLabelDelete = new System.Windows.Forms.LinkLabel();
            this.linkLabelSuggestions = new System.Windows.Forms.LinkLabel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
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
            this.listViewRss.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewRss.MultiSelect = false;
            this.listViewRss.Name = "listViewRss";
            this.listViewRss.UseCompatibleStateImageBehavior = false;
            this.listViewRss.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeaderSite
            // 
            resources.ApplyResources(this.columnHeaderSite, "columnHeaderSite");
            // 
            // columnHeaderUrl
            // 
            resources.ApplyResources(this.columnHeaderUrl, "columnHeaderUrl");
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // comboBoxArticlesNumber
            // 
            resources.ApplyResources(this.comboBoxArticlesNumber, "comboBoxArticlesNumber");
            this.comboBoxArticlesNumber.Items.AddRange(new object[] {
            resources.GetString("comboBoxArticlesNumber.Items"),
            resources.GetString("comboBoxArticlesNumber.Items1"),
            resources.GetString("comboBoxArticlesNumber.Items2"),
            resources.GetString("comboBoxArticlesNumber.Items3"),
            resources.GetString("comboBoxArticlesNumber.Items4"),
            resources.GetString("comboBoxArticlesNumber.Items5"),
            resources.GetString("comboBoxArticlesNumber.Items6"),
            resources.GetString("comboBoxArticlesNumber.Items7"),
            resources.GetString("comboBoxArticlesNumber.Items8"),
            resources.GetString("comboBoxArticlesNumber.Items9"),
            resources.GetString("comboBoxArticlesNumber.Items10"),
            resources.GetString("comboBoxArticlesNumber.Items11"),
            resources.GetString("comboBoxArticlesNumber.Items12"),
            resources.GetString("comboBoxArticlesNumber.Items13"),
            resources.GetString("comboBoxArticlesNumber.Items14")});
            this.comboBoxArticlesNumber.Name = "comboBoxArticlesNumber";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Name = "label2";
            // 
            // linkLabelAdd
            // 
            this.linkLabelAdd.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.linkLabelAdd, "linkLabelAdd");
            this.linkLabelAdd.Name = "linkLabelAdd";
            this.linkLabelAdd.TabStop = true;
            this.linkLabelAdd.UseCompatibleTextRendering = true;
            this.linkLabelAdd.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAdd_LinkClicked);
            // 
            // linkLabelEdit
            // 
            this.linkLabelEdit.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.linkLabelEdit, "linkLabelEdit");
            this.linkLabelEdit.Name = "linkLabelEdit";
            this.linkLabelEdit.TabStop = true;
            this.linkLabelEdit.UseCompatibleTextRendering = true;
            this.linkLabelEdit.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelEdit_LinkClicked);
            // 
            // linkLabelDelete
            // 
            this.linkLabelDelete.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.linkLabelDelete, "linkLabelDelete");
            this.linkLabelDelete.Name = "linkLabelDelete";
            this.linkLabelDelete.TabStop = true;
            this.linkLabelDelete.UseCompatibleTextRendering = true;
            this.linkLabelDelete.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDelete_LinkClicked);
            // 
            // linkLabelSuggestions
            // 
            resources.ApplyResources(this.linkLabelSuggestions, "linkLabelSuggestions");
            this.linkLabelSuggestions.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelSuggestions.Name = "linkLabelSuggestions";
            this.linkLabelSuggestions.TabStop = true;
            this.linkLabelSuggestions.UseCompatibleTextRendering = true;
            this.linkLabelSuggestions.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSuggestions_LinkClicked);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.FlatAppearance.BorderSize = 0;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // RssSelection
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.linkLabelSuggestions);
            this.Controls.Add(this.linkLabelDelete);
            this.Controls.Add(this.linkLabelEdit);
            this.Controls.Add(this.linkLabelAdd);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.comboBoxArticlesNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listViewRss);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RssSelection";
            this.Load += new System.EventHandler(this.RssSelection_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);
        }

        #region Variables

        /// <summary>
        /// Created by a field initializer, so it exists before the constructor body changes the
        /// culture. GetString(name) reads the CurrentUICulture at each call, so the titles and
        /// prompts still come out localized.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings	=	new ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

        #endregion

        #region	Class Constructors
        // default constructor
        public RssSelection()
        {
            // Must run before InitializeComponent so that ComponentResourceManager loads the
            // resources for this culture. If the CurrentUICulture key is missing from app
            // settings, the CultureInfo constructor receives null and throws.
            System.Threading.Thread.CurrentThread.CurrentUICulture=new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            
            // DoBranding and LoadSetting come after this because both touch controls created here.
            InitializeComponent();
            
            DoBranding();
            
            // Needs the combo items that InitializeComponent adds.
            LoadSetting();
        }

        /// <summary>
        /// Selects the fifth entry as the default. Load runs after the constructor, so saved
        /// preferences replace this choice.
        /// </summary>
        private void LoadSetting()
        {
            // default value
            comboBoxArticlesNumber.SelectedIndex = 4;
        }

        #endregion
        
        #region Class Methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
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
        /// <summary>
        /// Apply the branding to the form
        /// </summary>
        private void DoBranding()
        {
            // Every branding change below goes through this one Branding object.
            Branding b = Branding.Instance;

            // Add logo to form
            b.SetWindowIcon(this);

            // set window background
            bool backgoundSet = b.SetWindowBackground(this);

            // set label color
            if(backgoundSet)
            {
                // Text colours change only when a branded background was applied.
                b.SetRegularTextColor(this.label2);
                b.SetRegularTextColor(this.label3);
                b.SetRegularTextColor(this.linkLabelAdd);
                b.SetRegularTextColor(this.linkLabelEdit);
                b.SetRegularTextColor(this.linkLabelDelete);
                b.SetRegularTextColor(this.linkLabelSuggestions);
            }
            // Add image to form
            b.SetImage(this.mLogoPic);

            // set ok and cancel buttons and image
            b.SetButton(this.btnCancel);
            b.SetButton(this.btnOK);

            // set linkLabel colors
            Color clr = b.GetColor(Branding.ColorType.AboutFormText);
            // Color.Empty means branding defines no colour, so the links keep their designer
            // colours.
            if(clr != Color.Empty)
                this.linkLabelAdd.LinkColor=this.linkLabelEdit.LinkColor=this.linkLabelDelete.LinkColor=this.linkLabelSuggestions.LinkColor=clr;
        }

        /// <summary>
        /// Adds one feed. The user enters a site name and URL in RssAddRemove, and on OK a row is
        /// built in the same three-column layout.
        /// </summary>
        private void linkLabelAdd_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            RssAddRemove addform = new RssAddRemove();
            addform.Title	= resourcesFormStrings.GetString("RSSAddText.Text");
            // The URL field opens with a resource prompt string, not an empty value.
            addform.UrlSite	=  resourcesFormStrings.GetString("RSSUrlSiteText.Text");

            // Blocks until the child dialog closes. Any result other than OK leaves the list
            // unchanged.
            DialogResult dialogResult = addform.ShowDialog();

            if (dialogResult == DialogResult.OK)
            {
                // Inserting a new rss site url
                ListViewItem tmp = new ListViewItem();
                // The blank text keeps the first column empty so the checkbox sits alone in it.
                tmp.Text = "";
                tmp.SubItems.Add(addform.RssArticle);
                tmp.SubItems.Add(addform.UrlSite);
                tmp.Checked=true;			//sets the rss site to checked not the record
                // New feeds go to the top of the list. Unlike the suggestions path, no duplicate
                // URL check is made here.
                listViewRss.Items.Insert(0, tmp);
            }
        }
        /// <summary>
        /// Edit the RSS 
        /// </summary>
        private void linkLabelEdit_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Edit acts on the focused row rather than the selected one, so it can edit a row that
            // has focus but is no longer selected.
            ListViewItem itemFocused = listViewRss.FocusedItem;
			
            // FocusedItem is null when no row has ever been focused.
            if (itemFocused != null && listViewRss.Items.Count > 0)
            {
                // The dialog opens pre-filled with the row's current name and URL.
                RssAddRemove addform = new RssAddRemove();
                addform.RssArticle	= itemFocused.SubItems[1].Text;
                addform.UrlSite		= itemFocused.SubItems[2].Text;
                addform.Title		= resourcesFormStrings.GetString("RSSDialogTitle.Text");
                DialogResult dialogResult = addform.ShowDialog();
                if (dialogResult == DialogResult.OK)
                {
                    itemFocused.Text = "";
                    itemFocused.SubItems[1].Text = addform.RssArticle;
                    itemFocused.SubItems[2].Text = addform.UrlSite;
                    // Confirming an edit always checks the row, even when it was unchecked before.
                    itemFocused.Checked=true;	//sets the rss site to checked not the record
                }

                // Runs whether or not the edit was confirmed, so the edited row stays selected.
                itemFocused.Selected=true;
                listViewRss.FocusedItem.Focused=true;
            }
        }
        /// <summary>
        /// Delete the RSS
        /// </summary>
        private void linkLabelDelete_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // MultiSelect is off, so at most one item is selected.
            if (listViewRss.SelectedItems.Count > 0)
            {
                // Delete works from the selection, not the focus, so a row that is focused but not
                // selected cannot be deleted.
                ListViewItem item = listViewRss.SelectedItems[0];
                listViewRss.Items.Remove(item);
            }
        }
        /// <summary>
        /// Suggestion of the RSS
        /// </summary>
        private void linkLabelSuggestions_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Shows a list of suggested feeds. Only the rows the user checked there are copied
            // into this list, and only when the dialog returns OK.
            RssSuggestions  rssSuggestionsdialog = new RssSuggestions();
            DialogResult dialogResult = rssSuggestionsdialog.ShowDialog();
            if ( dialogResult == DialogResult.OK )
            {
                System.Windows.Forms.ListView.CheckedListViewItemCollection checkedItems = rssSuggestionsdialog.RssListViewCheckedItems;
                
                // These items belong to the suggestions dialog's ListView. A ListViewItem can sit
                // in only one ListView, so each one is cloned before it is added here.
                foreach( ListViewItem item in	checkedItems)
                {
                    ListViewItem newItem = new ListViewItem();
                    newItem = (ListViewItem)item.Clone();
                    // URLs already in the list are skipped, compared without regard to case.
                    if( !IsExist(item))
                    {
                        // Suggestions are appended at the end, while manual additions are inserted
                        // at the top.
                        listViewRss.Items.Add(newItem);
                    }
                }
            }
        }

        /// <summary>
        /// The button's DialogResult closes the dialog, so this handler has nothing to do.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs after the constructor. When a prefs file exists, the stored NumArticles replaces
        /// the constructor's default selection.
        /// </summary>
        private void RssSelection_Load(object sender, EventArgs e)
        {
            LoadRssSetttings();
        }

        private bool IsExist(ListViewItem item)
        {
            bool exists = false;
            foreach ( ListViewItem itemLink in listViewRss.Items )
            {
                if( string.Compare(itemLink.SubItems[2].Text, item.SubItems[2].Text, true) == 0)
                {
                    exists = true;
                    break;
                }
            }
            return exists;
        }

        private void LoadRssSetttings()
        {
            // Whether the file exists decides the branch. An existing file with no RssSites
            // entries gives an empty list, and the default feeds are not used.
            if(System.IO.File.Exists(ConfigManager.Instance.PathToConfig(@"config\rssuserprefs.xml")))
            {
                // Column 0 of each row holds the site name, which is the key. Column 1 holds the
                // stored "url,flag" value.
                string[,] RssSites = ConfigManager.Instance.GetSettingAll(ConfigManager.ConfigFile.UserPrefs , "RssSites" );
                for( int i=0;i < RssSites.GetLength(0); i++ )
                {
                    ListViewItem lvi = new ListViewItem();

                    int sep = RssSites[i,1].LastIndexOf(',');
                    string[] lpv = { RssSites[i,1].Substring(0, sep), RssSites[i,1].Substring(sep + 1) };
                    	           
                    lvi.Text = string.Empty;
                    lvi.SubItems.Add( RssSites[i,0] );
                    lvi.SubItems.Add( lpv[0] );
                    // Convert.ToBoolean accepts "True" or "False" in any letter case. Any other
                    // text throws a FormatException.
                    lvi.Checked = Convert.ToBoolean(lpv[1]);
                    listViewRss.Items.Add(lvi);
                }
            
                // Falls back to "5" when NumArticles is absent.
                comboBoxArticlesNumber.Text = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.UserPrefs,"Setting", "NumArticles" , "5");
            }
            else
            {
                // Without a prefs file, every default feed is shown checked, in Hashtable order,
                // which is unspecified. The article count keeps the constructor default.
                Hashtable htDefaultFeeds = RssFileMaker.RssFeedsDefault();
                // Each entry's key becomes the site name column and its value becomes the URL
                // column.
                IDictionaryEnumerator enumerator = htDefaultFeeds.GetEnumerator();
                while(enumerator.MoveNext())
                {
                    ListViewItem lvi = new ListViewItem();				       	           
                    lvi.Text = string.Empty;
                    lvi.SubItems.Add( enumerator.Key.ToString());
                    lvi.SubItems.Add( enumerator.Value.ToString());
                    lvi.Checked = true;
                    listViewRss.Items.Add(lvi);
                }
            }
        }

        /// <summary>
        /// Deletes every stored RssSites key before writing the current rows, so removed feeds do
        /// not survive. Values use the same "url,True" format that LoadRssSetttings parses.
        /// </summary>
        public void SaveRssSetttings()
        {
            // Reads the existing keys only so they can be removed. The result is checked for null
            // before use.
            string[,] rssSites = ConfigManager.Instance.GetSettingAll(ConfigManager.ConfigFile.UserPrefs ,"RssSites");
            // delete all old entries of the rss
            if(rssSites!=null)
            {
                for(int i=0; i<rssSites.GetLength(0);i++)
                {
                    // Keys are removed by site name, which is column 0 of the stored rows.
                    ConfigManager.Instance.DeleteKey(ConfigManager.ConfigFile.UserPrefs,"RssSites" , rssSites[i,0]);
                }
            }
            // Add all Rss Feeds
            foreach (ListViewItem item in listViewRss.Items)
            {
                // The site name becomes the key, so the list's row order is not written anywhere.
                string	ItemText	= item.SubItems[1].Text;
                string	SubUrlText	= item.SubItems[2].Text;

                string	strCheckBox	= string.Format("{0},{1}", SubUrlText , item.Checked?"True":"False");

                ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.UserPrefs , "RssSites" , ItemText, strCheckBox);
            }
            // Convert.ToInt32 turns a null SelectedItem into 0, so typed text that matches no item
            // is stored as 0.
            ConfigManager.Instance.SaveSettingInt(ConfigManager.ConfigFile.UserPrefs,"Setting","NumArticles" , Convert.ToInt32(this.comboBoxArticlesNumber.SelectedItem));
        }

        #endregion
    }
}
