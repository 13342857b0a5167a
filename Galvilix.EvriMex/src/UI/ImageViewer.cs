using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Galvilix.Interop;

namespace Galvilix.EvriMex.UI
{
    public class ImageViewer : UserControl
    {
        #region Declaration Section

        /// <summary>
        /// Holds only the scaled copy produced by LoadImage or a value assigned through Image;
        /// OnPaint draws whatever is here.
        /// </summary>
        private System.Drawing.Image m_Image;
        private string m_ImageLocation;
        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructor/Destructor Section
        /// <summary>
        /// Create a new instance of a <code>ImageViewer</code> control.
        /// </summary>
        public ImageViewer()
        {
            //Initialize the internal user control.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Property Section
        /// <summary>
        /// Gets or sets the current image to draw in this object
        /// </summary>
        public Image Image
        {
            get
            {
                /// Return the image.
                return m_Image;
            }
            // Assigning here does not change ImageLocation, so the two properties can disagree
            // after a direct set.
            set
            {
                /// Set the current image.
                m_Image = value;
            }
        }

        /// <summary>
        /// Gets or sets the image location for the image to view
        /// </summary>
        public string ImageLocation
        {
            get
            {
                return m_ImageLocation;
            }
            set
            {
                /// Set the image location.
                m_ImageLocation = value;
            }
        }
        #endregion

        #region Method Section
        /// <summary>
        /// Loads a image from the specified file.
        /// </summary>
        /// <param name="imageFilename">The complete image filepath to load the Image.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        public void LoadImage(string imageFilename, int width, int height)
        {
            // Any failure, including a missing file or a failed icon lookup, clears both the image
            // and its location, so the control never shows a stale picture after a failed load.
            try
            {
                Icon icon = null;
                Image image = null;
                //Attempt to load the supplied file as a image file (jpeg, gif, bmp, png, etc...)
                //if this is not an image, this call will throw an exception.
                //if that happens, fall back to the associated icon of the file.
                try
                {
                    image = Image.FromFile(imageFilename);
                }
                catch
                {
                    //set the image to NULL.
                    image = null;
                }
                // A null image here means the file could not be read as a picture, so the
                // associated icon is used instead; both branches produce a scaled bitmap in
                // m_Image.
                if (image != null)
                {
                    //Store the image location.
                    m_ImageLocation = imageFilename;
                    //Original size of image
                    int origImageWidth = image.Width;
                    // The smaller of the two ratios is used so the whole picture fits inside width
                    // by height with its aspect ratio kept. For a 400 by 200 image and a 100 by
                    // 100 request, the ratios are 0.25 and 0.5, so 0.25 gives a 100 by 50 bitmap.
                    int origImageHeight = image.Height;
                    //Size of the requested image
                    int reqImageWidth = width;
                    // A zero or negative request gives a zero or negative size, and new Bitmap
                    // then throws; the outer catch leaves the control empty.
                    int reqImageHeight = height;
                    //Calculate the percentage change of the request image width to the original image width.
                    double widthScalePct = ((double)reqImageWidth / (double)origImageWidth);
                    //Calculate the percentage change of the request image height to the original image height.
                    double heightScalePct = ((double)reqImageHeight / (double)origImageHeight);
                    //Calculate the actual scaled percentage to use.
                    double scalePct = widthScalePct < heightScalePct ? widthScalePct : heightScalePct;
                    //Scale the width of the image by the preferred scaled percentage.
                    origImageWidth = (int)(origImageWidth * scalePct);
                    //Scale the height of the image by the preferred scaled percentage.
                    origImageHeight = (int)(origImageHeight * scalePct);
                    //Create a new image buffer area with the specified size.
                    this.m_Image = new Bitmap(origImageWidth, origImageHeight);
                    //Get the graphics context of the image.
                    Graphics g = Graphics.FromImage(m_Image);

                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    //Draw the loaded image to the buffer using the graphics context
                    g.DrawImage(image, 0, 0, origImageWidth, origImageHeight);
                    //Dispose the graphics context.
                    g.Dispose();
                    // The source image is only needed for this one draw; once copied into the
                    // scaled buffer it is released so the file stays unlocked while the thumbnail
                    // is kept.
                    image.Dispose();
                }
                else
                {
                    //Extract the associated icon of the file.
                    icon = Galvilix.Interop.ExtractIcon.GetFileIcon(imageFilename, ExtractIcon.IconSize.Large, false);
                    //Convert the icon to a image.
                    image = icon.ToBitmap();
                    //Store the image location.
                    m_ImageLocation = imageFilename;
                    //Original size of icon
                    int origImageWidth = icon.Width;
                    // The icon is scaled by the same fit rule as a picture, so a small icon is
                    // enlarged to fill the request. For a 32 by 32 icon and a 100 by 80 request,
                    // the scale is 2.5 and the result is 80 by 80.
                    int origImageHeight = icon.Height;
                    //Size of the requested image
                    int reqImageWidth = width;
                    int reqImageHeight = height;
                    //Calculate the percentage change of the request image width to the original image width.
                    double widthScalePct = ((double)reqImageWidth / (double)origImageWidth);
                    //Calculate the percentage change of the request image height to the original image height.
                    double heightScalePct = ((double)reqImageHeight / (double)origImageHeight);
                    //Calculate the actual scaled percentage to use.
                    double scalePct = widthScalePct < heightScalePct ? widthScalePct : heightScalePct;
                    //Scale the width of the icon by the preferred scaled percentage.
                    origImageWidth = (int)(origImageWidth * scalePct);
                    //Scale the height of the icon by the preferred scaled percentage.
                    origImageHeight = (int)(origImageHeight * scalePct);
                    //Create a new image buffer area with the specified size.
                    this.m_Image = new Bitmap(origImageWidth, origImageHeight);
                    //Get the graphics context of the image.
                    Graphics g = Graphics.FromImage(m_Image);
                    /// Set the quality of the image layout.
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    //Draw the icon to the image using the graphics context
                    g.DrawImage(image, 0, 0, origImageWidth, origImageHeight);
                    //Dispose the graphics context.
                    g.Dispose();
                    // Only the icon is released here; the bitmap made from it by ToBitmap is left
                    // to the garbage collector.
                    icon.Dispose();
                }
            }
            catch (System.Exception)
            {
                //Set the image location to empty/null/nothingness.
                m_ImageLocation = null;
                //Clear the image.
                m_Image = null;
            }
        }
        #endregion

        #region Paint/Message Handlers
        /// <summary>
        /// Paints the image fitted and centred, on every paint, scaled again to the current control
        /// size; with no image, nothing is drawn at all.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics grapx = e.Graphics;
            if (grapx == null)
                return;

            // Returning early also skips the clear, so an empty control shows its ControlDark back
            // colour instead of the WhiteSmoke fill.
            if (m_Image == null)
                return;

            //Original size of image
            int origImageWidth = m_Image.Width;
            int origImageHeight = m_Image.Height;
            //Size of the requested image
            int thumbnailWidth = this.Width;
            // The fit is computed again against the control size rather than reused from
            // LoadImage, so the picture follows resizing. For a 100 by 50 bitmap in the default
            // 227 by 210 control, the scale is 2.27, giving 227 by 113 drawn at an offset of 0,
            // 48.
            int thumbnailHeight = this.Height;
            //Calculate the percentage change of the request image width to the original image width.
            double widthScalePct = ((double)thumbnailWidth / (double)origImageWidth);
            //Calculate the percentage change of the request image height to the original image height.
            double heightScalePct = ((double)thumbnailHeight / (double)origImageHeight);
            //Calculate the actual scaled percentage to use.
            double scalePct = widthScalePct < heightScalePct ? widthScalePct : heightScalePct;
            //Scale the width of the image by the preferred scaled percentage.
            origImageWidth = (int)(origImageWidth * scalePct);
            //Scale the height of the image by the preferred scaled percentage.
            origImageHeight = (int)(origImageHeight * scalePct);
            //Adjust the X offset of the image to make it look center aligned
            int xOffset = (thumbnailWidth - origImageWidth) / 2;
            //Adjust the Y offset of the image to make it look center aligned
            int yOffset = (thumbnailHeight - origImageHeight) / 2;
            //Fill the background with a white smoke color ONLY so there is no distracting background.
            grapx.Clear(Color.WhiteSmoke);
            //Draw the bitmap to the graphics control.
            grapx.DrawImage(m_Image, xOffset, yOffset, origImageWidth, origImageHeight);
            //Draw a blank border around the image.
            grapx.DrawRectangle(new Pen(Color.Transparent), xOffset, yOffset, origImageWidth, origImageHeight);
        }

        /// <summary>
        /// A resize changes the fitted size and offsets, so the whole surface is repainted rather
        /// than only the newly exposed area.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            //Invalidate window
            this.Invalidate();
        }

        #endregion

        /// <summary>
        /// Double buffering is turned on here, which avoids flicker when OnPaint clears the surface
        /// and then redraws it.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.DoubleBuffered = true;
            this.Name = "ImageViewer";
            this.Size = new System.Drawing.Size(227, 210);
            this.ResumeLayout(false);
        }
    }
}
