/*
 * A modal dialog for entering an RSS article name and its site URL. The caller sets RssArticle,
 * UrlSite and Title before showing it, and Load copies them into the two text boxes and the
 * caption. OK copies the boxes back into the fields. Closing then keeps an OK close from going
 * through while either box is empty or the URL lacks an http or https prefix.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Galvilix.Utility;
using System.Data;
using System.Configuration;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Summary description for AddRemove.
	/// </summary>
	public class RssAddRemove : System.Windows.Forms.Form
	{
		private string mRssArticle;
		private string mUrlSite;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.Button mCancelBtn;
		private System.Windows.Forms.Button mOKBtn; 
		private string mTitle;						//caption (local only)
		#region Member
		private System.Windows.Forms.TextBox textBoxUrl;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxRss;
		private System.Windows.Forms.Label label1;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion

		//Public Methods and Properties...
		#region Public

        public string RssArticle
        {
            get { return mRssArticle; }
            set { mRssArticle = value; }
        }

        public string UrlSite
        {
            get { return mUrlSite; }
            set { mUrlSite = value; }
        }
		public string Title
		{
			get { return mTitle; }
			set { mTitle = value; }
		}
		#endregion

		#region Windows Form resource Methods
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RssAddRemove));
			this.mCancelBtn = new System.Windows.Forms.Button();
			this.mOKBtn = new System.Windows.Forms.Button();
			this.textBoxUrl = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxRss = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mCancelBtn
			// 
			resources.ApplyResources(this.mCancelBtn, "mCancelBtn");
			this.mCancelBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mCancelBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelBtn.FlatAppearance.BorderSize = 0;
			this.mCancelBtn.Name = "mCancelBtn";
			this.mCancelBtn.UseVisualStyleBackColor = false;
			// 
			// mOKBtn
			// 
			resources.ApplyResources(this.mOKBtn, "mOKBtn");
			this.mOKBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mOKBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKBtn.FlatAppearance.BorderSize = 0;
			this.mOKBtn.Name = "mOKBtn";
			this.mOKBtn.UseVisualStyleBackColor = false;
			this.mOKBtn.Click += new System.EventHandler(this.mOKBtn_Click);
			// 
			// textBoxUrl
			// 
			resources.ApplyResources(this.textBoxUrl, "textBoxUrl");
			this.textBoxUrl.Name = "textBoxUrl";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Name = "label2";
			// 
			// textBoxRss
			// 
			resources.ApplyResources(this.textBoxRss, "textBoxRss");
			this.textBoxRss.Name = "textBoxRss";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Name = "label1";
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// RssAddRemove
			// 
			this.AcceptButton = this.mOKBtn;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.mCancelBtn;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mCancelBtn);
			this.Controls.Add(this.mOKBtn);
			this.Controls.Add(this.textBoxUrl);
			this.Controls.Add(this.textBoxRss);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RssAddRemove";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.RssAddRemove_Closing);
			this.Load += new System.EventHandler(this.RssAddRemove_Load);
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Constructors
		/// <summary>
		/// The UI culture is set before InitializeComponent so that ApplyResources loads the
		/// control texts for the culture named in the CurrentUICulture app setting.
		/// </summary>
		public RssAddRemove()
		{
			/// <summary> 
			/// Required designer support.
			/// </summary>
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo( ConfigurationSettings.AppSettings ["CurrentUICulture"] );
			InitializeComponent();

			// Branding restyles controls, so it must run after InitializeComponent has created
			// them.
			DoBranding();

		}
		#endregion

		#region Dispose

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
		#endregion

		#region Private Methods
		/// <summary>
		/// Supplies the localized warning texts and captions that the Closing validation looks up
		/// by key.
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

		private void DoBranding()
		{
			Branding branding = Branding.Instance;

			// Set this form up with the window icon
			branding.SetWindowIcon(this);

			// Returns 'true' if it's using one of the sepecial background colors
			bool bUseCorrectForeColor = branding.SetWindowBackground(this);

			// Comment out if you don't want to change the text colors
			if (bUseCorrectForeColor)
			{
				// Labels are recoloured only when SetWindowBackground reports one of its special
				// backgrounds.
				branding.SetRegularTextColor(this.label1);
				branding.SetRegularTextColor(this.label2);
			}
			// Change the image on this form
			branding.SetImage(mLogoPic);

			// Buttons
			branding.SetButton(mCancelBtn);
			branding.SetButton(mOKBtn);
		}

		private void mOKBtn_Click(object sender, System.EventArgs e)
		{
            // Click runs before Closing, so these fields already hold the box texts even if
            // validation then cancels the close.
            mRssArticle = this.textBoxRss.Text;
            mUrlSite = this.textBoxUrl.Text;

		}
		#endregion

		#region Event Handling
		private void RssAddRemove_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.DialogResult == DialogResult.OK) // return false if values is invalid
			{
				bool isString = false;
				string strErrorMsg = "";
				string strErrorCaption = "";
				if (textBoxRss.Text.Length == 0)
				{
					isString = true;
                    strErrorMsg = resourcesFormStrings.GetString("RSSArticleText.Text");
					strErrorCaption = resourcesFormStrings.GetString("RSSArticleCaption.Text");
				}
				else if (textBoxUrl.Text.Length == 0)
				{
					isString = true;
					strErrorMsg = resourcesFormStrings.GetString("RSSUrlText.Text");
					strErrorCaption = resourcesFormStrings.GetString("RSSUrlCaption.Text");
				}
				else if (!(textBoxUrl.Text.ToLower().StartsWith("http://") || textBoxUrl.Text.ToLower().StartsWith("https://")))
				{
					isString = true;
					strErrorMsg = resourcesFormStrings.GetString("RSSExtText.Text");
					strErrorCaption = resourcesFormStrings.GetString("RSSExtCaption.Text");
				}
				// if error, show warning and cancel
				if (isString)
				{
					MessageBox.Show(this, strErrorMsg, strErrorCaption);
					// Cancelling keeps the dialog open with the typed text intact so it can be
					// corrected.
					e.Cancel = true;
				}		
			}
		}

		private void RssAddRemove_Load(object sender, System.EventArgs e)
		{
			// A property left null shows as an empty box.
			this.textBoxRss.Text = mRssArticle;
			this.textBoxUrl.Text = mUrlSite;
			this.Text = mTitle;
		}
		#endregion
	}
}
