/*
 * Shows a branded dialog with an OK button, a picture and a label whose text contains at most one
 * clickable link. Every constructor builds the layout from resources and applies branding first.
 * It then sets the text and places the link span at the first occurrence of the link string, or at
 * the start of the text when that string is absent. The URL is stored on that link. A click routes
 * URLs containing ".php?" through Landing.DoRedirectLanding and passes any other URL to the
 * browser unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	public class MessageBoxWithLinkLabel : Form
	{
		/// <summary>
		/// Public, so callers can change the text or links after construction.
		/// </summary>
		public LinkLabel linkLabel1;
		private Button            mOKButton;
		private PictureBox pictureBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

        
		/// <summary>
		/// The OK button returns DialogResult.OK and is the AcceptButton, so pressing Enter closes
		/// the dialog with OK.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MessageBoxWithLinkLabel));
            this.linkLabel1 = new LinkLabel();
            this.mOKButton = new Button();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.BackColor = Color.Transparent;
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // mOKButton
            // 
            this.mOKButton.BackColor = SystemColors.Control;
            this.mOKButton.Cursor = Cursors.Hand;
            this.mOKButton.DialogResult = DialogResult.OK;
            this.mOKButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.UseVisualStyleBackColor = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.Transparent;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // MessageBoxWithLinkLabel
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = Color.WhiteSmoke;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.linkLabel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxWithLinkLabel";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

		}

		public MessageBoxWithLinkLabel()
		{
			InitializeComponent();
            // Must follow InitializeComponent, because DoBranding styles mOKButton and linkLabel1,
            // which only exist after it.
            DoBranding();
		}

        public MessageBoxWithLinkLabel(string text, string link, string url)
        {
            InitializeComponent();
            DoBranding();

            linkLabel1.Text = text;
            // For example, text "See help here" with link "help" gives index 4 and LinkArea(4, 4).
            int linkLocation = text.IndexOf(link);
            if (linkLocation < 0)
            {
                // link not in text; put it at the front.
                linkLocation = 0;
            }
            linkLabel1.LinkArea = new LinkArea(linkLocation, link.Length);
            // Setting LinkArea leaves a single link, so Links[0] is the one that carries the url;
            // an empty link leaves none.
            if (linkLabel1.Links.Count > 0)
                linkLabel1.Links[0].LinkData = url;
        }

        /// <summary>
        /// Passes a null image, so the resource picture stays.
        /// </summary>
        public MessageBoxWithLinkLabel(string caption, string text, string link, string url)
            : this(caption, text, link, url, null)
        {
        }

        /// <summary>
        /// A dialog titled caption; without a link the text has none, and image, if given,
        /// replaces the picture.
        /// </summary>
        public MessageBoxWithLinkLabel(string caption, string text, string link, string url, Image image)
        {
            InitializeComponent();
            DoBranding();

            this.Text = caption;
            linkLabel1.Text = text;
            if (String.IsNullOrEmpty(link))
            {
                // An empty area means the label shows plain text with no link.
                linkLabel1.LinkArea = new LinkArea(0, 0);
            }
            else
            {
                linkLabel1.LinkArea = new LinkArea(Math.Max(text.IndexOf(link), 0), link.Length);
                linkLabel1.Links[0].LinkData = url;
            }
            if (image != null)
            {
                pictureBox1.Image = image;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void DoBranding()
        {
            Branding branding = Branding.Instance;
            branding.SetWindowIcon(this);
            branding.SetWindowBackground(this);
            branding.SetButton(mOKButton);

            // The label's link color is changed only when branding supplies one; Color.Empty keeps
            // the default.
            Color color = branding.GetColor(Branding.ColorType.LinkColor);
            if (color != Color.Empty)
            {
                linkLabel1.LinkColor = color;
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData holds the url string the constructors stored on the link.
            string url = e.Link.LinkData as string;
            if (url.Contains(".php?"))
            {
                // For example, "…/page.php?id=1" goes to the landing redirect rather than straight
                // to the browser.
                Landing.DoRedirectLanding(url);
            }
            else // Don't append branding information, so supplied URL string isn't modified
            {
                InternetBrowser.LaunchBrowser(url);
            }
        }
	}
}
