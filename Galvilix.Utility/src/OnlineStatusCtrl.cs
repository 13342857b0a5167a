/*
 * A Windows Forms control that shows server connection state as a picture plus localized text.
 * Init sets the thread's UI culture from the branding language, and only on its first run loads
 * three status bitmaps and applies branding. SetServerStatus reuses that culture to fetch the text
 * for the status name and picks one of the bitmaps. Init has to run before SetServerStatus so the
 * culture and images are set.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace Galvilix.Utility
{
    public class OnlineStatusCtrl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.PictureBox mStatusPic;
		private Label mStatusLabel;

		#region Member variables

		private ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.Utility.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		private ConfigManager.ServerStatus mCurrentStatus = ConfigManager.ServerStatus.Connected;
		private CultureInfo ci;
		Bitmap mServerOKImage;
		Bitmap mServerClickImage;
		Bitmap mServerTimeoutImage;

		private bool mImagesAndBrandingSet = false;
		#endregion

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Init and branding
		public OnlineStatusCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		public void Init()
		{
			// Runs on every call; the culture is kept in ci so SetServerStatus can restore it on
			// whatever thread calls it later.
			Thread.CurrentThread.CurrentUICulture = ci = new CultureInfo( Branding.Instance.Language, false /* not read-only */ );
			// Resource loading and branding happen once per control instance.
			if( !mImagesAndBrandingSet )
			{
				this.mServerOKImage = (Bitmap)resourcesFormStrings.GetObject("ServerOK.Image");
				this.mServerClickImage = (Bitmap)resourcesFormStrings.GetObject("ServerDown.Image");
				this.mServerTimeoutImage = (Bitmap)resourcesFormStrings.GetObject("ServerTimeout.Image");

				DoBranding();

				mImagesAndBrandingSet = true;
			}
		}
		private void DoBranding()
		{
			Branding b = Branding.Instance;
			b.SetFont( this );
			b.SetRegularTextColor( mStatusLabel );
		}
		#endregion

		#region Configuration methods
		public void SetAlign(ContentAlignment align)
		{
			mStatusLabel.TextAlign = align;
			// Only right alignments dock the picture on the right; left and centered ones dock it
			// left.
			switch( align )
			{
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					this.mStatusPic.Dock = DockStyle.Right;
					break;
				default:
					this.mStatusPic.Dock = DockStyle.Left;
					break;
			}			
		}
		#endregion

		#region Online status handling

		public void SetServerStatus( ConfigManager.ServerStatus status )
		{
			Thread.CurrentThread.CurrentUICulture = ci;

			mCurrentStatus = status;
			// For example, Connecting looks up "Connecting.Text" in the culture set just above.
			string resName = status.ToString() + ".Text";
			mStatusLabel.Text = resourcesFormStrings.GetString( resName );

			// A status not listed here keeps the previous image.
			switch( status )
			{
				case ConfigManager.ServerStatus.Connected:
					mStatusPic.Image = this.mServerOKImage;
					break;
				case ConfigManager.ServerStatus.Disconnected:
				case ConfigManager.ServerStatus.Maintenance:
					// Disconnected and Maintenance share the server-down image.
					mStatusPic.Image = this.mServerClickImage;
					break;
				case ConfigManager.ServerStatus.Delaying:
				case ConfigManager.ServerStatus.Connecting:
				case ConfigManager.ServerStatus.Resuming:
					mStatusPic.Image = this.mServerTimeoutImage;
					break;
			}
			// Pumps pending messages so the new text and image paint before control returns to the
			// caller.
			Application.DoEvents();
		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose, not during
			// finalization.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnlineStatusCtrl));
			this.mStatusPic = new System.Windows.Forms.PictureBox();
			this.mStatusLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.mStatusPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mStatusPic
			// 
			resources.ApplyResources(this.mStatusPic, "mStatusPic");
			this.mStatusPic.Image = global::Galvilix.Utility.FormStrings.ServerOK_Image;
			this.mStatusPic.Name = "mStatusPic";
			this.mStatusPic.TabStop = false;
			// 
			// mStatusLabel
			// 
			this.mStatusLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mStatusLabel, "mStatusLabel");
			this.mStatusLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.mStatusLabel.Name = "mStatusLabel";
			// 
			// OnlineStatusCtrl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.mStatusLabel);
			this.Controls.Add(this.mStatusPic);
			this.Name = "OnlineStatusCtrl";
			((System.ComponentModel.ISupportInitialize)(this.mStatusPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
