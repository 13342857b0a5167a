namespace Galvilix.Utility
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// Owner-drawn button. It keeps its own state (None, Hover, Pressed) and chooses the background
    /// image from that state and Enabled.
    /// </summary>
    public class CustomButton : System.Windows.Forms.UserControl, System.Windows.Forms.IButtonControl
    {
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set by the key-up handler just before it calls CustomButton_MouseUp. That handler raises
        /// Click only while this is true.
        /// </summary>
        private bool calledbykey = false; //to check if button Up called by KeyUp 
        State mButtonState = State.None;
        private System.Drawing.Image mDisableImage;
        private System.Drawing.Image mDefaultImage;
        private System.Drawing.Image mNormalImage;
        private System.Drawing.Image mHoverImage;
        private System.Drawing.Image mClickImage;
        private System.Drawing.Image ShieldImage;
        private System.Drawing.Image mButtonImage;
        private string mButtonText;
        private int mCornerRadius = 8;
        private System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.None;
        private bool isDefault;
        private System.Drawing.Font mFont;
        private System.Drawing.Color mFontColor = Color.Black;

        private bool bShieldIcon = false;

        #region constructor/desctructor
        public CustomButton()
        {
			this.InitializeComponent();

			// UserPaint with AllPaintingInWmPaint and DoubleBuffer gives flicker-free owner
			// drawing. ResizeRedraw repaints on every size change, and Selectable lets the control
			// take focus so the key handlers run.
			this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | 
						  System.Windows.Forms.ControlStyles.DoubleBuffer | 
						  System.Windows.Forms.ControlStyles.ResizeRedraw | 
						  System.Windows.Forms.ControlStyles.UserPaint |
                          System.Windows.Forms.ControlStyles.Selectable |
                          System.Windows.Forms.ControlStyles.SupportsTransparentBackColor,
			              true);
			
			// SetStyle with SupportsTransparentBackColor has to run before this line. WinForms
			// rejects a transparent BackColor on a control without that style.
			this.BackColor = System.Drawing.Color.Transparent;
			this.Cursor = Cursors.Hand;

			System.ComponentModel.ComponentResourceManager rm = new System.ComponentModel.ComponentResourceManager(typeof(CustomButton));
			ShieldImage = (System.Drawing.Image) rm.GetObject("Shield16");
			
			//Set default values
			NormalImage = (System.Drawing.Image) rm.GetObject("RegularButtonImage");
			if (NormalImage == null)
			{
				NormalImage = new System.Drawing.Bitmap(this.BackgroundImage);
			}
			// Read separately from NormalImage so that a later change to NormalImage leaves this
			// resource image as the fallback. CheckButtons and SetButtonStyle use it.
			mDefaultImage = (System.Drawing.Image) rm.GetObject("RegularButtonImage");
			if (mDefaultImage == null)
			{
				mDefaultImage = new System.Drawing.Bitmap(this.BackgroundImage);
			}
			HoverImage = (System.Drawing.Image) rm.GetObject("RegularButtonHoverImage");
			if (HoverImage == null)
			{
				HoverImage = new System.Drawing.Bitmap(this.BackgroundImage);
			}
			ClickImage = (System.Drawing.Image) rm.GetObject("RegularButtonClickImage");
			if (ClickImage == null)
			{
				ClickImage = new System.Drawing.Bitmap(this.BackgroundImage);
			}
			// The disabled look is derived once from the normal image. Setting NormalImage
			// afterwards does not rebuild it; only SetButtonStyle does.
			DisableImage = DrawGrayScaleImage(NormalImage);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();

            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hides the background image layout from the designer.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new System.Windows.Forms.ImageLayout BackgroundImageLayout
        {
            get
            {
                return base.BackgroundImageLayout;
            }
            set
            {
                base.BackgroundImageLayout = value;
            }
        }

        /// <summary>
        /// Hides the background image from the designer.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new System.Drawing.Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;
            }
        }

        public System.Drawing.Image DisableImage
        {
            get
            {
                return mDisableImage;
            }
            set
            {
                mDisableImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the background image of the button when it is in its normal state.
        /// </summary>
        [Category("Appearance"), DefaultValue(null),
        System.ComponentModel.Description("The normal background image for the button.")]		
        public System.Drawing.Image NormalImage
        {
            get
            {
                return mNormalImage;
            }
            set
            {
                mNormalImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the background image of the button when it is in its hovered state.
        /// </summary>
        [Category("Appearance"), DefaultValue(null),
        System.ComponentModel.Description("The background image for the button when hovered.")]		
        public System.Drawing.Image HoverImage
        {
            get
            {
                return mHoverImage;
            }
            set
            {
                mHoverImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the background image of the button when it is in its clicked state.
        /// </summary>
        [Category("Appearance"), DefaultValue(null),
        System.ComponentModel.Description("The background image for the button when clicked.")]		
        public System.Drawing.Image ClickImage
        {
            get
            {
                return mClickImage;
            }
            set
            {
                mClickImage = value;
                Invalidate();
            }
        }
        #endregion

        #region Draw Back images

        /// <summary>
        /// Draws the disabled background image of the button.
        /// </summary>
        private void DrawDisableImage(Graphics g)
        {
            // The disabled image is drawn only while the control is disabled; state is ignored.
            if (true == this.Enabled) return;

            DrawImage (g, DisableImage);
        }

        /// <summary>
        /// Draws the normal background image of the button.
        /// </summary>
        private void DrawNormalImage(Graphics g)
        {
            if ((this.Enabled == false) || (mButtonState != State.None))
                return;

            DrawImage(g, NormalImage);
        }

        /// <summary>
        /// Draws the hovered background image of the button.
        /// </summary>
        private void DrawHoverImage(Graphics g)
        {
            if ((this.Enabled == false) || (mButtonState != State.Hover))
                return;

            DrawImage(g, HoverImage);
        }

        /// <summary>
        /// Draws the pressed background image of the button.
        /// </summary>
        private void DrawClickImage(Graphics g)
        {   
            if ((this.Enabled == false) || (mButtonState != State.Pressed))
                return;

            DrawImage(g, mClickImage);
        }

        /// <summary>
        /// Draws img clipped to the rounded shape when CornerRadius is above zero. A null image
        /// draws nothing, but the clip is still reset.
        /// </summary>
        private void DrawImage (Graphics g, Image img)
        {
            if (CornerRadius > 0)
            {
                SetClip (g);
            }

            if (img != null)
            {
                Rectangle rect = this.ClientRectangle;
                // The image is stretched to 2 pixels less than the width and 1 less than the
                // height. For 100x32 it fills 98x31 from the top left.
                rect.Width  -= 2;
                rect.Height -= 1;
                g.DrawImage (img, rect);
            }

            // The clip is reset even when SetClip was skipped. Later drawing (button image, text,
            // stroke) is therefore never limited to the rounded shape.
            g.ResetClip ();
        }
        #endregion

        #region Draw button image

        /// <summary>
        /// Gets or set the image to be displayed on the button.
        /// </summary>
        /// <value>The image to be displayed on the button.</value>
        [Category("Image"), DefaultValue(null),
        System.ComponentModel.Description("The image displayed on the button that is used to help the user identify its function.")]
        private System.Drawing.Image ButtonImage
        {
            get
            {
                return mButtonImage;
            }
            set
            {
                mButtonImage = value;
                this.Invalidate();
            }
        }

        private System.Drawing.ContentAlignment mButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;

        /// <summary>
        /// Gets or sets the image alignment ot the ButtonImage on the button.
        /// </summary>
        /// <value>Alignment of the ButtonImage on the button.</value>
        [Category("Image"), DefaultValue(System.Drawing.ContentAlignment.MiddleLeft),
        System.ComponentModel.Description("The alignment of the image in relation to the button.")]
        private System.Drawing.ContentAlignment ButtonImageAlign
        {
            get
            {
                return mButtonImageAlign;
            }
            set
            {
                mButtonImageAlign = value;
                this.Invalidate();
            }
        }

        private System.Drawing.Size mButtonImageSize = new Size(16,16);
        /// <summary>
        /// Gets or sets the size of the ButtonImage.
        /// </summary>
        /// <seealso cref="ButtonImage"/>
        /// <seealso cref="ButtonImageAlign"/>
        /// <value>The size of ButtonImage.</value>
        [Category("Image"), DefaultValue(typeof(System.Drawing.Size),"16, 16"),
        System.ComponentModel.Description("The size of the image to be displayed on thebutton. This property defaults to 16x16.")]
        private System.Drawing.Size ButtonImageSize
        {
            get
            {
                return mButtonImageSize;
            }
            set
            {
                mButtonImageSize = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Draws the ButtonImage on the button.
        /// </summary>
        private void DrawButtonImage(Graphics g)
        {
            if (ButtonImage == null) return;

            // Gap between the button image and the control edge. TopLeft, and any value not listed
            // below, keeps the start rectangle (8,8) at ButtonImageSize. A 16x16 image MiddleLeft
            // on a 32-high button lands at (8,8).
            int spacer = 8;

            Rectangle rect = new Rectangle(spacer, spacer, ButtonImageSize.Width,ButtonImageSize.Height);

            switch (ButtonImageAlign)
            {
                case System.Drawing.ContentAlignment.TopCenter:
                    // Integer halves: a width of 101 with a 16-wide image gives x = 50 - 8 = 42.
                    rect = new Rectangle(this.Width / 2 - ButtonImageSize.Width / 2, spacer, ButtonImageSize.Width,ButtonImageSize.Height);
                    break;
                case System.Drawing.ContentAlignment.TopRight:
                    rect = new Rectangle(this.Width - spacer - ButtonImageSize.Width, spacer, ButtonImageSize.Width,ButtonImageSize.Height);
                    break;

                case System.Drawing.ContentAlignment.MiddleLeft:
                    rect = new Rectangle(spacer, this.Height / 2 - ButtonImageSize.Height / 2, ButtonImageSize.Width, ButtonImageSize.Height);
                    break;
                case System.Drawing.ContentAlignment.MiddleCenter:
                    rect = new Rectangle(this.Width / 2 - ButtonImageSize.Width/2, this.Height / 2 - ButtonImageSize.Height / 2, ButtonImageSize.Width, ButtonImageSize.Height);
                    break;
                case System.Drawing.ContentAlignment.MiddleRight:
                    rect = new Rectangle(this.Width - spacer - ButtonImageSize.Width, this.Height / 2 - ButtonImageSize.Height / 2, ButtonImageSize.Width, ButtonImageSize.Height);
                    break;

                case System.Drawing.ContentAlignment.BottomLeft:
                    rect = new Rectangle(spacer, this.Height - spacer - ButtonImageSize.Height, ButtonImageSize.Width, ButtonImageSize.Height);
                    break;
                case System.Drawing.ContentAlignment.BottomCenter:
                    rect = new Rectangle(this.Width / 2 - ButtonImageSize.Width / 2, this.Height - spacer - ButtonImageSize.Height, ButtonImageSize.Width, ButtonImageSize.Height);
                    break;
                case System.Drawing.ContentAlignment.BottomRight:
                    rect = new Rectangle(this.Width - spacer - ButtonImageSize.Width, this.Height - spacer - ButtonImageSize.Height, ButtonImageSize.Width, ButtonImageSize.Height);
                    break;
            }


            g.DrawImage(ButtonImage, rect);
        }
        #endregion

        #region Draw Text

        /// <summary>
        /// Gets or sets the button text that is displayed on the button. To determine the mnemonic, precede the    character with an ampersand.
        /// </summary>
        /// <value>The text that is displayed on the button.</value>
        [Browsable(true), Category("Text"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),System.ComponentModel.Description("The text that is displayed on the button.")]
        public override string Text
        {
            get
            {
                return mButtonText;
            }
            set
            {
                // Kept in mButtonText, which is what DrawButtonText draws. Null reads back as empty,
                // as a control's text does (the window system takes it for the window's title).
                mButtonText = value == null ? string.Empty : value;
                Invalidate();
            }
        }

        private System.Drawing.ContentAlignment mTextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        /// <summary>
        /// Gets or sets the alignment of the button text that is displayed on the control.
        /// </summary>
        /// <value>One of the ContentAlignment values representing the alignment of the button text displayed on the button control. The default is ContentAlignment.MiddleCenter</value>
        [Browsable(true), Category("Text"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),DefaultValue(typeof(System.Drawing.ContentAlignment),"MiddleCenter"),System.ComponentModel.Description("The alignment of the button text that is displayed on the control.")]
        public System.Drawing.ContentAlignment TextAlign
        {
            get
            {
                return mTextAlign;
            }
            set
            {
                mTextAlign = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the foreground color of the control.
        /// </summary>
        /// <value>A Color that represents the foreground color of the control. The default is Black.</value>
        private System.Drawing.Color mForeColor = Color.Black;
        [Browsable(true), Category("Text"), DefaultValue(typeof(System.Drawing.Color), "White"), System.ComponentModel.Description("The color with which the text is drawn.")]
        public override System.Drawing.Color ForeColor
        {
            get
            {
                return mForeColor;
            }
            set
            {
                mForeColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets the StringFormat Object representing the ContentAlignment enumeration.
        /// </summary>
        /// <param name="align">The ContentAlignment enumeration that represents how the string should be aligned with the OwnerDrawStringLayout class.</param>
        /// <returns>The StringFormat that represents the OwnerDrawStringLayout alignment.</returns>
        private StringFormat StringFormatAlignment(ContentAlignment textAlign)
        {
            // Vertical placement comes from the row of the ContentAlignment value, horizontal from
            // its column. For example, BottomRight gives LineAlignment Far and Alignment Far.
            StringFormat s = new StringFormat();
            switch (textAlign) 
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    s.LineAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    s.LineAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    s.LineAlignment = StringAlignment.Far;
                    break;
            }

            switch (textAlign) 
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    s.Alignment = StringAlignment.Near;
                    break;
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    s.Alignment = StringAlignment.Center;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    s.Alignment = StringAlignment.Far;
                    break;
            }
            return s;
        }

        /// <summary>
        /// Draws the ButtonText on the button.
        /// </summary>
        private void DrawButtonText(Graphics g)
        {
            StringFormat sf = StringFormatAlignment(this.TextAlign);

            g.DrawString(mButtonText, 
                         this.Font, 
                         new System.Drawing.SolidBrush(this.Enabled ? this.ForeColor : System.Drawing.Color.Silver),
                         new Rectangle(8, 0, this.Width-14, this.Height),
                         sf);
        }
        #endregion

        #region Draw corners/stroke

        /// <summary>
        /// Gets or sets the radius value of the corners and the stroke drawn around the outside of the button.
        /// </summary>
        [Category("Appearance"), DefaultValue(8),
        System.ComponentModel.Description("The radius for the button corners. The greater this value is, the more 'smooth' the corners are. This property should not be greater than half of the controls height.")]
        public int CornerRadius
        {
            get
            {
                return mCornerRadius;
            }
            set
            {
                mCornerRadius = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sets the clipping region of the graphics surface.
        /// </summary>
        /// <param name="g">Graphics object with a clipping region set.</param>
        private void SetClip(Graphics g)
        {
            // Clips 1 pixel inside the stroke path. For 100x32 the clip rectangle is (1,1,97,29),
            // so background images do not paint over the outline.
            Rectangle rect = this.ClientRectangle;
            rect.X += 1;
            rect.Y += 1;
            rect.Width -= 3;
            rect.Height -= 3;

            // The same radius is used for all four corners.
            using (GraphicsPath path = RoundRect((RectangleF)rect, this.CornerRadius, this.CornerRadius, this.CornerRadius, this.CornerRadius))
            {
                g.SetClip(path);
            }
        }

        /// <summary>
        /// Gets a rectangle path from a rectangle, allowing for varying degrees of rounding for the corners.
        /// </summary>
        /// <param name="r">Rectangle coordinates to round.</param>
        /// <param name="r1">Upper left corner radius.</param>
        /// <param name="r2">Upper right corner radius.</param>
        /// <param name="r3">Lower right corner radius.</param>
        /// <param name="r4">Lower left corner radius.</param>
        private GraphicsPath RoundRect(RectangleF r, float r1, float r2, float r3, float r4)
        {
            float left = r.X;
            float top = r.Y;
            float width = r.Width;
            float height = r.Height;

            GraphicsPath path = new GraphicsPath();

            // top left corner
            path.AddBezier(left, top + r1, left, top, left + r1, top, left + r1, top);

            // top right corner
            path.AddLine(left + r1, top, left + width - r2, top);
            // Each corner takes its radius from both adjacent edges. When two radii add up to more
            // than the width or height, the straight segments run backwards and the outline
            // crosses itself.
            path.AddBezier(left + width - r2, top, left + width, top, left + width, top + r2, left + width, top + r2);

            // bottom right corner
            path.AddLine(left + width, top + r2, left + width, top + height - r3);
            path.AddBezier(left + width, top + height - r3, left + width, top + height, left + width - r3, top + height, left + width - r3, top + height);

            // bottom left corner
            path.AddLine(left + width - r3, top + height, left + r4, top + height);
            path.AddBezier(left + r4, top + height, left, top + height, left, top + height - r4, left, top + height - r4);

            // close it
            path.AddLine(left, top + height - r4, left, top + r1);
            return path;
        }

        private Color mWindowBackColor = Color.Empty;

        /// <summary>
        /// Draws the outer stroke on the graphics object.
        /// </summary>
        /// <param name="g">Graphics object to draw on.</param>
        private void DrawOuterStroke(Graphics g)
        {
            // Zero or a negative radius turns the outline off. DrawImage then also skips clipping.
            if (CornerRadius <= 0) return;
			// Color.Empty marks "not fetched yet". The branding window colour is read once, on the
			// first paint with corners, and kept for the control's lifetime.
			if (mWindowBackColor == Color.Empty)
			{
				mWindowBackColor = Branding.Instance.GetColor(Branding.ColorType.WindowBackColor);
			}

            // The path is 1 pixel narrower and shorter than the client area because a GDI+ outline
            // reaches x+width and y+height. For 100x32 the path covers 99x31, keeping the right
            // and bottom edges visible.
            Rectangle rect = this.ClientRectangle;
            rect.Width -= 1;
            rect.Height -= 1;

            using (GraphicsPath path = RoundRect((RectangleF)rect, this.CornerRadius, this.CornerRadius, this.CornerRadius, this.CornerRadius))
            {
				using (Pen pen = new Pen(mWindowBackColor))
				{ 
					g.DrawPath(pen, path);
				}
            }
        }
        #endregion

        #region properties

        [Category("Behavior"),
        DefaultValue(System.Windows.Forms.DialogResult.None),
        System.ComponentModel.Description("Sets The dialog-box result produced in a modal form by clicking the button.")
        ]
        public virtual System.Windows.Forms.DialogResult DialogResult
        {
            get
            {
                return dialogResult;
            }
            set
            {
                // Values outside the DialogResult enum are rejected before they are stored.
                if (!Enum.IsDefined(typeof(System.Windows.Forms.DialogResult), value))
                {
                    throw new System.ComponentModel.InvalidEnumArgumentException("value", (int)value, typeof(System.Windows.Forms.DialogResult));
                }
                dialogResult = value;
            }
        }
        #endregion

        #region Notify default
        public void NotifyDefault(bool value)
        {
            this.isDefault = value;
        }
        #endregion

        #region PerformClick
        public void PerformClick()
        {
            // Routes through the key-up path with Return, so calledbykey is set and
            // CustomButton_MouseUp raises Click. The state also ends as Hover, as after a real
            // click.
            CustomButton_KeyUp(null, new KeyEventArgs(System.Windows.Forms.Keys.Return));
        }
        #endregion

		#region IButtonControl Members

		#region Draw the control
		/// <summary>
		/// Takes care of handling all of the painting associated with the button.
		/// </summary>
		/// <param name="sender">The control raising the event.</param>
		/// <param name="e"> Paint event argument containing the graphics and cliprectangle to paint.</param>
		private void CustomButton_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// set some default properties for painting
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

			// draw background images and the button image (optional)
            DrawDisableImage(e.Graphics);
			// Each background method returns early unless Enabled and mButtonState match its own
			// case, so one background image at most is drawn per paint. The button image and text
			// come after it so they sit on top. The stroke is drawn last, over the edge.
			DrawNormalImage(e.Graphics);
			DrawHoverImage(e.Graphics);
			DrawClickImage(e.Graphics);
			DrawButtonImage(e.Graphics);

			// draw the button text
			DrawButtonText(e.Graphics);

			// draw the outer stroke around the button to define it (optional - use CornerRadius < 0 to turn off corners)
			DrawOuterStroke(e.Graphics);
		}
        #endregion

        #region Resize
        private void CustomButton_Resize(object sender, System.EventArgs e)
        {
            // round the corners of the control by setting the REGION property
            Rectangle rect = this.ClientRectangle;
            // The region is 1 pixel larger on every side than the client area. For 100x32 it spans
            // (-1,-1) to 102x34, so the outer stroke lies inside the visible shape. The region is
            // rebuilt only on resize, so a later CornerRadius change only repaints.
            rect.X -= 1;
            rect.Y -= 1;
            rect.Width += 2;
            rect.Height += 2;

            using (GraphicsPath path = RoundRect((RectangleF)rect, this.CornerRadius, this.CornerRadius, this.CornerRadius, this.CornerRadius))
            {
                this.Region = new Region(path);
            }
            
        }
        #endregion

        #region Mouse over/move/down/up
        private void CustomButton_MouseEnter(object sender, System.EventArgs e)
        {
            // GotFocus is wired to this handler too. Hover is shown only when the cursor is really
            // inside the client area, so focus arriving by keyboard while the mouse is elsewhere
            // leaves the state unchanged.
            Point pt = this.PointToClient(System.Windows.Forms.Cursor.Position);
            if (!this.ClientRectangle.Contains(pt))
                return;

            this.mButtonState = State.Hover;
            Invalidate();
        }

        private void CustomButton_MouseLeave(object sender, System.EventArgs e)
        {
            // Also wired to LostFocus, so losing focus drops a hover or pressed look back to the
            // normal image.
            this.mButtonState = State.None;
            Invalidate();
        }

        private void CustomButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            // Only the left button presses the button. Other buttons keep the current look.
            mButtonState = State.Pressed;
            Invalidate();
        }

        private void CustomButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            // After a release the cursor is taken to be still over the control, so the hover look
            // returns.
            this.mButtonState = State.Hover;
            Invalidate();

			// The form is looked up on each release. A button not placed on a form keeps its own
			// DialogResult.
			if(this.FindForm() != null && dialogResult != System.Windows.Forms.DialogResult.None)
			{
				this.FindForm().DialogResult = dialogResult;
			}

			// Only keyboard-driven calls raise Click here. A real mouse click already gets Click
			// from the base control. The flag is cleared first so a later mouse release does not
			// raise a second click.
			if(calledbykey)
			{
				calledbykey = false;
				this.OnClick(System.EventArgs.Empty);
			}
        }
        #endregion

        #region Keyboard events
        /// <summary>
        /// Key down event for when user hits the spacebar. Converts the key into a mouse down event which calls the CustomButton_MouseDown (Simulates a "real" button).
        /// </summary>
        private void CustomButton_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Both Space and Return start a press. Any other key is ignored.
            if (e.KeyCode != Keys.Space && e.KeyCode != Keys.Return)
                return;

            // A synthetic left-button press, so CustomButton_MouseDown's left-button check passes
            // and the pressed look shows while the key is held.
            MouseEventArgs mouse = new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0);
            CustomButton_MouseDown(sender, mouse);
        }

        /// <summary>
        /// Key up event for when user hits the spacebar. Converts the key into a mouse up event which calls the CustomButton_MouseUp (Simulates a "real" button). 
        /// </summary>
        private void CustomButton_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Space && e.KeyCode != Keys.Return)
                return;

            MouseEventArgs mouse = new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0);
            // Must be set before the mouse-up call, which reads and clears it.
            calledbykey = true;
            CustomButton_MouseUp(sender, mouse);
        }
        #endregion

		#endregion

		public bool ShieldIcon
		{
			get
			{
				return bShieldIcon;
			}

			set
			{
				// Only a change of value touches ButtonImage. Setting true twice keeps the current
				// image, and switching to false clears it to null.
				if (value==true && bShieldIcon==false)
				{
					ButtonImage = ShieldImage;
				}
				else if (value==false && bShieldIcon==true)
				{
					ButtonImage = null;
				}

				bShieldIcon = value;
			}
		}

		public void SetEnabled(bool bEnabled)
		{
			this.Enabled = bEnabled;

			if (this.Enabled == false)
			{
				ForeColor	= System.Drawing.Color.Gray;
			}
			else
			{
				// mFontColor holds the last colour set through SetFontColor, so re-enabling
				// restores the style's text colour instead of leaving Gray.
				ForeColor = mFontColor;
			}
		}

		private void CheckButtons ()
		{
			// Fills only the slots that are still null. Normal and pressed take the branding
			// regular image, hover takes the regular hover image, and each falls back to
			// mDefaultImage when the lookup fails or returns null.
			if (mNormalImage != null && mHoverImage != null && mClickImage != null)
				return;

			Image img = null;
			try
			{
				img = Branding.Instance.GetImage (Branding.ImageType.RegularButtonImage);
			}
			catch {}

			if (img == null)
			{
				img = mDefaultImage;
			}

			Image hover = null;
			try
			{
				hover = Branding.Instance.GetImage (Branding.ImageType.RegularButtonHoverImage);
			}
			catch {}

			if (hover == null)
			{
				hover = mDefaultImage;
			}

			if (mNormalImage == null)
			{
				NormalImage = img;
			}
			if (mHoverImage == null)
			{
				HoverImage = hover;
			}
			if (mClickImage == null)
			{
				// Assigns the field, not ClickImage, so this line triggers no repaint.
				mClickImage = img;
			}
		}

		/// <summary>
		/// Prepares an image for use as a disabled image in the control (makes the image gray)
		/// </summary>
		private Bitmap DrawGrayScaleImage(Image image)
		{   
            if (image == null)
                return null;

			// Works on a copy, so the image passed in is never changed. A null image gives null,
			// which leaves DisableImage empty.
			Bitmap bmp = new Bitmap(image);

			// we need a copy to draw the grayscale image in, otherwise, the
			//  image will be disabled permanently
			Bitmap disabledBitmap = new Bitmap(bmp.Width, bmp.Height);
			
			//  draw the image on the new bitmap (copy it)
			Graphics gfx = Graphics.FromImage(disabledBitmap);
			// The plain copy goes down first. DrawImageDisabled then paints the greyed version
			// over it on the same bitmap.
			gfx.DrawImage(bmp, 0, 0);

			// and make it gray
			// Draw the bitmap with another method.
			ControlPaint.DrawImageDisabled(gfx, bmp, 0, 0, Color.Empty);
			gfx.Dispose();

			return disabledBitmap;
		}

		public enum State { None, Hover, Pressed}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Name = "CustomButton";
            this.Size = new System.Drawing.Size(100, 32);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CustomButton_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CustomButton_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.CustomButton_KeyUp);
            this.MouseEnter += new System.EventHandler(this.CustomButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.CustomButton_MouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CustomButton_MouseUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CustomButton_MouseDown);
            this.GotFocus += new System.EventHandler(this.CustomButton_MouseEnter);
            this.LostFocus += new System.EventHandler(this.CustomButton_MouseLeave);
            this.Resize += new System.EventHandler(this.CustomButton_Resize);

		}
		#endregion

		#region new member functions
		public void SetFontColor (Color color)
		{
			if (color != Color.Empty)
			{
				// Color.Empty is ignored, so a style that yields no text colour keeps the current
				// one.
				mFontColor = ForeColor = color;
			}
		}
		public void SetFont (Font newFont)
		{
			mFont = Font = newFont;			
			Invalidate ();
		}
		public void SetButtonStyle (ButtonStyle bStyle)
		{
			Branding brand = Branding.Instance;
			
			// Start values for the three images. When a Branding lookup throws, bPass turns false
			// and none of them is applied.
			Bitmap nm = new Bitmap(mDefaultImage);
			Bitmap hv = new Bitmap(mDefaultImage);
			Bitmap cl = new Bitmap(mDefaultImage);
			Color fontClr = Color.Empty;
			Color backColor = Color.Empty;
			Font newFont = null;

			bool bPass = true;
			switch (bStyle) 
			{
				case ButtonStyle.Action:
					try 
					{
						nm = brand.GetImage (Branding.ImageType.ActionButtonImage);
						hv = brand.GetImage (Branding.ImageType.ActionButtonHoverImage);
						cl = brand.GetImage (Branding.ImageType.ActionButtonClickImage);
						backColor = brand.GetColor (Branding.ColorType.ActionButtonBackColor);
						fontClr = brand.GetColor (Branding.ColorType.ActionButtonTextColor);
						// Action and Regular use 9 pt, Wizard and Bold use 10 pt. All keep the
						// current font family.
						newFont = new Font (Font.FontFamily, 9, FontStyle.Bold);
					}
					catch 
					{
						bPass = false;
					}

					break;
				case ButtonStyle.Wizard:
					try 
					{
						nm = brand.GetImage (Branding.ImageType.WizardButtonImage);
						hv = brand.GetImage (Branding.ImageType.WizardButtonHoverImage);
						cl = brand.GetImage (Branding.ImageType.WizardButtonClickImage);						
						backColor = brand.GetColor (Branding.ColorType.WizardButtonBackColor);
						fontClr = brand.GetColor (Branding.ColorType.WizardButtonTextColor);
						newFont = new Font (Font.FontFamily, 10, FontStyle.Bold);
					}
					catch 
					{
						bPass = false;
					}

					break;
				case ButtonStyle.Bold:
					try 
					{
						nm = brand.GetImage (Branding.ImageType.BoldButtonImage);
						hv = brand.GetImage (Branding.ImageType.BoldButtonHoverImage);
						cl = brand.GetImage (Branding.ImageType.BoldButtonClickImage);						
						backColor = brand.GetColor (Branding.ColorType.BoldButtonBackColor);
						fontClr = brand.GetColor (Branding.ColorType.BoldButtonTextColor);	
						newFont = new Font (Font.FontFamily, 10, FontStyle.Bold);
					}
					catch 
					{
						bPass = false;
					}

					break;
				case ButtonStyle.Regular:
				default:
					try 
					{
						nm = brand.GetImage (Branding.ImageType.RegularButtonImage);
						hv = brand.GetImage (Branding.ImageType.RegularButtonHoverImage);
						cl = brand.GetImage (Branding.ImageType.RegularButtonClickImage);						
						backColor = brand.GetColor (Branding.ColorType.RegularButtonBackColor);
						fontClr = brand.GetColor (Branding.ColorType.RegularButtonTextColor);
						newFont = new Font (Font.FontFamily, 9, FontStyle.Regular);
					}
					catch 
					{
						bPass = false;
					}

					break;
			}

			if (bPass)
			{
				// Applying images counts as success only when it finishes. If it throws, a known
				// branding back colour is used as a plain BackColor instead, and the font is still
				// applied.
				bPass = false;
				try 
				{
					NormalImage  = nm;
					HoverImage = hv;
					ClickImage = cl;
					// Runs after the three setters so that any image Branding returned as null is
					// filled in.
					CheckButtons ();
					if (NormalImage != null)
					{
						// The grey version is rebuilt from whatever normal image is now set.
						DisableImage = DrawGrayScaleImage(NormalImage);
					}
					bPass = true;
				}
				catch 
				{
					if (backColor != Color.Empty)
					{
						BackColor = backColor;
						bPass = true;
					}
				}
			}

			// Font and text colour change only when images or the back colour were applied. A
			// style whose lookups failed leaves the current look fully untouched.
			if (bPass)
			{
				// SetFont stores the font in mFont and in Font, then repaints.
				SetFont (newFont);
				SetFontColor (fontClr);
			}
		}
		#endregion

		#region enum class
		/// <summary>
		/// This class defines the different styles that the CustomButton can represent.
		/// </summary>
		public enum ButtonStyle { Regular, Action, Bold, Wizard, OkStyle = Action,
			// The names the monitor's windows use.
			OK = Action, ArcRight = Action, OsBlue = Regular, StandardBox = Regular, Galvilix = Regular }
		#endregion
	}
}
