/*
 * A user control that shows a framed preview of photo thumbnails, built from a list of image URLs.
 * GenerateThumbnails empties the flow panel and refills it with one ThumbnailPic per URL, or shows
 * a "no items" label when there are none. Callers can read the panel and the hidden loading
 * picture through the two getters, and change the caption text through PreviewControlLabelText.
 */
using System.Collections;
using System.Windows.Forms;
using Galvilix.EvriMex;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
    public partial class DownloadFilterThumbnailPreviewControl : UserControl
    {
        public string PreviewControlLabelText
        {
            get { return lblThumbPreview.Text; }
            set { lblThumbPreview.Text = value; }
        }

        public PictureBox GetLoadingThumbnail()
        {
            return this.mLoadingPicture;
        }

        public FlowLayoutPanel GetThumbnailFlowLayoutPanel()
        {
            return this.mThumbnailPreviewFlowLayoutPanel;
        }

        public DownloadFilterThumbnailPreviewControl()
        {
            InitializeComponent();
        }

        public void GenerateThumbnails(ArrayList imgUrls)
        {
            // Clear only removes controls, so each old ThumbnailPic is disposed first; the loop
            // runs backwards over the indexes.
            for (int i = mThumbnailPreviewFlowLayoutPanel.Controls.Count - 1; i >= 0; i--)
            {
                ThumbnailPic oldTp = mThumbnailPreviewFlowLayoutPanel.Controls[i] as ThumbnailPic;
                if (oldTp != null)
                    oldTp.Dispose();
            }
            mThumbnailPreviewFlowLayoutPanel.Controls.Clear();

            // A null or empty list leaves the panel empty and shows the label instead.
            if (imgUrls != null && imgUrls.Count > 0)
            {
                mNoTagsLabel.Visible = false;
                ThumbnailPic tp;
                foreach (string imgUrl in imgUrls)
                {
                    tp = new ThumbnailPic(imgUrl);
                    mThumbnailPreviewFlowLayoutPanel.Controls.Add(tp);
                    // Pumps messages after each add so the panel can paint while a long list is
                    // still loading.
                    Application.DoEvents();
                }
            }
            else
            {
                mNoTagsLabel.Visible = true;
            }
        }
    }
}
