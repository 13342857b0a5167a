/*
 * Shows a branded modal message dialog with an optional image, text with a clickable link part, up
 * to two buttons and an optional check box. Every constructor sets the thread's UI culture and
 * builds the controls, and all but the parameterless one end in Init, which lays out and resizes
 * the form and then applies branding. Overloads taking MsgButtons first split pair values with
 * SplitPair, fill the icon and label tables with GetDefaults, and pass the looked-up images and
 * strings to Init. The kept MsgButtons values let the click handlers return Yes/No or OK/Cancel.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;

namespace Galvilix.Utility
{
	public class MsgBox : System.Windows.Forms.Form
	{
        /// <summary>
        /// Win32 call used by MsgBox_Shown to bring the dialog in front of other windows; the
        /// window handle is passed as an int.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
        public static extern int SetForegroundWindow(int hwnd);

        #region Enums

        public enum MsgButtons
        {
            Yes,
            No,
            OK,
            Cancel,
            /// <summary>
            /// Has no label and no image, so Init leaves that button's text alone, and as the
            /// cancel button it is never made visible.
            /// </summary>
            None,
            // Pairs: both buttons of the pair; a button given beside a pair names the default one.
            OKCancel,
            YesNo
        }

        public enum MsgIcons
        {
            Info,
            Question,
            Warning,
            Error,
            Hand,
            None,
            /// <summary>
            /// These aliases share the numeric value of Warning or Info, so as Hashtable keys they
            /// find the same image as the value they alias.
            /// </summary>
            Exclamation = Warning,
            INFO = Info,
            Information = Info,
            // The clock (please wait) icon: the information art here.
            CLOCK = Info
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this also shows the picture box, even when the new image is null.
        /// </summary>
        public Image OriginalImage
        {
            get { return mPictureBox.Image; }
            set
            {
                mPictureBox.Image = value;
                mPictureBox.Visible = true;
            }
        }

        #endregion

        #region Controls

		private System.Windows.Forms.PictureBox mPictureBox;
		private System.Windows.Forms.LinkLabel mLinkLabel;
        private CustomButton mOKButton;
        private CustomButton mCancelButton;
        #endregion

        #region Private Members
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds the icon images and button labels read by GetDefaults, apart from the designer
		/// resources that InitializeComponent applies.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Field initializers run before any constructor body, so this culture is ready when each
        /// constructor assigns it to the thread; it stays set on the calling thread after the
        /// dialog closes.
        /// </summary>
        private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);
		/// <summary>
		/// Keyed by MsgIcons and MsgButtons and empty until GetDefaults runs, so only the
		/// enum-based constructors look values up here.
		/// </summary>
		private Hashtable mMsgIcons = new Hashtable();
		private Hashtable mMsgButtons = new Hashtable();
		/// <summary>
		/// The enum value each button stands for; the string-based constructors keep these
		/// defaults, so their clicks return OK and Cancel.
		/// </summary>
		private MsgButtons mOKMsgButton = MsgButtons.OK;
		private MsgButtons mCancelMsgButton = MsgButtons.Cancel;
        private CheckBox mOptionalCheckBox;
        /// <summary>
        /// The check box height before its text is set, so Init can measure how much the text made
        /// it grow.
        /// </summary>
        private int mOptionalCheckBoxOriginalHeight;
        #endregion

        #region Constructors

		public MsgBox()
		{
            // Set before InitializeComponent so the designer resources are applied in the branded
            // language.
            Thread.CurrentThread.CurrentUICulture = ci;

            //Required for Windows Form Designer support
            InitializeComponent();

            // No Init here, so the form keeps its designer text, image and buttons.
            DoBranding();
		}

        /// <summary>
        /// No title is passed, so the designer's window title stays.
        /// </summary>
        public MsgBox(string text, string link, string url)
            : this(null, text, link, url, null)
        {
        }

        public MsgBox(string title, string text, string link, string url, Bitmap image)
            : this(title, text, link, url, image, null, null)
        {
        }

        public MsgBox(string title, string text, string link, string url, Bitmap image, string okButtonText, string cancelButtonText)
            : this(title, text, link, url, image, okButtonText, cancelButtonText, null) { }

        public MsgBox(string title, string text, string link, string url, Bitmap image, string okButtonText, string cancelButtonText, string checkBoxText)
        {
            Thread.CurrentThread.CurrentUICulture = ci;

            InitializeComponent();

            Init(title, text, link, url, image, okButtonText, cancelButtonText, checkBoxText);
		}

        public MsgBox(string title, string text, string link, string url, Bitmap image, MsgButtons okButton, MsgButtons cancelButton, string checkBoxText)
        {
            Thread.CurrentThread.CurrentUICulture = ci;
            
            InitializeComponent();
            
            // SplitPair reads mCancelButton, so it must run after InitializeComponent; it also
            // turns a pair into two single buttons, because the label table has no entries for
            // pairs.
            SplitPair(ref okButton, ref cancelButton);
            mOKMsgButton = okButton;
            mCancelMsgButton = cancelButton;
            GetDefaults();
            
            // These lookups need GetDefaults to have filled the table; a value with no entry gives
            // null, which Init treats as no label.
            Init(title, text, link, url, image, (string)mMsgButtons[okButton], (string)mMsgButtons[cancelButton], checkBoxText);
        }

        public MsgBox(string title, string text, MsgIcons icon, MsgButtons okButton)
            : this(title, text, null, null, icon, okButton, MsgButtons.None) { }

        public MsgBox(string title, string text, MsgIcons icon, MsgButtons okButton, MsgButtons cancelButton)
            : this(title, text, null, null, icon, okButton, cancelButton) { }

        public MsgBox(string title, string text, string link, string url, MsgIcons icon, MsgButtons okButton, MsgButtons cancelButton)
            : this(title, text, link, url, icon, okButton, cancelButton, null) { }

        public MsgBox(string title, string text, string link, string url, MsgIcons icon, MsgButtons okButton, MsgButtons cancelButton, string checkBoxText)
		{
            Thread.CurrentThread.CurrentUICulture = ci;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Same order as above: split pairs, keep the values for the click handlers, fill the
			// tables, then look up the icon and labels.
			SplitPair(ref okButton, ref cancelButton);
			mOKMsgButton = okButton;
			mCancelMsgButton = cancelButton;
			GetDefaults();

            Init(title,
                text,
                link,
                url,
                (Bitmap)mMsgIcons[icon],
                (string)mMsgButtons[okButton],
                (string)mMsgButtons[cancelButton],
                checkBoxText);
		}

        /// <summary>
        /// A pair given as the OK-side button fills both buttons (OK and Cancel, Yes and No); the
        /// button given beside it names the default one, which Enter presses.
        /// </summary>
        private void SplitPair(ref MsgButtons okButton, ref MsgButtons cancelButton)
        {
            // Plain values pass through unchanged. Example: (YesNo, No) makes Enter press the No
            // button and becomes (Yes, No); (OKCancel, None) becomes (OK, Cancel), with Enter left
            // on OK as InitializeComponent set it.
            if (okButton != MsgButtons.OKCancel && okButton != MsgButtons.YesNo)
                return;
            if (cancelButton == MsgButtons.Cancel || cancelButton == MsgButtons.No)
                AcceptButton = mCancelButton;
            cancelButton = okButton == MsgButtons.YesNo ? MsgButtons.No : MsgButtons.Cancel;
            okButton = okButton == MsgButtons.YesNo ? MsgButtons.Yes : MsgButtons.OK;
        }

        private void GetDefaults()
        {
            // Clearing first keeps Hashtable.Add from throwing on duplicate keys if the tables
            // were filled before.
            mMsgIcons.Clear();
            mMsgIcons.Add(MsgIcons.Hand, resourcesFormStrings.GetObject("Hand.Image"));
            mMsgIcons.Add(MsgIcons.Info, resourcesFormStrings.GetObject("Info.Image"));
            mMsgIcons.Add(MsgIcons.Question, resourcesFormStrings.GetObject("Question.Image"));
            mMsgIcons.Add(MsgIcons.Warning, resourcesFormStrings.GetObject("Warning.Image"));
            mMsgIcons.Add(MsgIcons.Error, resourcesFormStrings.GetObject("Error.Image"));
            // A null image makes Init hide the picture box and shift the text left.
            mMsgIcons.Add(MsgIcons.None, null);

            mMsgButtons.Clear();
            mMsgButtons.Add(MsgButtons.Yes, resourcesFormStrings.GetString("Yes.Text"));
            mMsgButtons.Add(MsgButtons.No, resourcesFormStrings.GetString("No.Text"));
            mMsgButtons.Add(MsgButtons.OK, resourcesFormStrings.GetString("OK.Text"));
            mMsgButtons.Add(MsgButtons.Cancel, resourcesFormStrings.GetString("Cancel.Text"));
            mMsgButtons.Add(MsgButtons.None, null);
        }

		/// <summary>
		/// Also usable on a form built by the parameterless constructor. A null title or text, or
		/// an empty button text, leaves that part as it was; a null image hides the picture box and
		/// narrows the form.
		/// </summary>
		public void Init(string title, string text, string link, string url, Bitmap image, 
            string okButtonText, string cancelButtonText, string checkBoxText)
		{
			if(title != null)
			{
				Text = title;
			}
			
            // Now save the original picturebox image
            OriginalImage = mPictureBox.Image;
			
			// Through the OriginalImage setter, the step above makes the picture box visible; the
			// null branch below hides it again.
			if(image != null)
			{
				mPictureBox.Image = image;
			}
			else
			{
				mPictureBox.Image = null;
				mPictureBox.Visible = false;
				
				//shift over to start of form
				Point origPBLoc = mLinkLabel.Location;
                // Example: label at X 60 and picture at X 12 give xDist 48, so the label moves to
                // X 12, the form gets 48 pixels narrower and the check box lines up with the
                // label.
                int xDist = origPBLoc.X - mPictureBox.Location.X;
				mLinkLabel.Location = mPictureBox.Location;
                mOptionalCheckBox.Location = new Point(mLinkLabel.Location.X, mOptionalCheckBox.Location.Y);
				
				this.Size = new Size(this.Size.Width-xDist, this.Size.Height);
			}

            if (checkBoxText != null)
            {
                // Measured before the text goes in, so the growth the text causes can be added to
                // the form height later.
                mOptionalCheckBoxOriginalHeight = mOptionalCheckBox.Size.Height;
                mOptionalCheckBox.Text = checkBoxText;
                mOptionalCheckBox.Visible = true;
            }
			
			
			// Heights are read before and after the text is set; the designer holds the label's
			// width at 300, so longer text can only change its height.
			int penIdealHeight = mLinkLabel.Size.Height;
			if(text != null)
			{
				//add the text & format it correctly.
				mLinkLabel.Text = text;
			}
			
			int penNewHeight = mLinkLabel.Size.Height;

            // The check box moves by the label's height change, upward if the text made the label
            // shorter, and its own growth is added. Example: label 13 to 39 and check box 17 to 30
            // move it down 26 and give a total growth of 39.
            if (checkBoxText != null)
            {
                //Lets move the check box over to fit nicely after the mLinkLabel text.
                mOptionalCheckBox.Location = new Point(mOptionalCheckBox.Location.X, mOptionalCheckBox.Location.Y + penNewHeight - penIdealHeight);
                penNewHeight += (mOptionalCheckBox.Size.Height - mOptionalCheckBoxOriginalHeight);
            }

			// Only growth is applied; if the text made the label shorter, the form keeps its
			// height.
			if(penNewHeight > penIdealHeight)
			{
                // Since there is not enough space to show the message completely, we'll increase the height 
                // of the form so that there is enough space for the text to show completely.

                this.Size = new Size(this.Size.Width, this.Size.Height + (penNewHeight - penIdealHeight));
			}
			
			// IndexOf finds the first match; a link not found in the text is underlined from the
			// start for its own length. Without text or link, an empty area turns link clicks off.
			if(text != null && link != null)
			{
				//See where the link starts in the text
				int startIndex = text.IndexOf(link);
				if(startIndex < 0){startIndex = 0;} //could not find the link in the text
				
				mLinkLabel.LinkArea = new LinkArea(startIndex, link.Length);
			}
			else
			{
                mLinkLabel.LinkArea = new LinkArea(0, 0);
			}
			
			// Setting LinkArea rebuilds the Links collection, so the URL is attached afterwards;
			// an empty area leaves no link to carry it.
			if(url != null && mLinkLabel.Links.Count > 0)
			{
				//make sure later in events ony the url is sent as link data
				mLinkLabel.Links[0].LinkData = url;
			}

            // Null or empty texts leave the buttons as they are, so the cancel button is shown
            // only when it gets a label.
            if (!String.IsNullOrEmpty(okButtonText))
            {
                mOKButton.Text = okButtonText;
            }
            if (!String.IsNullOrEmpty(cancelButtonText))
            {
                mCancelButton.Text = cancelButtonText;
                mCancelButton.Visible = true;
            }

            // Branding runs last, after text and sizes are set.
            DoBranding();
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void DoBranding()
        {
            Branding branding = Branding.Instance;

            // The "Sync" product type gets its own window icon; text colors change only if the
            // branded background was applied.
            branding.SetFont(this);
            // set the window icon
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                branding.SetWindowIcon(this, Branding.IconType.AutoSyncIcon);
            }
            else
            {
                branding.SetWindowIcon(this);
            }

            bool success = branding.SetWindowBackground(this);
            if (success)
            {
                branding.SetRegularTextColor(mLinkLabel);
                branding.SetRegularTextColor(mOptionalCheckBox);
            }

            // Both buttons get the regular style and the link its branded color whether or not the
            // background was applied.
            mOKButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
            mCancelButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
            branding.SetLinkColor(mLinkLabel, Branding.ColorType.LinkColor);
        }

        

		#region Event Listeners
        private void mLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Empty when Init had no text or no link.
			if(mLinkLabel.LinkArea.IsEmpty)
			{
				return;
			}

			string link = e.Link.LinkData as string;
            // Null when no url was given, since Init then never set LinkData.
            if (String.IsNullOrEmpty(link))
            {
                return;
            }
            // Links containing ".php?" go through the landing redirect; all others open in the
            // browser.
            if (link.Contains(".php?"))
            {
                Landing.DoRedirectLanding(link);
                return;
            }
            else
            {
                InternetBrowser.LaunchBrowser(link);
            }
		}
		#endregion

		#region Public Methods

		public DialogResult ShowMsg(IWin32Window owner)
		{
			// With an owner, the start position comes from the designer settings.
			if(owner == null)
			{
				//if owner is null, center on screen
				StartPosition = FormStartPosition.CenterScreen;
			}
			return ShowDialog(owner);
		}

        /// <summary>
        /// Shortcut with a single button and no cancel button.
        /// </summary>
        public static DialogResult ShowMsg(IWin32Window owner, string title, string text, MsgIcons icon, MsgButtons okButton)
        {
            return ShowMsg(owner, title, text, icon, okButton, MsgButtons.None);
        }

        public static DialogResult ShowMsg(IWin32Window owner, string title, string text, MsgIcons icon, MsgButtons okButton, MsgButtons cancelButton)
		{
			// No link or check box; the result comes from the button clicked, or Cancel if the
			// window is closed.
			MsgBox msgBox = new MsgBox(title, text, icon,okButton, cancelButton);

			if(owner == null)
			{
				//if owner is null, center on screen
				msgBox.StartPosition = FormStartPosition.CenterScreen;
			}
			DialogResult dr = msgBox.ShowDialog(owner);
			
            return dr;
		}


        private void MsgBox_Shown(object sender, EventArgs e)
        {
            // http://support.microsoft.com/Default.aspx?scid=kb%3Ben-us%3B320680&Product=netfx
            
            this.Activate();
            this.Show();

            // if this is the last form in the form list then it may be based below the main form.
            // so if we set it the topmost form, it will be guaranteed to come to the front.
            // by setting it to topmost false, then it doesnt mess up when the user switches to another application.
            TopMost = true;
            TopMost = false;
            MsgBox.SetForegroundWindow(Handle.ToInt32());
        }

        /// <summary>
        /// Read after ShowDialog returns; closing a modal form hides it without disposing it, so
        /// the check box state is still there.
        /// </summary>
        public bool OptionBoxIsChecked()
        {
            return this.mOptionalCheckBox.Checked;
        }
		#endregion

		#region InitializeComponent
        private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MsgBox));
            this.mLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mOKButton = new Galvilix.Utility.CustomButton();
            this.mPictureBox = new System.Windows.Forms.PictureBox();
            this.mCancelButton = new Galvilix.Utility.CustomButton();
            this.mOptionalCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.mPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // mLinkLabel
            // 
            resources.ApplyResources(this.mLinkLabel, "mLinkLabel");
            this.mLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.mLinkLabel.MaximumSize = new System.Drawing.Size(300, 0);
            this.mLinkLabel.MinimumSize = new System.Drawing.Size(300, 0);
            this.mLinkLabel.Name = "mLinkLabel";
            this.mLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mLinkLabel_LinkClicked);
            // 
            // mOKButton
            // 
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.BackColor = System.Drawing.Color.Transparent;
            this.mOKButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.ClickImage")));
            this.mOKButton.CornerRadius = 0;
            this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOKButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.DisableImage")));
            this.mOKButton.ForeColor = System.Drawing.Color.Black;
            this.mOKButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.HoverImage")));
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.NormalImage")));
            this.mOKButton.ShieldIcon = false;
            this.mOKButton.Text = null;
            this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mPictureBox
            // 
            this.mPictureBox.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mPictureBox, "mPictureBox");
            this.mPictureBox.Name = "mPictureBox";
            this.mPictureBox.TabStop = false;
            // 
            // mCancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.BackColor = System.Drawing.Color.Transparent;
            this.mCancelButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.ClickImage")));
            this.mCancelButton.CornerRadius = 0;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.DisableImage")));
            this.mCancelButton.ForeColor = System.Drawing.Color.Black;
            this.mCancelButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.HoverImage")));
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.NormalImage")));
            this.mCancelButton.ShieldIcon = false;
            this.mCancelButton.Text = null;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mOptionalCheckBox
            // 
            resources.ApplyResources(this.mOptionalCheckBox, "mOptionalCheckBox");
            this.mOptionalCheckBox.Name = "mOptionalCheckBox";
            this.mOptionalCheckBox.UseVisualStyleBackColor = true;
            // 
            // MsgBox
            // 
            this.AcceptButton = this.mOKButton;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.mOptionalCheckBox);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mPictureBox);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mLinkLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MsgBox";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Shown += new System.EventHandler(this.MsgBox_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.mPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
        
        private void mOKButton_Click(object sender, EventArgs e)
		{
			MsgButtons dr = mOKMsgButton;

            // The designer gives this button DialogResult.OK; it is replaced with Yes when the
            // button stands for Yes.
            if (dr == MsgButtons.Yes)
                DialogResult = DialogResult.Yes;
            else
                DialogResult = DialogResult.OK;

			Close();
		}

        private void mCancelButton_Click(object sender, EventArgs e)
		{
			MsgButtons dr = mCancelMsgButton;
            // Likewise No replaces the designer's Cancel result; None and Cancel both give Cancel.
            if (dr == MsgButtons.No)
                DialogResult = DialogResult.No;
            else
                DialogResult = DialogResult.Cancel;

            Close();
		}
	}
}
