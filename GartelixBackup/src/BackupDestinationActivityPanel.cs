/*
 * A Windows Forms control that shows the live state of one backup plan: source and destination
 * pictures, a status line, pending and stored item counts, free space, and a row of option
 * buttons. Construct it with the main form and the controller, then call Initialize. Initialize
 * loads localized text and images, subscribes to the controller's processing, status and
 * destination events, and starts a half-second timer. Each tick calls UpdateView, which polls the
 * controller and rewrites the labels and icons. The event handlers mostly record state (current
 * file, progress, flags) for the next UpdateView to read. Clicks on the buttons, pictures and the
 * 24-hour context menu are passed to the main form's shell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Configuration;
using System.Threading;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// Under code access security, any caller that links to this control, and any class that
	/// derives from it, must hold full trust.
	/// </summary>
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class BackupDestinationActivityPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Holds the localized texts and images looked up at run time. Lookups follow the thread's
		/// current UI culture, which the constructors and Initialize set to ci.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		
		/// <summary>
		/// Uses the branding language with user overrides turned off. It serves as the UI culture
		/// and as the format for every date shown in the status line.
		/// </summary>
		private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		/// <summary>
		/// When false, mMSC_OnStatusChanged returns at once, so the finish timer never starts and
		/// Notify is never raised.
		/// </summary>
		private bool mNotifyOnBackupFinished = true;
		public bool NotifyOnBackupFinished
		{
			get 
			{ 
				if (this.IsDisposed)
				{
					throw new ObjectDisposedException("Object Disposed");
				}
				return mNotifyOnBackupFinished;
			}
			set 
			{ 
				if (this.IsDisposed)
				{
					throw new ObjectDisposedException("Object Disposed");
				}
				mNotifyOnBackupFinished = value;
			}
		}
		/// <summary>
		/// These text templates stay empty until Initialize fills them from FormStrings. Several
		/// are format strings whose placeholders UpdateView fills, such as a file name and percent,
		/// or a count, an item word and a size.
		/// </summary>
		private string mIdleText = string.Empty;
		private string mPendingText = string.Empty;
		private string mVerifyingText = string.Empty;
		private string mBackingUpText = string.Empty;
		private string mUserInterventionText = string.Empty;
		private string mRemainingText = string.Empty;
		private string mItemText = string.Empty;
		private string mItemsText = string.Empty;
		private string mStoredText = string.Empty;
		private string mFreeText = string.Empty;
		private string mLastUpdateTimeText = string.Empty;
		private string mBackupCompleteText = string.Empty;
		private string mScanningText = string.Empty;
		private string mBackupToText = string.Empty;
		private string mShowSourceText = string.Empty;
		private string mShowDestText = string.Empty;
		private string mPauseText = string.Empty;
		private string mVerifyBackupText = string.Empty;
		private string mStopBackupText = string.Empty;
		private string mChangeFilesText = string.Empty;
		private string mChangeSettingsText = string.Empty;
		private string mRemoveBackupText = string.Empty;
		private string mShowLogText = string.Empty;
		private string mChangePasswordText = string.Empty;
		private string mBackupName = string.Empty;
		/// <summary>
		/// Initialize copies this from the main form and compares it with a fixed identifier. Only
		/// a match offers the verify and pause/schedule buttons and fills the hour menu.
		/// </summary>
		private string mProductLevel = "0";
		/// <summary>
		/// Comes from the plan's ProviderSettings "dest" value. While it is empty, clicking or
		/// hovering over the destination picture does nothing.
		/// </summary>
		private string mBackupDestinationFolder = string.Empty;
		/// <summary>
		/// The last destination availability reported by the controller. It starts true, so the
		/// first Unavail swaps the picture and a repeated report of the same state is ignored.
		/// </summary>
		private bool bDestWasAvail = true;
		/// <summary>
		/// Set by ForceUpdateStatusLabel and by status events. The next UpdateView then rewrites
		/// texts it would otherwise keep, and clears the flag at the end.
		/// </summary>
		private bool bForceUpdateStatusLabel = false;
		/// <summary>
		/// Cycles through 1 to 10, one step per update tick. On every tenth tick, about every five
		/// seconds at 500 ms, the completed text is rebuilt even when it is latched.
		/// </summary>
		private int mForceUpdateCount = 0;

		/// <summary>
		/// The default applies until a controller reports its type, so a panel built with the
		/// parameterless constructor gets the normal colors.
		/// </summary>
		private string mProviderType = "Galvilix.HardDisk";
		/// <summary>
		/// Created in Initialize. It is posted with BeginInvoke so the finish timer is started on
		/// the UI thread even when the status event arrives on another thread.
		/// </summary>
		private MethodInvoker mFinishTimerInvoker;

		/// <summary>
		/// Used only to open the destination folder in Explorer with the "explore" verb.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "ShellExecute")]
		public static extern int ShellExecuteA(int hwnd, string lpOperation, string lpFile,  string lpParameters, string lpDirectory, int nShowCmd);

		/// <summary>
		/// Shows the pause/schedule context menu at a screen point without going through
		/// ContextMenu.Show.
		/// </summary>
		[DllImport("User32.Dll", EntryPoint = "TrackPopupMenuEx")]
		private static extern int TrackPopupMenuEx(IntPtr hMenu, uint uFlags, int x, int y, IntPtr hWnd, IntPtr ignore);
		
		private const int SW_SHOWNORMAL = 1;

		// event handler stuff
		public event ActivityEventHandler Notify;

		private GartelixMain mGartelixMain;
		private IMessageSinkController mMSC;

		/// <summary>
		/// Set by the processing events and read by the BUSY branch of UpdateView. Null means no
		/// file has been reported yet, and the status then falls back to the progress text.
		/// </summary>
		private string mCurrentFile = null;
		/// <summary>
		/// Percent of the current file, taken from progress events. UpdateView shows it only when
		/// it is from 1 to 100, and resets it to 0 after showing 100.
		/// </summary>
		private int mCurrentFileProgress = 0;

		/// <summary>
		/// The backed-up count seen on the previous tick. If it is unchanged while a file is busy
		/// with no progress, the status shows the verifying text.
		/// </summary>
		private int mPreviousFileCount = 0;
		/// <summary>
		/// Set when a status without the COMPLETED bits arrives. It lets the next completed status
		/// start the finish timer, and the timer clears it after raising Notify.
		/// </summary>
		private bool bWasWaiting = false;
		/// <summary>
		/// These latches stop UpdateView from rebuilding the completion or paused-until text on
		/// every tick. They are cleared when the status category changes or progress text appears.
		/// </summary>
		private bool bAlreadyBackupComplete = false;
		private bool bAlreadyPausedUntilTime = false;
		/// <summary>
		/// Read from the plan's "BackupFromNAS" setting. It selects network images and changes how
		/// the context menu behaves.
		/// </summary>
		private bool bBackupFromNAS = false;
		private bool bBackupImage = false;

		/// <summary>
		/// Initialize chooses these by source kind. UpdateView compares them by reference with
		/// mSourcePic.Image, so it only assigns a picture when it changes.
		/// </summary>
		private System.Drawing.Image mUIRImage;
		private System.Drawing.Image mJobHasWarningsImage;
		private System.Drawing.Image mJobHasErrorsImage;
		private System.Drawing.Image mSourceImage;
		/// <summary>
		/// Decoded from the provider's image streams. If the provider gives none, they stay null
		/// and availability changes leave the destination picture as it is.
		/// </summary>
		private System.Drawing.Image mAvailImage = null;
		private System.Drawing.Image mUnavailImage = null;
		/// <summary>
		/// Normal images come from branding, or else the designer image. mPauseScheduleImage is
		/// switched between the pause and reschedule images by SetPauseOptions and
		/// SetScheduleOptions.
		/// </summary>
		private System.Drawing.Image mVerifyImage;
		private System.Drawing.Image mPauseScheduleImage;
		private System.Drawing.Image mPauseImage;
		private System.Drawing.Image mRescheduleImage;
		private System.Drawing.Image mChangeFilesImage;
		private System.Drawing.Image mChangeSettingsImage;
		private System.Drawing.Image mRemoveBackupImage;
		private System.Drawing.Image mShowLogImage;
		private System.Drawing.Image mEncryptedImage;
		/// <summary>
		/// Hover images from branding. Any of them may be null, in which case DoHover tints the
		/// button with mHoverColor instead.
		/// </summary>
		private System.Drawing.Image mVerifyHoverImage;
		private System.Drawing.Image mPauseScheduleHoverImage;
		private System.Drawing.Image mPauseHoverImage;
		private System.Drawing.Image mRescheduleHoverImage;
		private System.Drawing.Image mChangeFilesHoverImage;
		private System.Drawing.Image mChangeSettingsHoverImage;
		private System.Drawing.Image mRemoveBackupHoverImage;
		private System.Drawing.Image mShowLogHoverImage;
		private System.Drawing.Image mEncryptedHoverImage;
		private Color mHoverColor = Color.Empty;
		/// <summary>
		/// The first color is used when under 10 percent of the space is free, the second
		/// otherwise. Branding may replace either one.
		/// </summary>
		private Color mFreeSpaceLabelColor1 = Color.Red;
		private Color mFreeSpaceLabelColor2 = Color.Green;

		/// <summary>
		/// The animated transfer GIF from branding, its frame count and the frame to paint. The
		/// frame is -1 after the animation has been hidden.
		/// </summary>
		private Image mAnimationProgress;
		private int mCurrentFrame = 0;
		private int mTotalFrameCount;
		private bool mDisplayAnimationProgress = false;
		
		/// <summary>
		/// These delegate instances are kept so Dispose can remove exactly the handlers Initialize
		/// added to the controller.
		/// </summary>
		private ProcessingEventHandler mOnProcessingBeginDelegate;
		private ProcessingProgressEventHandler mOnProcessingProgressDelegate;
		private EngineControllerStatusChangedHandler mOnStatusChangedDelegate;
		private MessageSinkControllerNotifyDestinationStatusHandler mOnNotifyDestinationStatusDelegate;
		private Panel mTransferAnimationPanel;
        private PictureBox mSchedulePic;
		private PictureBox mChangeFilesOption;
		private PictureBox mChangeSettingsOption;
		private PictureBox mRemoveBackupOption;
		private PictureBox mShowLogOption;
		private ToolTip mToolTip;
		private PictureBox mVerifyOption;
		private ContextMenu mMenu;
		private MenuItem mCancelPause;
		private MenuItem menuItem1;
		private MenuItem m1AM;
		private MenuItem m2AM;
		private MenuItem m4AM;
		private MenuItem m6AM;
		private MenuItem m7AM;
		private MenuItem m8AM;
		private MenuItem m10AM;
		private MenuItem m12PM;
		private MenuItem m2PM;
		private MenuItem m4PM;
		private MenuItem m7PM;
		private MenuItem m8PM;
		private MenuItem m9PM;
		private MenuItem m10PM;
		private MenuItem m11PM;
		private MenuItem m12AM;
		private MenuItem m3PM;
		private MenuItem m6PM;
		private MenuItem m5AM;
		private MenuItem m3AM;
		private MenuItem m9AM;
		private MenuItem m11AM;
		private MenuItem m5PM;
		private MenuItem m1PM;
		private PictureBox mPauseScheduleOption;
		private PictureBox mEncryptedOption;
        private PictureBox mScanningPic;
		private Label mFreeSpaceLabel;
		private Label mFilesPendingLabel;
		private Galvilix.EvriMex.UI.GradientPanel gradientPanel1;
        private Label mDestinationNameLabel;
        private Label mStatusLabel;
        private PictureBox mSourcePic;
        private Label mFilesBackedUpLabel;
        private PictureBox mDestinationPic;
        private System.Windows.Forms.Timer mFinishedTimer;
		private System.Windows.Forms.Timer mUpdateTimer;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Returns the label text, which Initialize sets to the controller's name.
		/// </summary>
		public string DestinationName
		{
			get { 
				if (this.IsDisposed)
				{
					throw new ObjectDisposedException("Object Disposed");
				}
				return mDestinationNameLabel.Text; 
			}
		}
        public IMessageSinkController MessageSinkController
        {
            get
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }
                return mMSC;
            }
        }

		/// <summary>
		/// Shows or hides the schedule marker. SetPauseOptions hides it and SetScheduleOptions
		/// shows it.
		/// </summary>
		public void ShowScheduleImage(bool bVisible)
		{
			mSchedulePic.Visible = bVisible;
		}
		/// <summary>
		/// The parameterless form used by the designer. It leaves mGartelixMain and mMSC null, so
		/// Initialize and the click handlers need the two-argument constructor.
		/// </summary>
		public BackupDestinationActivityPanel()
		{
			// The UI culture is set before InitializeComponent so that ApplyResources reads
			// localized layout and text. The setting stays on the whole calling thread.
			Thread.CurrentThread.CurrentUICulture = ci;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			DoBranding();
		}
		
		/// <summary>
		/// Stores the main form and controller and reads the provider type before DoBranding,
		/// because DoBranding picks the disk-image color set from that type.
		/// </summary>
		public BackupDestinationActivityPanel(GartelixMain mainForm, IMessageSinkController controller)
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			// sets up desktop designer
			InitializeComponent();
			mGartelixMain = mainForm;
			mMSC = controller;
			mProviderType = mMSC.GetProviderType();
			if(mProviderType == "Galvilix.DiskImageCmd")
			{
				bBackupImage = true;
				// Disk-image plans have no file or settings choices, so those buttons are hidden
				// and verify and pause move into their places.
				mChangeFilesOption.Visible = mChangeSettingsOption.Visible = false;
				mVerifyOption.Location = mChangeFilesOption.Location;
				mPauseScheduleOption.Location = mChangeSettingsOption.Location;
			}
			DoBranding();
		}

		/// <summary>
		/// Must run after the two-argument constructor and after DoBranding, which loads the images
		/// used by SetPauseOptions and SetScheduleOptions. Any exception is logged rather than
		/// thrown, and the steps after the failing one are skipped, including the event
		/// subscriptions and the timer start.
		/// </summary>
		public void Initialize(IMessageSinkController controller)
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException("Object Disposed");
			}
			try 
			{
				Thread.CurrentThread.CurrentUICulture = ci;
				mChangeFilesText = resourcesFormStrings.GetString("ChangeSelectedFiles.Text");
				mChangeSettingsText = resourcesFormStrings.GetString("ChangeSelectedSettings.Text");
				mRemoveBackupText = resourcesFormStrings.GetString("RemoveBackupPlan.Text");
				mShowLogText = resourcesFormStrings.GetString("ShowBackupLog.Text");
				mChangePasswordText = resourcesFormStrings.GetString("ChangePassword.Text");
				mStopBackupText = resourcesFormStrings.GetString("StopBackup.Text");
				mIdleText = resourcesFormStrings.GetString("Idle.Text");
				mPendingText = resourcesFormStrings.GetString("Pending.Text");
				mVerifyingText = resourcesFormStrings.GetString("Verifying.Text");
				mBackingUpText = resourcesFormStrings.GetString("BackingUp.Text");
				mUserInterventionText = resourcesFormStrings.GetString("UserIntervention.Text");
				mRemainingText = resourcesFormStrings.GetString("Remaining.Text");
				mItemText = resourcesFormStrings.GetString("Item.Text");
				mItemsText = resourcesFormStrings.GetString("Items.Text");
				mStoredText = resourcesFormStrings.GetString("Stored.Text");
				mFreeText = resourcesFormStrings.GetString("Free.Text");
				mLastUpdateTimeText = resourcesFormStrings.GetString("LastUpdateTime.Text");
				mBackupCompleteText = resourcesFormStrings.GetString("BackupComplete.Text");
				mScanningText = resourcesFormStrings.GetString("Scanning.Text");
				mBackupToText = resourcesFormStrings.GetString("BackupTo.Text");
				mShowSourceText = resourcesFormStrings.GetString("ShowSource.Text");
				mShowDestText = resourcesFormStrings.GetString("ShowDestination.Text");
				mChangeFilesText = resourcesFormStrings.GetString("ChangeSelectedFiles.Text");
				mChangeSettingsText = resourcesFormStrings.GetString("ChangeSelectedSettings.Text");
				mRemoveBackupText = resourcesFormStrings.GetString("RemoveBackupPlan.Text");
				mShowLogText = resourcesFormStrings.GetString("ShowBackupLog.Text");
				mChangePasswordText = resourcesFormStrings.GetString("ChangePassword.Text");

				mMSC = controller;
				// The controller's name goes both to the header label and to mBackupName, which
				// appears in log lines.
				mDestinationNameLabel.Text = mBackupName = mMSC.GetName();
				mBackupDestinationFolder = InstanceManager.Instance.GetSettingStr(mMSC.GetMessageSinkId().ToString(), "ProviderSettings", "dest", string.Empty);
				mProviderType = mMSC.GetProviderType();
				if(mProviderType == "Galvilix.DiskImageCmd")
				{
					bBackupImage = true;
					mChangeFilesOption.Visible = mChangeSettingsOption.Visible = false;
				}

				string sinkID = mMSC.GetMessageSinkId().ToString();
				// Convert.ToBoolean accepts "True" or "False" in any case. A missing setting gives
				// bool.FalseString, so local-computer images are used.
				bBackupFromNAS = Convert.ToBoolean(InstanceManager.Instance.GetSettingStr(sinkID, "Instance", "BackupFromNAS", bool.FalseString));
				if(bBackupFromNAS)
				{
					// A NAS source uses network images. The scanning picture is replaced only
					// here, so local sources keep their designer image.
					mSourcePic.Image = mSourceImage = (Image)resourcesFormStrings.GetObject("Network.Image");					//NAS Image
					mUIRImage = (Image)resourcesFormStrings.GetObject("NetworkAlert.Image");									//NAS Needs Help Image
					mJobHasErrorsImage = (Image)resourcesFormStrings.GetObject("NetworkInfo.Image");							//NAS Info Image
					mJobHasWarningsImage = (Image)resourcesFormStrings.GetObject("NetworkInfo.Image");							//NAS Info Image
					mScanningPic.Image = (Image)resourcesFormStrings.GetObject("NetworkScanning.Image");						//NAS Scanning Image
				}
				else
				{
					// Source image order: the disk-image provider shows the system picture, then a
					// plan whose rules match the "[iTunesPurchased]" attribute shows the iTunes
					// picture, and any other plan shows the plain computer picture.
					if(mProviderType == "Galvilix.DiskImageCmd")
					{
						mSourceImage = (Image)resourcesFormStrings.GetObject("ComputerSystem.Image");							//System Image
					}
					else if(ProcessingRulesHelper.ProviderRuleMatchesAttribute(Galvilix.EvriMex.ProcessingRulesManager.Instance.Rules, mMSC.GetMessageSinkId().ToString(), "[iTunesPurchased]"))
					{
						mSourceImage = (Image)resourcesFormStrings.GetObject("iTunesSource.Image");							//iTunes Image
					}
					else
					{
						mSourceImage = (Image)resourcesFormStrings.GetObject("Computer.Image");									//Computer Image
					}
					// Errors and warnings share one info image, so the icon alone does not tell
					// them apart.
					mUIRImage = (Image)resourcesFormStrings.GetObject("ComputerAlert.Image");									//Computer Needs Help Image
					mJobHasErrorsImage = (Image)resourcesFormStrings.GetObject("ComputerInfo.Image");							//Computer Info Image
					mJobHasWarningsImage = (Image)resourcesFormStrings.GetObject("ComputerInfo.Image");							//Computer Info Image
				}

				mProductLevel = mGartelixMain.ProductLevel;
				// Unless the product level matches, the verify and pause buttons are hidden and
				// the hour menu keeps its designer texts and no Tag values.
				if(mProductLevel != "33E4843A-9FFD-4696-B776-17479D844DC4")
				{
					mVerifyOption.Visible = mPauseScheduleOption.Visible = false;
				}
				else
				{
					// set times for pause/reschedule menu
					SetHourMenu();
				}
				
				string scheduleBackup = InstanceManager.Instance.GetSettingStr(mMSC.GetMessageSinkId().ToString(), "Instance", "ScheduledBackup", bool.FalseString);
				// Schedule mode needs both the matching product level and a "ScheduledBackup"
				// setting equal to "True". Otherwise the button works as a pause.
				if(mProductLevel == "33E4843A-9FFD-4696-B776-17479D844DC4" && scheduleBackup == bool.TrueString)
				{
					SetScheduleOptions();
				}
				else
				{ 
					SetPauseOptions();
				}
				IProvider p = mMSC.GetProvider();
				if (p == null)
				{
					DBG.ERROR("### BackupDestinationActivityPanel::Initialize() - Failed to load provider from controller");
				}
				else
				{
					// Each provider stream is first copied into local memory by LocalCopy. A null
					// stream leaves the matching image unset.
					Stream strm = LocalCopy(p.GetImageStream());
					if (strm != null)
                    {
                    	mDestinationPic.Image = mAvailImage = Image.FromStream(strm);
                    }
					strm = LocalCopy(p.GetGrayImageStream());
					if (strm != null)
					{
						mUnavailImage = Image.FromStream(strm);
					}
				}
				// The encrypted marker is handled only when the provider config has a "secure"
				// key. A null value converts to false, and text that is not a boolean throws into
				// the catch below.
				if(p != null && p.GetConfig().ContainsKey("secure"))
				{
					string secureCloud = p.GetConfig()["secure"] as string;
					bool bSecureCloud = Convert.ToBoolean(secureCloud);
					if (bSecureCloud)
					{
						// The name label moves right to x = 32 to leave room for the padlock
						// picture, or back to x = 8 when the plan is not encrypted.
						mDestinationNameLabel.Location = new Point(32, mDestinationNameLabel.Location.Y);
						Bitmap b = Branding.Instance.GetImage(Branding.ImageType.EncryptedSmallNormal);
						if (b != null)
						{
							mEncryptedOption.Image = b;
						}
						mEncryptedOption.Visible = true;
					}
					else
					{
						mDestinationNameLabel.Location = new Point(8, mDestinationNameLabel.Location.Y);
						mEncryptedOption.Visible = false;
					}
				}

				// All four subscriptions hand their delegates to fields so that Dispose can remove
				// them later.
				mOnProcessingBeginDelegate = new ProcessingEventHandler(mMSC_OnProcessingBegin);
				mMSC.OnProcessingBegin += mOnProcessingBeginDelegate;
				mOnProcessingProgressDelegate = new ProcessingProgressEventHandler(mMSC_OnProcessingProgress);
				mMSC.OnProcessingProgress += mOnProcessingProgressDelegate;
				mOnStatusChangedDelegate = new EngineControllerStatusChangedHandler(mMSC_OnStatusChanged);
				mMSC.OnStatusChanged += mOnStatusChangedDelegate;

				mOnNotifyDestinationStatusDelegate = new MessageSinkControllerNotifyDestinationStatusHandler(mMSC_OnNotifyDestinationStatus);
				mMSC.OnNotifyDestinationStatus += mOnNotifyDestinationStatusDelegate;

				mFinishTimerInvoker = new MethodInvoker(this.StartTimer);
				// The update timer starts last, so the first tick sees the controller, texts and
				// images already in place.
				mUpdateTimer.Start();
			}
			catch (Exception e)
			{
				DBG.ERROR("### BackupDestinationActivityPanel::Initialize() - " + e.ToString());
			}
		}
		
		/// <summary>
		/// The provider's picture, which lives in the service, read byte by byte: Mono's remoting
		/// hands back no bytes that a Read call fills in.
		/// </summary>
		private static Stream LocalCopy(Stream remote)
		{
			// A missing stream gives null, and the caller then leaves its image unset.
			if (remote == null)
				return null;
			MemoryStream copy = new MemoryStream();
			for (int b = remote.ReadByte(); b >= 0; b = remote.ReadByte())
				copy.WriteByte((byte)b);
			// The stream is rewound so that Image.FromStream reads from the first byte.
			copy.Position = 0;
			return copy;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed check makes a second Dispose call do nothing.
			if (!this.IsDisposed)
			{
				try
				{
					if(disposing)
					{
						// The timers stop first, so no tick runs UpdateView against a panel that
						// is being taken apart.
						if (mUpdateTimer != null)
						{
							mUpdateTimer.Enabled = false;
							mUpdateTimer.Stop();
						}
						if (mFinishedTimer != null)
						{
							mFinishedTimer.Enabled = false;
							mFinishedTimer.Stop();
						}
						if(components != null)
						{
							components.Dispose();
						}

						// The controller outlives this panel, so the handlers are removed to keep
						// it from calling into a disposed control. Failures here are only logged
						// as warnings.
						if(mMSC != null)
						{
							try 
							{
								if (mOnProcessingBeginDelegate != null)
								{
									mMSC.OnProcessingBegin -= mOnProcessingBeginDelegate;
								}
								if (mOnProcessingProgressDelegate != null)
								{
									mMSC.OnProcessingProgress -= mOnProcessingProgressDelegate;
								}
								if (mOnStatusChangedDelegate != null)
								{
									mMSC.OnStatusChanged -= mOnStatusChangedDelegate;
								}
								if (mOnNotifyDestinationStatusDelegate != null)
								{
									mMSC.OnNotifyDestinationStatus -= mOnNotifyDestinationStatusDelegate;
								}
							}
							catch (Exception e)
							{
								DBG.WARNING("*** BackupDestinationActivityPanel::Dispose() - Benign error disposing delegates: " + e.ToString());
							}
						}
					}
				}
				finally 
				{
					try 
					{
						// base.Dispose sits in finally, so it runs even when the cleanup above
						// throws outside its inner try.
						base.Dispose( disposing );
					}
					catch (Exception ee) 
					{
						DBG.ERROR("### BackupDestinationActivityPanel::Dispose() - " + ee.ToString());
					}
				}
			}
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupDestinationActivityPanel));
            this.mScanningPic = new System.Windows.Forms.PictureBox();
            this.mFreeSpaceLabel = new System.Windows.Forms.Label();
            this.mFilesPendingLabel = new System.Windows.Forms.Label();
            this.mStatusLabel = new System.Windows.Forms.Label();
            this.mSourcePic = new System.Windows.Forms.PictureBox();
            this.mFilesBackedUpLabel = new System.Windows.Forms.Label();
            this.mDestinationPic = new System.Windows.Forms.PictureBox();
            this.mFinishedTimer = new System.Windows.Forms.Timer(this.components);
            this.mUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.mSchedulePic = new System.Windows.Forms.PictureBox();
			this.mToolTip = new ToolTip(this.components);
            this.mMenu = new System.Windows.Forms.ContextMenu();
			this.mCancelPause = new MenuItem();
			this.menuItem1 = new MenuItem();
			this.m12AM = new MenuItem();
			this.m1AM = new MenuItem();
			this.m2AM = new MenuItem();
			this.m3AM = new MenuItem();
			this.m4AM = new MenuItem();
			this.m5AM = new MenuItem();
			this.m6AM = new MenuItem();
			this.m7AM = new MenuItem();
			this.m8AM = new MenuItem();
			this.m9AM = new MenuItem();
			this.m10AM = new MenuItem();
			this.m11AM = new MenuItem();
			this.m12PM = new MenuItem();
			this.m1PM = new MenuItem();
			this.m2PM = new MenuItem();
			this.m3PM = new MenuItem();
			this.m4PM = new MenuItem();
			this.m5PM = new MenuItem();
			this.m6PM = new MenuItem();
			this.m7PM = new MenuItem();
			this.m8PM = new MenuItem();
			this.m9PM = new MenuItem();
			this.m10PM = new MenuItem();
			this.m11PM = new MenuItem();
			this.mTransferAnimationPanel = new Panel();
            this.gradientPanel1 = new Galvilix.EvriMex.UI.GradientPanel();
			this.mEncryptedOption = new System.Windows.Forms.PictureBox();
            this.mPauseScheduleOption = new System.Windows.Forms.PictureBox();
			this.mVerifyOption = new System.Windows.Forms.PictureBox();
			this.mChangeFilesOption = new System.Windows.Forms.PictureBox();
			this.mChangeSettingsOption = new System.Windows.Forms.PictureBox();
            this.mRemoveBackupOption = new System.Windows.Forms.PictureBox();
			this.mShowLogOption = new System.Windows.Forms.PictureBox();
            this.mDestinationNameLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.mScanningPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSourcePic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mDestinationPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSchedulePic)).BeginInit();
            this.gradientPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mEncryptedOption)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mPauseScheduleOption)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mVerifyOption)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mChangeFilesOption)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mChangeSettingsOption)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRemoveBackupOption)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mShowLogOption)).BeginInit();
            this.SuspendLayout();
            // 
            // mScanningPic
            // 
            resources.ApplyResources(this.mScanningPic, "mScanningPic");
            this.mScanningPic.BackColor = System.Drawing.Color.Transparent;
            this.mScanningPic.ErrorImage = null;
            this.mScanningPic.InitialImage = null;
            this.mScanningPic.Name = "mScanningPic";
            this.mScanningPic.TabStop = false;
            // 
            // mFreeSpaceLabel
            // 
            resources.ApplyResources(this.mFreeSpaceLabel, "mFreeSpaceLabel");
            this.mFreeSpaceLabel.ForeColor = System.Drawing.Color.Red;
            this.mFreeSpaceLabel.Name = "mFreeSpaceLabel";
            // 
            // mFilesPendingLabel
            // 
            resources.ApplyResources(this.mFilesPendingLabel, "mFilesPendingLabel");
            this.mFilesPendingLabel.Name = "mFilesPendingLabel";
            // 
            // mStatusLabel
            // 
            resources.ApplyResources(this.mStatusLabel, "mStatusLabel");
            this.mStatusLabel.Name = "mStatusLabel";
            this.mStatusLabel.Click += new System.EventHandler(this.mStatusLabel_Click);
            // 
            // mSourcePic
            // 
            resources.ApplyResources(this.mSourcePic, "mSourcePic");
            this.mSourcePic.BackColor = System.Drawing.Color.Transparent;
            this.mSourcePic.ErrorImage = null;
            this.mSourcePic.InitialImage = null;
            this.mSourcePic.Name = "mSourcePic";
            this.mSourcePic.TabStop = false;
            this.mSourcePic.MouseHover += new System.EventHandler(this.mSourcePic_MouseHover);
            this.mSourcePic.Click += new System.EventHandler(this.mSourcePictureBox_Click);
            // 
            // mFilesBackedUpLabel
            // 
            resources.ApplyResources(this.mFilesBackedUpLabel, "mFilesBackedUpLabel");
            this.mFilesBackedUpLabel.Name = "mFilesBackedUpLabel";
            // 
            // mDestinationPic
            // 
            resources.ApplyResources(this.mDestinationPic, "mDestinationPic");
            this.mDestinationPic.BackColor = System.Drawing.Color.Transparent;
            this.mDestinationPic.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mDestinationPic.ErrorImage = null;
            this.mDestinationPic.InitialImage = null;
            this.mDestinationPic.Name = "mDestinationPic";
            this.mDestinationPic.TabStop = false;
            this.mDestinationPic.MouseHover += new System.EventHandler(this.mDestinationPic_MouseHover);
            this.mDestinationPic.Click += new System.EventHandler(this.mDestinationPic_Click);
            // 
            // mFinishedTimer
            // 
            this.mFinishedTimer.Interval = 5000;
            this.mFinishedTimer.Tick += new System.EventHandler(this.mFinishedTimer_Tick);
            // 
            // mUpdateTimer
            // 
            this.mUpdateTimer.Interval = 500;
            this.mUpdateTimer.Tick += new System.EventHandler(this.mUpdateTimer_Tick);
            // 
            // mSchedulePic
            // 
            resources.ApplyResources(this.mSchedulePic, "mSchedulePic");
            this.mSchedulePic.BackColor = System.Drawing.Color.Transparent;
            this.mSchedulePic.ErrorImage = null;
            this.mSchedulePic.InitialImage = null;
            this.mSchedulePic.Name = "mSchedulePic";
            this.mSchedulePic.TabStop = false;
            // 
            // mToolTip
            // 
            this.mToolTip.AutomaticDelay = 0;
            this.mToolTip.AutoPopDelay = 3000;
			this.mToolTip.InitialDelay = 0;
			this.mToolTip.ReshowDelay = 0;
			// 
			// mMenu
			//
			this.mMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				  this.mCancelPause,
																				  this.menuItem1,
																				  this.m12AM,
																				  this.m1AM,
																				  this.m2AM,
																				  this.m3AM,
																				  this.m4AM,
																				  this.m5AM,
																				  this.m6AM,
																				  this.m7AM,
																				  this.m8AM,
																				  this.m9AM,
																				  this.m10AM,
																				  this.m11AM,
																				  this.m12PM,
																				  this.m1PM,
																				  this.m2PM,
																				  this.m3PM,
																				  this.m4PM,
																				  this.m5PM,
																				  this.m6PM,
																				  this.m7PM,
																				  this.m8PM,
																				  this.m9PM,
																				  this.m10PM,
																				  this.m11PM});
			this.mMenu.Popup += new System.EventHandler(this.mMenu_Popup);
			//
			// mCancelPause
			//
			this.mCancelPause.Index = 0;
			resources.ApplyResources(this.mCancelPause, "mCancelPause");
			this.mCancelPause.Click += new System.EventHandler(this.mCancelPause_Click);
			//
			// menuItem1
			//
			this.menuItem1.Index = 1;
			resources.ApplyResources(this.menuItem1, "menuItem1");
			//
			// m12AM
			//
			this.m12AM.Index = 2;
			resources.ApplyResources(this.m12AM, "m12AM");
			this.m12AM.Click += new System.EventHandler(this.m12AM_Click);
			//
			// m1AM
			//
			this.m1AM.Index = 3;
			resources.ApplyResources(this.m1AM, "m1AM");
			this.m1AM.Click += new System.EventHandler(this.m1AM_Click);
			//
			// m2AM
			//
			this.m2AM.Index = 4;
			resources.ApplyResources(this.m2AM, "m2AM");
			this.m2AM.Click += new System.EventHandler(this.m2AM_Click);
			//
			// m3AM
			//
			this.m3AM.Index = 5;
			resources.ApplyResources(this.m3AM, "m3AM");
			this.m3AM.Click += new System.EventHandler(this.m3AM_Click);
			//
			// m4AM
			//
			this.m4AM.Index = 6;
			resources.ApplyResources(this.m4AM, "m4AM");
			this.m4AM.Click += new System.EventHandler(this.m4AM_Click);
			//
			// m5AM
			//
			this.m5AM.Index = 7;
			resources.ApplyResources(this.m5AM, "m5AM");
			this.m5AM.Click += new System.EventHandler(this.m5AM_Click);
			//
			// m6AM
			//
			this.m6AM.Index = 8;
			resources.ApplyResources(this.m6AM, "m6AM");
			this.m6AM.Click += new System.EventHandler(this.m6AM_Click);
			//
			// m7AM
			//
			this.m7AM.Index = 9;
			resources.ApplyResources(this.m7AM, "m7AM");
			this.m7AM.Click += new System.EventHandler(this.m7AM_Click);
			//
			// m8AM
			//
			this.m8AM.Index = 10;
			resources.ApplyResources(this.m8AM, "m8AM");
			this.m8AM.Click += new System.EventHandler(this.m8AM_Click);
			//
			// m9AM
			//
			this.m9AM.Index = 11;
			resources.ApplyResources(this.m9AM, "m9AM");
			this.m9AM.Click += new System.EventHandler(this.m9AM_Click);
			//
			// m10AM
			//
			this.m10AM.Index = 12;
			resources.ApplyResources(this.m10AM, "m10AM");
			this.m10AM.Click += new System.EventHandler(this.m10AM_Click);
			//
			// m11AM
			//
			this.m11AM.Index = 13;
			resources.ApplyResources(this.m11AM, "m11AM");
			this.m11AM.Click += new System.EventHandler(this.m11AM_Click);
			//
			// m12PM
			//
			this.m12PM.Index = 14;
			resources.ApplyResources(this.m12PM, "m12PM");
			this.m12PM.Click += new System.EventHandler(this.m12PM_Click);
			//
			// m1PM
			//
			this.m1PM.Index = 15;
			resources.ApplyResources(this.m1PM, "m1PM");
			this.m1PM.Click += new System.EventHandler(this.m1PM_Click);
			//
			// m2PM
			//
			this.m2PM.Index = 16;
			resources.ApplyResources(this.m2PM, "m2PM");
			this.m2PM.Click += new System.EventHandler(this.m2PM_Click);
			//
			// m3PM
			//
			this.m3PM.Index = 17;
			resources.ApplyResources(this.m3PM, "m3PM");
			this.m3PM.Click += new System.EventHandler(this.m3PM_Click);
			//
			// m4PM
			//
			this.m4PM.Index = 18;
			resources.ApplyResources(this.m4PM, "m4PM");
			this.m4PM.Click += new System.EventHandler(this.m4PM_Click);
			//
			// m5PM
			//
			this.m5PM.Index = 19;
			resources.ApplyResources(this.m5PM, "m5PM");
			this.m5PM.Click += new System.EventHandler(this.m5PM_Click);
			//
			// m6PM
			//
			this.m6PM.Index = 20;
			resources.ApplyResources(this.m6PM, "m6PM");
			this.m6PM.Click += new System.EventHandler(this.m6PM_Click);
			//
			// m7PM
			//
			this.m7PM.Index = 21;
			resources.ApplyResources(this.m7PM, "m7PM");
			this.m7PM.Click += new System.EventHandler(this.m7PM_Click);
			//
			// m8PM
			//
			this.m8PM.Index = 22;
			resources.ApplyResources(this.m8PM, "m8PM");
			this.m8PM.Click += new System.EventHandler(this.m8PM_Click);
			//
			// m9PM
			//
			this.m9PM.Index = 23;
			resources.ApplyResources(this.m9PM, "m9PM");
			this.m9PM.Click += new System.EventHandler(this.m9PM_Click);
			//
			// m10PM
			//
			this.m10PM.Index = 24;
			resources.ApplyResources(this.m10PM, "m10PM");
			this.m10PM.Click += new System.EventHandler(this.m10PM_Click);
			//
			// m11PM
			//
			this.m11PM.Index = 25;
			resources.ApplyResources(this.m11PM, "m11PM");
			this.m11PM.Click += new System.EventHandler(this.m11PM_Click);

            // 
            // mTransferAnimationPanel
            // 
            resources.ApplyResources(this.mTransferAnimationPanel, "mTransferAnimationPanel");
            this.mTransferAnimationPanel.Name = "mTransferAnimationPanel";
            this.mTransferAnimationPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.mTransferAnimationPanel_Paint);
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Color1 = System.Drawing.Color.DarkGray;
            this.gradientPanel1.Color2 = System.Drawing.Color.White;
			this.gradientPanel1.Controls.Add(this.mEncryptedOption);
            this.gradientPanel1.Controls.Add(this.mPauseScheduleOption);
            this.gradientPanel1.Controls.Add(this.mVerifyOption);
            this.gradientPanel1.Controls.Add(this.mChangeFilesOption);
            this.gradientPanel1.Controls.Add(this.mChangeSettingsOption);
            this.gradientPanel1.Controls.Add(this.mRemoveBackupOption);
            this.gradientPanel1.Controls.Add(this.mShowLogOption);
            this.gradientPanel1.Controls.Add(this.mDestinationNameLabel);
            resources.ApplyResources(this.gradientPanel1, "gradientPanel1");
            this.gradientPanel1.GradientDir = Galvilix.EvriMex.UI.GradientPanel.GRADIENTDIR.VERTICAL;
            this.gradientPanel1.Name = "gradientPanel1";
			// 
			// mEncryptedOption
			// 
			this.mEncryptedOption.BackColor = System.Drawing.Color.Transparent;
			this.mEncryptedOption.ErrorImage = null;
			resources.ApplyResources(this.mEncryptedOption, "mEncryptedOption");
			this.mEncryptedOption.InitialImage = null;
			this.mEncryptedOption.Name = "mEncryptedOption";
			this.mEncryptedOption.TabStop = false;
			this.mEncryptedOption.MouseLeave += new System.EventHandler(this.mEncryptedOption_MouseLeave);
			this.mEncryptedOption.MouseHover += new System.EventHandler(this.mEncryptedOption_MouseHover);
			this.mEncryptedOption.Click += new System.EventHandler(this.mEncryptedOption_Click);
			// 
			// mPauseScheduleOption
			// 
			this.mPauseScheduleOption.BackColor = System.Drawing.Color.Transparent;
			this.mPauseScheduleOption.ErrorImage = null;
			this.mPauseScheduleOption.InitialImage = null;
			resources.ApplyResources(this.mPauseScheduleOption, "mPauseScheduleOption");
			this.mPauseScheduleOption.Name = "mPauseScheduleOption";
			this.mPauseScheduleOption.TabStop = false;
			this.mPauseScheduleOption.MouseLeave += new System.EventHandler(this.mPauseScheduleOption_MouseLeave);
			this.mPauseScheduleOption.MouseHover += new System.EventHandler(this.mPauseScheduleOption_MouseHover);
			this.mPauseScheduleOption.Click += new System.EventHandler(this.mPauseScheduleOption_Click);
			// 
			// mVerifyOption
            // 
            this.mVerifyOption.BackColor = System.Drawing.Color.Transparent;
            this.mVerifyOption.ErrorImage = null;
			this.mVerifyOption.InitialImage = null;
			resources.ApplyResources(this.mVerifyOption, "mVerifyOption");
            this.mVerifyOption.Name = "mVerifyOption";
            this.mVerifyOption.TabStop = false;
			this.mVerifyOption.MouseLeave += new System.EventHandler(this.mVerifyOption_MouseLeave);
			this.mVerifyOption.MouseHover += new System.EventHandler(this.mVerifyOption_MouseHover);
			this.mVerifyOption.Click += new System.EventHandler(this.mVerifyOption_Click);
			// 
			// mChangeFilesOption
            // 
            this.mChangeFilesOption.BackColor = System.Drawing.Color.Transparent;
            this.mChangeFilesOption.ErrorImage = null;
			this.mChangeFilesOption.InitialImage = null;
			resources.ApplyResources(this.mChangeFilesOption, "mChangeFilesOption");
            this.mChangeFilesOption.Name = "mChangeFilesOption";
            this.mChangeFilesOption.TabStop = false;
			this.mChangeFilesOption.MouseLeave += new System.EventHandler(this.mChangeFilesOption_MouseLeave);
			this.mChangeFilesOption.MouseHover += new System.EventHandler(this.mChangeFilesOption_MouseHover);
			this.mChangeFilesOption.Click += new System.EventHandler(this.mChangeFilesOption_Click);
			// 
			// mChangeSettingsOption
            // 
            this.mChangeSettingsOption.BackColor = System.Drawing.Color.Transparent;
            this.mChangeSettingsOption.ErrorImage = null;
			this.mChangeSettingsOption.InitialImage = null;
			resources.ApplyResources(this.mChangeSettingsOption, "mChangeSettingsOption");
            this.mChangeSettingsOption.Name = "mChangeSettingsOption";
            this.mChangeSettingsOption.TabStop = false;
			this.mChangeSettingsOption.MouseLeave += new System.EventHandler(this.mChangeSettingsOption_MouseLeave);
			this.mChangeSettingsOption.MouseHover += new System.EventHandler(this.mChangeSettingsOption_MouseHover);
			this.mChangeSettingsOption.Click += new System.EventHandler(this.mChangeSettingsOption_Click);
			// 
			// mRemoveBackupOption
            // 
            this.mRemoveBackupOption.BackColor = System.Drawing.Color.Transparent;
            this.mRemoveBackupOption.ErrorImage = null;
			this.mRemoveBackupOption.InitialImage = null;
			resources.ApplyResources(this.mRemoveBackupOption, "mRemoveBackupOption");
            this.mRemoveBackupOption.Name = "mRemoveBackupOption";
            this.mRemoveBackupOption.TabStop = false;
			this.mRemoveBackupOption.MouseLeave += new System.EventHandler(this.mRemoveBackupOption_MouseLeave);
			this.mRemoveBackupOption.MouseHover += new System.EventHandler(this.mRemoveBackupOption_MouseHover);
			this.mRemoveBackupOption.Click += new System.EventHandler(this.mRemoveBackupOption_Click);
			// 
			// mShowLogOption
            // 
            this.mShowLogOption.BackColor = System.Drawing.Color.Transparent;
            this.mShowLogOption.ErrorImage = null;
			this.mShowLogOption.InitialImage = null;
			resources.ApplyResources(this.mShowLogOption, "mShowLogOption");
            this.mShowLogOption.Name = "mShowLogOption";
            this.mShowLogOption.TabStop = false;
			this.mShowLogOption.MouseLeave += new System.EventHandler(this.mShowLogOption_MouseLeave);
			this.mShowLogOption.MouseHover += new System.EventHandler(this.mShowLogOption_MouseHover);
			this.mShowLogOption.Click += new System.EventHandler(this.mShowLogOption_Click);
            // 
            // mDestinationNameLabel
            // 
            this.mDestinationNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.mDestinationNameLabel.ForeColor = System.Drawing.Color.White;
            resources.ApplyResources(this.mDestinationNameLabel, "mDestinationNameLabel");
            this.mDestinationNameLabel.Name = "mDestinationNameLabel";
            // 
            // BackupDestinationActivityPanel
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.mSchedulePic);
            this.Controls.Add(this.mFreeSpaceLabel);
            this.Controls.Add(this.mFilesPendingLabel);
            this.Controls.Add(this.gradientPanel1);
            this.Controls.Add(this.mStatusLabel);
            this.Controls.Add(this.mFilesBackedUpLabel);
            this.Controls.Add(this.mDestinationPic);
            this.Controls.Add(this.mSourcePic);
            this.Controls.Add(this.mScanningPic);
            this.Controls.Add(this.mTransferAnimationPanel);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this, "$this");
            this.Name = "BackupDestinationActivityPanel";
            this.Load += new System.EventHandler(this.BackupDestinationActivityPanel_Load);
            this.Click += new System.EventHandler(this.BackupDestinationActivityPanel_Click);
            ((System.ComponentModel.ISupportInitialize)(this.mScanningPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSourcePic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mDestinationPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSchedulePic)).EndInit();
            this.gradientPanel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mEncryptedOption)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mPauseScheduleOption)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mVerifyOption)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mChangeFilesOption)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mChangeSettingsOption)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRemoveBackupOption)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mShowLogOption)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Applies branding colors, the font and images. Where branding returns Color.Empty or a
		/// null image, the designer defaults stay. The constructors call it before Initialize
		/// because the pause and reschedule images it loads are read later.
		/// </summary>
		private void DoBranding()
		{
			Branding b = Branding.Instance;
			b.SetFont(this);

			// A branded border color also recolors the three status labels so they stay readable
			// on it.
			Color c = b.GetColor(Branding.ColorType.BackupPlanBorder);
			if(c != Color.Empty)
			{
				this.BackColor = c;
				b.SetTextColor(mStatusLabel, Branding.ColorType.BackupPlanBorderText);
				b.SetTextColor(mFilesPendingLabel, Branding.ColorType.BackupPlanBorderText);
				b.SetTextColor(mFilesBackedUpLabel, Branding.ColorType.BackupPlanBorderText);
			}
			this.mHoverColor = b.GetColor(Branding.ColorType.BackupDestinationBackColorHigh);
			Color col1 = Color.Empty;
			Color col2 = Color.Empty;
			Branding.ColorType destinationLabelColorType = Branding.ColorType.BackupDestinationText;
			// Disk-image plans use a separate pair of gradient colors and a separate header text
			// color.
			if(mProviderType == "Galvilix.DiskImageCmd")
			{
				col1 = b.GetColor(Branding.ColorType.BackupDestinationBackColorLowDiskImage);
				col2 = b.GetColor(Branding.ColorType.BackupDestinationBackColorHighDiskImage);
			 	destinationLabelColorType = Branding.ColorType.BackupDestinationTextDiskImage;
			}
			else
			{
				col1 = b.GetColor(Branding.ColorType.BackupDestinationBackColorLow);
				col2 = b.GetColor(Branding.ColorType.BackupDestinationBackColorHigh);
			}
			// The gradient is applied only when the low color is branded. In that case the high
			// color is used as returned, even if it is empty.
			if(col1 != Color.Empty)
			{
				SetGradientColor(this.gradientPanel1, col1, col2, Galvilix.EvriMex.UI.GradientPanel.GRADIENTDIR.VERTICAL);
				b.SetTextColor(this.mDestinationNameLabel, destinationLabelColorType);
			}
			// Frames are counted along the time dimension. gif_FrameChanged wraps the frame back
			// to 0 when it reaches this count.
			mAnimationProgress = new Bitmap(b.GetImageStream(Branding.ImageType.AnimationImage));   //animation image
			mTotalFrameCount = mAnimationProgress.GetFrameCount(FrameDimension.Time);

			col1 = b.GetColor(Branding.ColorType.BackupFreeSpaceText1);
			if (col1 != Color.Empty)
			{
				mFreeSpaceLabelColor1 = col1;
			}
			col2 = b.GetColor(Branding.ColorType.BackupFreeSpaceText2);
			if (col2 != Color.Empty)
			{
				mFreeSpaceLabelColor2 = col2;
			}

			// Each button follows one pattern: if branding supplies a normal image, it is shown on
			// the button; if not, the designer image is remembered so that leaving the button
			// restores it.
			mVerifyImage = b.GetImage(Branding.ImageType.BackupVerifyNormal);
			if (mVerifyImage == null)
			{
				mVerifyImage = this.mVerifyOption.Image;
			}
			else
			{
				this.mVerifyOption.Image = mVerifyImage;
			}
			mVerifyHoverImage = b.GetImage(Branding.ImageType.BackupVerifyHover);
			mPauseImage = b.GetImage(Branding.ImageType.BackupPauseNormal);
			if (mPauseImage == null)
			{
				mPauseImage = this.mPauseScheduleOption.Image;
			}
			else
			{
				this.mPauseScheduleOption.Image = mPauseImage;
			}
			mPauseHoverImage = b.GetImage(Branding.ImageType.BackupPauseHover);
			mRescheduleImage = b.GetImage(Branding.ImageType.BackupRescheduleNormal);
			// Reschedule has no designer button image, so it falls back to the
			// "RescheduleBackup.Image" resource in FormStrings.
			if (mRescheduleImage == null)
			{
				mRescheduleImage = (Bitmap)resourcesFormStrings.GetObject("RescheduleBackup.Image");
			}
			mRescheduleHoverImage = b.GetImage(Branding.ImageType.BackupRescheduleHover);
			mChangeFilesImage = b.GetImage(Branding.ImageType.BackupChangeFilesNormal);
			if (mChangeFilesImage == null)
			{
				mChangeFilesImage = this.mChangeFilesOption.Image;
			}
			else
			{
				this.mChangeFilesOption.Image = mChangeFilesImage;
			}
			mChangeFilesHoverImage = b.GetImage(Branding.ImageType.BackupChangeFilesHover);
			mChangeSettingsImage = b.GetImage(Branding.ImageType.BackupChangeSettingsNormal);
			if (mChangeSettingsImage == null)
			{
				mChangeSettingsImage = this.mChangeSettingsOption.Image;
			}
			else
			{
				this.mChangeSettingsOption.Image = mChangeSettingsImage;
			}
			mChangeSettingsHoverImage = b.GetImage(Branding.ImageType.BackupChangeSettingsHover);
			mRemoveBackupImage = b.GetImage(Branding.ImageType.BackupRemoveNormal);
			if (mRemoveBackupImage == null)
			{
				mRemoveBackupImage = this.mRemoveBackupOption.Image;
			}
			else
			{
				this.mRemoveBackupOption.Image = mRemoveBackupImage;
			}
			mRemoveBackupHoverImage = b.GetImage(Branding.ImageType.BackupRemoveHover);
			mShowLogImage = b.GetImage(Branding.ImageType.BackupShowLogNormal);
			if (mShowLogImage == null)
			{
				mShowLogImage = this.mShowLogOption.Image;
			}
			else
			{
				this.mShowLogOption.Image = mShowLogImage;
			}
			mShowLogHoverImage = b.GetImage(Branding.ImageType.BackupShowLogHover);
			mEncryptedImage = b.GetImage(Branding.ImageType.EncryptedSmallNormal);
			if (mEncryptedImage == null)
			{
				mEncryptedImage = this.mEncryptedOption.Image;
			}
			else
			{
				this.mEncryptedOption.Image = mEncryptedImage;
			}
			mEncryptedHoverImage = b.GetImage(Branding.ImageType.EncryptedSmallHover);

		}
		/// <summary>
		/// The background image is cleared so it does not cover the gradient drawn from the two
		/// colors.
		/// </summary>
		private void SetGradientColor(Galvilix.EvriMex.UI.GradientPanel p, Color color1, Color color2, Galvilix.EvriMex.UI.GradientPanel.GRADIENTDIR gradientDir)
		{
			// Clear background image!
			p.BackgroundImage = null;
			p.Color1 = color1;
			p.Color2 = color2;
			p.GradientDir = gradientDir;
		}
		/// <summary>
		/// Runs on the UI thread through BeginInvoke. The timer fires five seconds later because of
		/// its 5000 ms interval.
		/// </summary>
		private void StartTimer()
		{
			this.mFinishedTimer.Enabled = true;
			this.mFinishedTimer.Start();
		}
		/// <summary>
		/// Raises Notify at most once per watched run. bWasWaiting is cleared before the event, so
		/// a later tick does nothing until another non-completed status sets it again.
		/// </summary>
		private void mFinishedTimer_Tick(object sender, System.EventArgs e)
		{
			try 
			{
				if (bWasWaiting)
				{
					bWasWaiting = false;
					if(Notify != null)
					{
						Notify(this, new ActivityEventArgs(string.Format(this.mBackupToText, this.mDestinationNameLabel.Text)));
					}
					DBG.INFO("BackupDestinationActivityPanel::mFInishedTimer_Tick() - Backup Completed for " + this.mDestinationNameLabel.Text);
					this.mFinishedTimer.Stop();
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR("### BackupDestinationActivityPanel::mFinishedTimer_Tick() - " + ex.ToString());
			}
		}
		/// <summary>
		/// Drives the whole display. The counter advances, the timer pauses while UpdateView makes
		/// its controller calls, and then it restarts.
		/// </summary>
		private void mUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// Example: the count runs 1, 2 … 10; the tick after it shows 10 resets it to 0 and
				// then adds one, giving 1 again.
				if (this.mForceUpdateCount == 10)
				{
					this.mForceUpdateCount = 0;
				}
				this.mForceUpdateCount++;
				// With the timer stopped, a slow UpdateView cannot have further ticks queue up
				// behind it.
				this.mUpdateTimer.Stop();
				UpdateView();
				if (this.mUpdateTimer != null)
				{
					this.mUpdateTimer.Start();
				}
			}
			catch (Exception x)
			{
				// An ObjectDisposedException from UpdateView skips the restart above, so the
				// update loop ends once the panel is disposed.
				if (x is ObjectDisposedException)
				{
					DBG.WARNING("*** BackupDestinationActivityPanel::mUpdateTimer_Tick() - object disposed.");
				}
				else
				{
					DBG.WARNING("*** BackupDestinationActivityPanel::mUpdateTimer_Tick() - " + x.ToString());
				}
			}
		}

		/// <summary>
		/// Only sets the flag. The text changes on the next timer tick.
		/// </summary>
		public void ForceUpdateStatusLabel()
		{
			bForceUpdateStatusLabel = true;
		}
		/// <summary>
		/// Polls the controller once and rewrites the status text, the source icon, the pending,
		/// stored and free-space labels and the animation. It must run on the UI thread, and it
		/// returns quietly if called from another thread or before a controller is set. Remoting
		/// failures are logged at verbose level, while disposal is rethrown to the timer tick.
		/// </summary>
		public void UpdateView()
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException("Object Disposed");
			}
			if (this.mMSC == null)
			{
				DBG.ERROR("### BackupDestinationActivityPanel::UpdateView() - Aborting update because MessageSinkController is null");
				return;
			}
			if(InvokeRequired)
			{
				DBG.ERROR("### BackupDestinationActivityPanel::UpdateView() - UpdateView called on non-UI thread");
				return;
			}
			try
			{
				//
				// Get immutable data from message sink controller
				//
				QueueStats stats = mMSC.GetPendingQueueStats();
				// The queue stats give the item and byte counts still to be sent, shown in the
				// pending label.
				long itemsRemaining = stats.count;
				ulong bytesRemaining = stats.bytes;
				int backedUpCount = mMSC.GetBackedUpCount();
				ulong usedSpace = 0;
				ulong freeSpace = 0;
				// For this provider, free space comes from the configuration. "Unlimited" is shown
				// by the UInt64.MaxValue value, which later skips the free-space text.
				if (mProviderType == "Gartelix.Server.Providers.BackupOnline")
				{
					if (Galvilix.Utility.ConfigManager.Instance.UnlimitSpace == true)
					{
						freeSpace = UInt64.MaxValue;
					}
					else
					{
						freeSpace = Galvilix.Utility.ConfigManager.Instance.AvailableStorage;
					}
				}
				else
				{
					freeSpace = mMSC.GetFreeSpace();
				}
				usedSpace = mMSC.GetUsedSpace();
				StatusCode status = mMSC.GetStatus();
				int fileErrorCount = mMSC.GetFileErrorCount();
				int fileWarningCount = mMSC.GetFileWarningCount();
				bool bScanning = false;
				string progress = mMSC.GetCurrentProgress();
				// The setting defaults to true, so warnings are counted as zero unless it is
				// turned off. They then affect neither the icon nor the click hint.
				bool bHideTransientErrors = Convert.ToBoolean(Galvilix.Utility.ConfigManager.Instance.GetSettingStr(Galvilix.Utility.ConfigManager.ConfigFile.Gartelix, "Behavior", "HideTransientErrors", bool.TrueString));
				if (bHideTransientErrors)
				{
					fileWarningCount = 0;
				}

				// Only the category bits of the status choose the branch. The full status is still
				// used for the friendly text and the BUSY and action-required bit tests.
				StatusCode eStatus = status & StatusCode.CategoryMask;
				// A change of category, or any progress text, unlocks the paused-until and
				// backup-complete texts so they are rebuilt.
				if (eStatus != StatusCode.PAUSED)
				{
					bAlreadyPausedUntilTime = false;
				}
				if (eStatus != StatusCode.COMPLETED)
				{
					bAlreadyBackupComplete = false;
				}
				if (progress != null && progress.Length > 0)
				{
					bAlreadyBackupComplete = false;
					bAlreadyPausedUntilTime = false;
				}
				
				switch (eStatus)
				{
					// Paused or user intervention
					case StatusCode.PAUSED:
					case StatusCode.USERINTERVENTION:
					// Progress text takes priority. Otherwise the paused line is built and, when
					// the HUD lists intervention tasks, a help line is added.
					if (progress != null && progress.Length > 0)
					{
						bScanning = ShowStatusMessage(progress);
					}
					else 
					{
						// A pause index above 0 means an hour was chosen from the menu. Without
						// one, only the main form's pause text is shown.
						if (mMSC.GetPauseIndex() > 0)
						{
							// check this each time through in case new user intervention task has 
							// been added since intervention tasks are not set with a pause until time
							if (!bAlreadyPausedUntilTime || bForceUpdateStatusLabel)
							{
								ShowPausedUntilTime();
							}
						}
						else
						{
							mStatusLabel.Text = mGartelixMain.PauseStatusText;
						}
						
						// This cast requires the controller to be a ProxyMessageSinkController,
						// whose HUD lists the user intervention tasks.
						ProxyMessageSinkController pmsc = (ProxyMessageSinkController)mMSC;
						if(pmsc.HUD.GetUserInterventionTaskCount() > 0)
						{
							// The label keeps its text between ticks, so the EndsWith check adds
							// the help line only once.
							string profHelpStr = string.Format(mUserInterventionText, "\n");
							if (!mStatusLabel.Text.EndsWith(profHelpStr))
							{
								mStatusLabel.Text = mStatusLabel.Text + profHelpStr;
							}
						}
						else
						{
							ShowErrorsWarnings(fileErrorCount, fileWarningCount);
						}
					}
					break;
					// "Scanning" as a state should never really happen, since we use the "Pending" state
					// for anything that hasn't really started doing work yet.
					case StatusCode.SCANNING:
						// While the label still starts with the scanning text, each tick adds " ."
						// until the text reaches 70 characters, then it is reset. For example, an
						// 8-character text grows by 2 per tick and resets after 31 ticks.
						string str = StatusCodeFormatter.ToFriendlyString(status, true);
						if (mStatusLabel.Text.StartsWith(str) && mStatusLabel.Text.Length < 70)
						{
							mStatusLabel.Text += " .";
						}
						else
						{
							mStatusLabel.Text = str;
						}				
					break;
					// When there is no progress text, the label keeps whatever it showed before.
					case StatusCode.VERIFYING:
						if (progress != null && progress != string.Empty)
						{
							mStatusLabel.Text = progress;
						}
						break;
                    // Processing
					case StatusCode.PROCESSING:
					// Progress text wins. Otherwise the friendly status is shown, or the pending
					// text if that is empty.
					if (progress != null && progress.Length > 0)
					{
						bScanning = ShowStatusMessage(progress);
					}
					else
					{
						mStatusLabel.Text = StatusCodeFormatter.ToFriendlyString(status, true);
						if (mStatusLabel.Text == string.Empty)
						{
							mStatusLabel.Text = mPendingText;
						}
					}
					ShowErrorsWarnings(fileErrorCount, fileWarningCount);
					break;
                    // Completed with no errors
					case StatusCode.COMPLETED:
					// The completion text with its last-update time is rebuilt only when not
					// latched, when forced, or on every tenth tick. Any other completed text is
					// shown as given, or the idle text if it is empty.
					if (progress != null && progress.Length > 0)
					{
						bScanning = ShowStatusMessage(progress);
					}
					else
					{
						string completedString = StatusCodeFormatter.ToFriendlyString(status, true);
						if (completedString.Equals(mIdleText))
						{
							if (!bAlreadyBackupComplete || bForceUpdateStatusLabel || mForceUpdateCount == 10)
							{
								ShowBackupComplete();
							}
						}
						else
						{
							mStatusLabel.Text = completedString;
							if (mStatusLabel.Text == string.Empty)
							{
								mStatusLabel.Text = mIdleText;
							}
						}
					}
					ShowErrorsWarnings(fileErrorCount, fileWarningCount);
					break;
					case StatusCode.BUSY: 
					// A file reported by the processing events is shown by name. Without one, the
					// progress text is shown.
					if (mCurrentFile != null)
					{
						string fname = Path.GetFileName(mCurrentFile);
						if (fname != null)
						{
							int filenameLength = fname.Length;
							// Long names keep their first and last 20 characters. For example, a
							// 50-character name becomes 20 + "..." + 20 = 43 characters.
							if (filenameLength > 40)
							{
								fname = fname.Substring(0, 20) + "..." + fname.Substring((filenameLength - 20), 20);
							}
						}
						// The default is the file at 100 percent. A progress value from 1 to 100
						// replaces it, and the verifying text replaces it when there is no
						// progress and no new item was backed up since the last tick.
						mStatusLabel.Text = string.Format(mBackingUpText, fname, 100);
						if (mCurrentFileProgress > 0 && mCurrentFileProgress <= 100)
						{
							mStatusLabel.Text = string.Format(mBackingUpText, fname, mCurrentFileProgress);
							if (mCurrentFileProgress == 100)
							{
								mCurrentFileProgress = 0;
							}
						}
						else
						{
							if (backedUpCount == mPreviousFileCount)
							{
								mStatusLabel.Text = string.Format(mVerifyingText, fname);
							}
						}
					}
					else
					{
						bScanning = ShowStatusMessage(progress);
					}
					ShowErrorsWarnings(fileErrorCount, fileWarningCount);
					break;
					// Any other category shows the friendly status, or the pending text if that is
					// empty, and then the error/warning hint.
					default:
					mStatusLabel.Text = StatusCodeFormatter.ToFriendlyString(status, true);
					if (mStatusLabel.Text == string.Empty)
					{
						mStatusLabel.Text = mPendingText;
					}
					ShowErrorsWarnings(fileErrorCount, fileWarningCount);
					break;
				}
				// The forced rewrite is used up by this pass.
				bForceUpdateStatusLabel = false;

				// 
				// Show alert if we have an error
				//
				StatusCode cat_code = (StatusCode)status & StatusCode.CompletedMask;
				bool bUIR = ((((StatusCode)cat_code & StatusCode.ACTIONREQUIRED) != 0));
				if (bUIR)
				{
					mScanningPic.Visible = false;
					mSourcePic.Visible = true;
					if (mSourcePic.Image != mUIRImage)
					{
						mSourcePic.Image = mUIRImage;
					}
				}
				else
				{
					if (fileErrorCount > 0)
					{
						mScanningPic.Visible = false;
						mSourcePic.Visible = true;
						if (mSourcePic.Image != mJobHasErrorsImage)
						{
							mSourcePic.Image = mJobHasErrorsImage;
						}
					}
					else
					{
						if(fileWarningCount > 0)
						{
							mScanningPic.Visible = false;
							mSourcePic.Visible = true;
							if (mSourcePic.Image != mJobHasWarningsImage)
							{
								mSourcePic.Image = mJobHasWarningsImage;
							}
						}
						else
						{
							if (bScanning)
							{
								mSourcePic.Visible = false;
								mScanningPic.Visible = true;								
							}
							else 
							{
								mScanningPic.Visible = false;
								mSourcePic.Visible = true;
								if (mSourcePic.Image != mSourceImage)
								{
									mSourcePic.Image = mSourceImage;
								}
							}
						}
					}
				}

				// Saved so that the next tick's BUSY branch can tell whether an item finished in
				// between.
				mPreviousFileCount = backedUpCount;
                
				//
				// Check for OEM preloaded backups
				//
				string oem = Galvilix.Utility.ConfigManager.Instance.GetSettingStr(Galvilix.Utility.ConfigManager.ConfigFile.Preferences, "ProductInfo", "OEM", null);
				// The pending line is shown only when items remain, and never when the OEM
				// preference is "wd" in any case.
				if (itemsRemaining > 0 && (oem == null || !oem.ToLower().Equals("wd")))
				{
					StringBuilder s = new StringBuilder();
					s.AppendFormat(string.Format(mRemainingText, string.Format(itemsRemaining.ToString(), "n"), (itemsRemaining == 1 ? mItemText : mItemsText), (bytesRemaining == 0 ? string.Empty : string.Format("({0})", Formatter.Instance.BytesToKBMBGB(bytesRemaining)))));
					mFilesPendingLabel.Text = s.ToString();
					mFilesPendingLabel.Visible = true;
				}
				else
				{
					mFilesPendingLabel.Visible = false;
				}

				// 
				// Bring forward the gif when needed
				//
				if ((status & StatusCode.BUSY) == 0)
				{
					// Without the BUSY bit, the animation panel is hidden and sent back once.
					// Setting the frame to -1 makes the next frame change start again from 0.
					if (mDisplayAnimationProgress)
					{
						mTransferAnimationPanel.Visible = false;
						mTransferAnimationPanel.SendToBack();
						mDisplayAnimationProgress = false;
						mCurrentFrame = -1;
					}
				}
				else
				{
					// With the BUSY bit set, the panel is shown and brought to the front once. The
					// transitions run only when the flag changes, not on every tick.
					if (!mDisplayAnimationProgress)
					{
						mTransferAnimationPanel.Visible = true;
						mTransferAnimationPanel.BringToFront();
						mDisplayAnimationProgress = true;
					}
				}

				StringBuilder sb = new StringBuilder();
				// The stored line has a count, the singular or plural item word, and the used size
				// in parentheses, which is left out when the used size is 0.
				sb.AppendFormat(string.Format(mStoredText, string.Format(backedUpCount.ToString(), "n"), (backedUpCount == 1 ? mItemText : mItemsText), (usedSpace == 0 ? string.Empty : string.Format("({0})", Formatter.Instance.BytesToKBMBGB(usedSpace)))));
				mFilesBackedUpLabel.Text = sb.ToString();

				sb = new StringBuilder();
				int freePercentage = -1;
				// Unlimited space counts as 100 percent free and leaves the free-space text empty.
				if (freeSpace == ulong.MaxValue)			//i.e. unlimited space
				{
					freePercentage = 100;
				}
				else
				{
					// Example: 5 GB free and 95 GB used gives 100 × 5 / 100 = 5 percent, which is
					// under 10, so the first (low-space) color is used.
					freePercentage = (int)(100 * ((float)freeSpace / (float)(freeSpace + usedSpace)));
					sb.AppendFormat(mFreeText, Formatter.Instance.BytesToKBMBGB(freeSpace));
				}
				mFreeSpaceLabel.Text = sb.ToString();
				Color freeSpaceLabelColor = (freePercentage < 10) ? mFreeSpaceLabelColor1 : mFreeSpaceLabelColor2;
				mFreeSpaceLabel.ForeColor = freeSpaceLabelColor;
			}
			catch (ObjectDisposedException)
			{
				// Rethrown so that mUpdateTimer_Tick sees it, logs it and does not restart the
				// timer.
				throw;
			}
			catch (RemotingException re)
			{
				DBG.VERBOSE("BackupDestinationActivityPanel::UpdateView() - RemotingException - " + re.ToString());
			}
			catch (Exception e)
			{
				DBG.ERROR("### BackupDestinationActivityPanel::UpdateView() - Exception - " + e.ToString());
			}
		}

		/// <summary>
		/// Adds the stored last-update time as a new line under the status. It returns true
		/// whenever the setting is not empty, even if the date could not be parsed.
		/// ShowBackupComplete uses that result as its latch.
		/// </summary>
		private bool ShowLastUpdateTime()
		{
			bool ret = false;
			// show last update time instead
			string lastUpdateTimeStr = InstanceManager.Instance.GetSettingStr(mMSC.GetMessageSinkId().ToString(), "Instance", "LastUpdateTime", string.Empty);
			DateTime lastUpdateTime;
			if (lastUpdateTimeStr != string.Empty)
			{
				try
				{
					// The stored value is read with the invariant culture and shown in the panel
					// culture's "G" format. If parsing fails, the raw text is shown instead.
					lastUpdateTime = Convert.ToDateTime(lastUpdateTimeStr,CultureInfo.InvariantCulture);
					mStatusLabel.Text = mStatusLabel.Text + "\n" + string.Format(mLastUpdateTimeText, lastUpdateTime.ToString("G", ci));
				}
				catch 
				{
					mStatusLabel.Text = mStatusLabel.Text + "\n" + string.Format(mLastUpdateTimeText, lastUpdateTimeStr);
				}
				ret = true;		
			}
			return ret;
		}

		/// <summary>
		/// Adds the last scan time as a new line. There is no local catch, so an unparsable value
		/// throws to UpdateView, which logs it.
		/// </summary>
		private bool ShowLastScanTime()
		{
			bool ret = false;
			string lastScanTimeStr = InstanceManager.Instance.GetSettingStr(mMSC.GetMessageSinkId().ToString(), "Instance", "LastScanTime", string.Empty);
			if (lastScanTimeStr != string.Empty)
			{
				DateTime lastScanTime = Convert.ToDateTime(lastScanTimeStr,CultureInfo.InvariantCulture);
				string displayTime = lastScanTime.ToString("G", ci);
				mStatusLabel.Text = mStatusLabel.Text + "\n" + string.Format(resourcesFormStrings.GetString("LastScanTime.Text"), displayTime);
				ret = true;		
			}
			return ret;
		}

		/// <summary>
		/// Builds the paused or scheduled text. While the engine as a whole is paused or busy, it
		/// shows only the main pause text and leaves the latch unset, so it is rebuilt on every
		/// tick.
		/// </summary>
		private void ShowPausedUntilTime()
		{
			StatusCode machineStatus = mGartelixMain.GetEngineStatus();

			if (machineStatus == StatusCode.PAUSED || machineStatus == StatusCode.ENGINEBUSY)
			{
				mStatusLabel.Text = mGartelixMain.PauseStatusText;
				return;
			}
			else
			{
				if (mMSC.IsScheduled())
				{
					mStatusLabel.Text = resourcesFormStrings.GetString("Scheduled.Text");
				}					
				else
				{
					mStatusLabel.Text = mGartelixMain.PauseStatusText;
				}
			}			
			// The last-update line comes before the resume line.
			ShowLastUpdateTime();

			// The resume time is stored in the invariant culture, matching how
			// PauseBackupUntilTime_Selected saves it. When it is empty, the latch stays unset and
			// the text is rebuilt on the next tick.
			string timeAsString = mMSC.GetPauseUntilTime();
			if (timeAsString != string.Empty)
			{
				DateTime resumeTime = Convert.ToDateTime(timeAsString, CultureInfo.InvariantCulture);
				string resumeTimeString = resumeTime.ToString("G", ci);
				if (mMSC.IsScheduled())
				{
					ShowLastScanTime();
					mStatusLabel.Text = mStatusLabel.Text + "\n" + string.Format(resourcesFormStrings.GetString("ScheduledBackupTime.Text"), resumeTimeString);
				}
				else
				{
					mStatusLabel.Text = mStatusLabel.Text + "\n" + string.Format(resourcesFormStrings.GetString("PausedUntil.Text"), resumeTimeString);
				}
				// Once set, UpdateView stops rebuilding this text until the category changes,
				// progress text appears or an update is forced.
				bAlreadyPausedUntilTime = true;
			}
		}

		/// <summary>
		/// Whether the completion text is latched depends on whether a last-update time exists.
		/// Without one, it is rewritten on every tick.
		/// </summary>
		private void ShowBackupComplete()
		{
			mStatusLabel.Text = mBackupCompleteText;
			bAlreadyBackupComplete = ShowLastUpdateTime();
		}

		/// <summary>
		/// Shows progress text and returns true on every path. UpdateView treats that result as
		/// "scanning" and shows the scanning picture.
		/// </summary>
		private bool ShowStatusMessage(string message)
		{
			bool ret = false;
			if (message != null && message.Length > 3)
			{
				// A message whose second character starts ":\", such as "C:\Data", is taken as a
				// path and prefixed with the scanning text. A message that already starts with the
				// scanning text is shown as it is.
				if (message.StartsWith(mScanningText) || (message.Substring(1).StartsWith(":\\")))			//Scanning, c:\
				{
					if (message.Substring(1).StartsWith(":\\"))
					{
						mStatusLabel.Text =  mScanningText + " " + message;
					}
					else
					{
						mStatusLabel.Text = message;
					}
					ret = true;
				}
				else
				{
					mStatusLabel.Text = message;
					ret = true;
				}
			}
			else
			{
				// A null message or one of three characters or fewer goes straight to the label.
				mStatusLabel.Text = message;
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Adds the "click icon" hint as a new line when any errors or warnings exist. The IndexOf
		/// check keeps it from being added again on later ticks.
		/// </summary>
		private void ShowErrorsWarnings(int numErrors, int numWarnings)
		{
			if (numErrors > 0 || numWarnings > 0)
			{
				string profHelpStr = resourcesFormStrings.GetString("ClickIcon.Text");
				if (mStatusLabel.Text.IndexOf(profHelpStr) > -1)
				{
					return;
				}
				mStatusLabel.Text = mStatusLabel.Text + "\n" + profHelpStr;
			}
		}
		/// <summary>
		/// Acts only when availability changes. It swaps the destination picture between the
		/// available and gray images and forces a status rewrite. Repeated reports of the same
		/// state return early.
		/// </summary>
		private void mMSC_OnNotifyDestinationStatus(object sender, Galvilix.EvriMex.Providers.NotifyDestinationStatusEventArgs e)
		{
			try
			{
				IProvider provider = mMSC.GetProvider();
				switch (e.Status)
				{
					case NotifyDestinationStatusEventArgs.State.Unavail:
						if (!this.bDestWasAvail)
						{
							return;
						}
                        if (this.mUnavailImage != null)
                        {
	                        ForceUpdateStatusLabel();
							try
							{
	                        	// A fresh Bitmap copy is assigned, and a failure to build it is
	                        	// ignored, so the picture may stay as it was.
	                        	mDestinationPic.Image = new Bitmap(mUnavailImage);
							}
							catch
							{}
	                        DBG.INFO("BackupDestinationActivityPanel::mMSC_OnNotifyDestinationStatus() - Status = Avail to Unavail, backup plan: " + this.mDestinationNameLabel.Text);
                        }
						// The state flag changes even when there is no image to show, so a later
						// change is still noticed.
						bDestWasAvail = false;
						break;
					case NotifyDestinationStatusEventArgs.State.Avail:
						if (this.bDestWasAvail)
						{
							return;
						}
                        if (this.mAvailImage != null)
                        {
	                        ForceUpdateStatusLabel();
							try
							{
	                        	mDestinationPic.Image = new Bitmap(mAvailImage);
							}
							catch
							{}
	                        DBG.INFO("BackupDestinationActivityPanel::mMSC_OnNotifyDestinationStatus() - Status = Unavail to Avail, backup plan: " + this.mDestinationNameLabel.Text);
                        }
						bDestWasAvail = true;
						break;
				}
			}
			catch (Exception ex)
			{
				DBG.WARNING("BackupDestinationActivityPanel::mMSC_OnNotifyDestinationStatus() - " + ex.ToString());
			}
		}
		/// <summary>
		/// Watches for a run that leaves and then reaches completion. A non-completed status arms
		/// bWasWaiting; a completed one posts StartTimer to the UI thread; a further non-completed
		/// status stops the pending timer.
		/// </summary>
		private void mMSC_OnStatusChanged(object sender, EngineControllerStatusChangedEventArgs args)
		{
			if (!this.NotifyOnBackupFinished)
			{
				// Dont bother
				return;
			}
			// If we're entering a non-completed state, e.g., 'Scanning.' Enqueued, 'Processing...'
			if (((int)args.Status & (int)StatusCode.COMPLETED) != (int)StatusCode.COMPLETED)
			{
				// A status counts as completed only when all COMPLETED bits are set in it.
				bWasWaiting = true;
			}			
			
			if (bWasWaiting)
			{
				if (((int)args.Status & (int)StatusCode.COMPLETED) == (int)StatusCode.COMPLETED)
				{
					// The event may arrive on a worker thread, so the Windows Forms timer is
					// started through BeginInvoke.
					this.BeginInvoke(mFinishTimerInvoker);
				}
				else
				{
					mFinishedTimer.Stop();
				}
			}
			// Every status change forces the next UpdateView to rewrite its latched texts.
			bForceUpdateStatusLabel = true;
		}
		
		/// <summary>
		/// Records the file now being processed. The display changes on the next tick.
		/// </summary>
		private void mMSC_OnProcessingBegin(object sender, ProcessingEventArgs args)
		{
			DBG.VERBOSE("BackupDestinationActivityPanel::mMSC_OnProcessingBegin() - Processing began on " + args.File);
			DBG.VERBOSE("BackupDestinationActivityPanel::mMSC_OnProcessingBegin() - Status is " + mMSC.GetStatus().ToString() + " for " + this.mDestinationNameLabel.Text);
			this.mCurrentFile = args.File;
		}
		/// <summary>
		/// Records the file and its percent for the BUSY branch of UpdateView.
		/// </summary>
		private void mMSC_OnProcessingProgress(object sender, ProcessingProgressEventArgs args)
		{
			this.mCurrentFile = args.File;
			mCurrentFileProgress = args.Progress;
		}
		/// <summary>
		/// Runs the HUD's pending intervention tasks and returns true if any was handled and
		/// removed. Out-of-space tasks are removed only when the shell reports them resolved. Local
		/// and destination space tasks are always removed after their handler runs. Other tasks are
		/// removed when Run returns true.
		/// </summary>
		private bool DoUserInterventionTasks()
		{
			bool bUserInteractionEvent = false;
			if (mMSC == null)
			{
				return bUserInteractionEvent;
			}
			// Requires the controller to be a ProxyMessageSinkController for access to its HUD.
			ProxyMessageSinkController pmsc = (ProxyMessageSinkController)mMSC;
			if(pmsc.HUD.GetUserInterventionTaskCount() > 0)
			{
				IUserInterventionTask[] taskList = pmsc.HUD.GetUserInterventionTasks();
				foreach(IUserInterventionTask task in taskList)
				{
					DBG.INFO("BackupDestinationActivityPanel::DoUserInterventionTasks() - called task = " + task.GetType().ToString() + " for backup plan " + this.mDestinationNameLabel.Text);
					if(task is OutOfSpaceUserInterventionTask)
					{
						bool spaceResolved = mGartelixMain.Shell.HandleOutOfSpaceError(pmsc.GetMessageSinkId());
						if (spaceResolved)
						{
							pmsc.HUD.RemoveUserInterventionTask(task);
							bUserInteractionEvent = true;
						}
					}
					else if(task is OutOfLocalSpaceUserInterventionTask)
					{
						mGartelixMain.Shell.HandleOutOfLocalSpaceError(pmsc.GetMessageSinkId());
						pmsc.HUD.RemoveUserInterventionTask(task);
						bUserInteractionEvent = true;
					}
					else if (task is OutOfDestinationSpaceUserInterventionTask)
					{
						OutOfDestinationSpaceUserInterventionTask oodsuit = task as OutOfDestinationSpaceUserInterventionTask;
						mGartelixMain.Shell.HandleOutOfDestinationSpaceError(pmsc.GetMessageSinkId(), oodsuit.OriginalException.Message);
						pmsc.HUD.RemoveUserInterventionTask(task);
						bUserInteractionEvent = true;
					}
					else if(task.Run(this.FindForm(), mMSC))
					{
						// A task whose Run returns false stays in the HUD for a later click.
						pmsc.HUD.RemoveUserInterventionTask(task);
						bUserInteractionEvent = true;
					}
				}
				
				// Once there are tasks, the message sink is reconfigured and the plan resumed,
				// whether or not any task was resolved.
				mGartelixMain.Shell.EngineController.ConfigMessageSink(pmsc.GetMessageSinkId());
				mMSC.Resume();
			}
			return bUserInteractionEvent;
		}

		/// <summary>
		/// Clicking the panel background runs intervention tasks without first checking which plan
		/// is selected.
		/// </summary>
		private void BackupDestinationActivityPanel_Click(object sender, System.EventArgs e)
		{
			DoUserInterventionTasks();
		}

		/// <summary>
		/// The first click on a plan that is not selected only selects it. A later click runs
		/// intervention tasks. If none was handled, it opens the error log when there are errors or
		/// warnings, or otherwise opens file selection for any plan that is not a disk image.
		/// </summary>
		private void mSourcePictureBox_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			if (!DoUserInterventionTasks())
			{
				int errorCount = mMSC.GetFileErrorCount();
				int warningCount = mMSC.GetFileWarningCount();
				if (errorCount > 0 || warningCount > 0)
				{
					// Show error log
					ErrorLogDlg dlg = new ErrorLogDlg(mGartelixMain.Shell, mMSC, true);
					dlg.ShowDialog();
					// The log dialog can change what should be shown, so the next tick rewrites
					// the status.
					ForceUpdateStatusLabel();
					return;
				}

				if (mProviderType != "Galvilix.DiskImageCmd")
				{
					mGartelixMain.Shell.DoChangeSelectedFiles(mMSC.GetMessageSinkId());
				}
			}
		}
		/// <summary>
		/// For the listed local kinds of provider, opens the destination folder in Explorer when
		/// one is set. Other providers do nothing.
		/// </summary>
		private void mDestinationPic_Click(object sender, System.EventArgs e)
		{
			switch (mProviderType)
			{
				case "Galvilix.HardDisk":
				case "Galvilix.iPod":
				case "Galvilix.FileCopy":
				case "Galvilix.RemovableStorage":
				case "Galvilix.DiskImageCmd":
					if (mBackupDestinationFolder != string.Empty)
					{
						BackupDestinationActivityPanel.ShellExecuteA(0, "explore", mBackupDestinationFolder, null, null, SW_SHOWNORMAL);
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Selects the plan first, like the other buttons, then runs intervention tasks.
		/// </summary>
		private void mStatusLabel_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			DoUserInterventionTasks();
		}
		/// <summary>
		/// The first click selects the plan. A later one verifies or backs up, except for a busy
		/// disk-image plan, which is handled below.
		/// </summary>
		private void mVerifyOption_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			DBG.INFO("BackupDestinationActivityPanel::mVerifyOption_Click() - Verify Backup button selected");
			if(this.mProviderType == "Galvilix.DiskImageCmd" && (mMSC.GetStatus() & StatusCode.BUSY) == StatusCode.BUSY)
			{
				DBG.INFO("BackupDestinationActivityPanel::mVerifyOption_Click() - Stopping system disk imaging");
				// A busy disk-image plan is stopped by suspending it until its saved pause time
				// rather than by verifying. Without a parseable pause time nothing is suspended.
				DateTime pauseUntil;
				if (DateTime.TryParse(mMSC.GetPauseUntilTime(), CultureInfo.InvariantCulture, DateTimeStyles.None, out pauseUntil))
				{
					mGartelixMain.Shell.DoSuspendBackupUntil(mMSC, pauseUntil);
				}
				else
				{
					DBG.WARNING("*** BackupDestinationActivityPanel::mVerifyOption_Click() - No pause time saved for " + this.mBackupName);
				}
			}
			else
			{
				// Starting verify or backup is left to the shell, which receives the controller.
				mGartelixMain.Shell.DoVerifyOrBackup(mMSC);
			}
		}

		/// <summary>
		/// Shows the 24-hour menu at the cursor, then restores the button's normal image.
		/// </summary>
		private void mPauseScheduleOption_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			if (this.mMenu != null)
			{
				Point p = Cursor.Position;
				// The native call skips ContextMenu.Show, so OnPopup is invoked by reflection to
				// raise Popup. That lets mMenu_Popup set visibility and check marks before the
				// menu appears.
				this.mMenu.GetType().InvokeMember("OnPopup", BindingFlags.InvokeMethod| BindingFlags.Instance| BindingFlags.NonPublic, null, this.mMenu, new Object[] { System.EventArgs.Empty });
				// This control's window is passed as the owner of the native menu.
				TrackPopupMenuEx(this.mMenu.Handle, 0x40, p.X, p.Y, this.Handle, IntPtr.Zero);
			}
			DoTransparent(this.mPauseScheduleOption, mPauseScheduleImage);
		}
		private void mChangeFilesOption_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			DBG.INFO("BackupDestinationActivityPanel::mChangeFilesOption_Click() - Change Selected Files button selected");
			mGartelixMain.Shell.DoChangeSelectedFiles(mMSC.GetMessageSinkId());
			DoTransparent(mChangeFilesOption, mChangeFilesImage);
		}
		private void mChangeSettingsOption_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			DBG.INFO("BackupDestinationActivityPanel::mChangeSettingsOption_Click() - Change Selected Settings button selected");
			mGartelixMain.Shell.DoChangeSelectedSettings(mMSC.GetMessageSinkId());
			DoTransparent(mChangeSettingsOption, mChangeSettingsImage);
		}
		/// <summary>
		/// The first click selects the plan. A later one asks the main form to remove the selected
		/// plan.
		/// </summary>
		private void mRemoveBackupOption_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			DBG.INFO("BackupDestinationActivityPanel::mRemoveBackupOption_Click() - Remove Backup Plan button selected");
			try 
			{
				mGartelixMain.DoRemoveBackup();
				DoTransparent(mRemoveBackupOption, mRemoveBackupImage);
			}
			catch (ObjectDisposedException)
			{
				// warn, we may be accessing a removed backup plan
				DBG.WARNING("*** BackupDestinationActivityPanel::mRemoveBackupOption_Click() - Trying to access a removed backup plan - Ignoring");
			}
		}
		/// <summary>
		/// The log dialog is registered with the shell as the open modal form while it shows, and
		/// the next tick rewrites the status after it closes.
		/// </summary>
		private void mShowLogOption_Click(object sender, System.EventArgs e)
		{
			if(mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			DBG.INFO("BackupDestinationActivityPanel::mShowLogOption_Click() - Show Backup Log button selected");
			ErrorLogDlg dlg = new ErrorLogDlg(mGartelixMain.Shell, mMSC);
			mGartelixMain.Shell.SetOpenModalForm(dlg, string.Empty);
			dlg.ShowDialog(); 
			mGartelixMain.Shell.ResetOpenModalForm();
			ForceUpdateStatusLabel();
			DoTransparent(mShowLogOption, mShowLogImage);
		}
		/// <summary>
		/// The first click selects the plan. A later one asks the shell to change the password of
		/// this message sink.
		/// </summary>
		private void mEncryptedOption_Click(object sender, System.EventArgs e)
		{
			if (mGartelixMain.SelectedBackupPlan != this)
			{
				this.Select();
				return;
			}
			DBG.INFO("BackupDestinationActivityPanel::mEncryptedOption_Click() - Calling Change Password for " + this.mBackupName);
			mGartelixMain.Shell.DoChangePassword(mMSC.GetMessageSinkId());
			DoTransparent(this.mEncryptedOption, mEncryptedImage);
		}

		/// <summary>
		/// The "show source" tooltip appears only when the icon shows the normal source and the
		/// plan is not a disk image.
		/// </summary>
		private void mSourcePic_MouseHover(object sender, System.EventArgs e)
		{
			Image currentImage = mSourcePic.Image;
			if (currentImage == this.mJobHasErrorsImage || currentImage == this.mJobHasWarningsImage || currentImage == this.mUIRImage)
			{
				return;
			}
			if (mProviderType != "Galvilix.DiskImageCmd")
			{
				mToolTip.Show(this.mShowSourceText, mSourcePic, 50, 50, 3000);
			}
		}
		/// <summary>
		/// Matches mDestinationPic_Click: a tooltip appears only for providers whose folder can be
		/// opened, and only when a folder is set.
		/// </summary>
		private void mDestinationPic_MouseHover(object sender, System.EventArgs e)
		{
			switch (mProviderType)
			{
				case "Galvilix.HardDisk":
				case "Galvilix.iPod":
				case "Galvilix.FileCopy":
				case "Galvilix.RemovableStorage":
				case "Galvilix.DiskImageCmd":
				if (mBackupDestinationFolder != string.Empty)
				{
					mToolTip.Show(mShowDestText, mDestinationPic, 50, 50, 3000);
				}
				break;
				default:
				break;
			}
		}
		/// <summary>
		/// The tooltip offers "stop" for a busy disk-image plan and otherwise the verify or
		/// backup-now text chosen by SetPauseOptions or SetScheduleOptions.
		/// </summary>
		private void mVerifyOption_MouseHover(object sender, System.EventArgs e)
		{
			if(this.mProviderType == "Galvilix.DiskImageCmd" && mMSC.GetStatus() == StatusCode.BUSY)
			{
				mToolTip.Show(mStopBackupText, mVerifyOption, 20, 25, 3000);
			}
			else
			{
				mToolTip.Show(mVerifyBackupText, mVerifyOption, 20, 25, 3000);
			}
			DoHover(this.mVerifyOption, mVerifyHoverImage);
		}
		private void mPauseScheduleOption_MouseHover(object sender, System.EventArgs e)
		{
			mToolTip.Show(mPauseText, mPauseScheduleOption, 20, 25, 3000);
			DoHover(this.mPauseScheduleOption, mPauseScheduleHoverImage);
		}
		private void mChangeFilesOption_MouseHover(object sender, System.EventArgs e)
		{
			mToolTip.Show(mChangeFilesText, mChangeFilesOption, 20, 25, 3000);
			DoHover(this.mChangeFilesOption, mChangeFilesHoverImage);
		}
		private void mChangeSettingsOption_MouseHover(object sender, System.EventArgs e)
		{
			mToolTip.Show(mChangeSettingsText, mChangeSettingsOption, 20, 25, 3000);
			DoHover(this.mChangeSettingsOption, mChangeSettingsHoverImage);
		}
		private void mRemoveBackupOption_MouseHover(object sender, System.EventArgs e)
		{
			mToolTip.Show(mRemoveBackupText, mRemoveBackupOption, 20, 25, 3000);
			DoHover(this.mRemoveBackupOption, mRemoveBackupHoverImage);
		}
		private void mShowLogOption_MouseHover(object sender, System.EventArgs e)
		{
			mToolTip.Show(mShowLogText, mShowLogOption, 20, 25, 3000);
			DoHover(this.mShowLogOption, mShowLogHoverImage);
		}
		private void mEncryptedOption_MouseHover(object sender, System.EventArgs e)
		{
			mToolTip.Show(this.mChangePasswordText, mEncryptedOption, 20, 25, 3000);
			DoHover(this.mEncryptedOption, mEncryptedHoverImage);
		}

		private void mVerifyOption_MouseLeave(object sender, System.EventArgs e)
		{
			DoTransparent(this.mVerifyOption, mVerifyImage);
		}
		private void mPauseScheduleOption_MouseLeave(object sender, System.EventArgs e)
		{
			DoTransparent(this.mPauseScheduleOption, mPauseScheduleImage);
		}
		private void mChangeFilesOption_MouseLeave(object sender, System.EventArgs e)
		{
			DoTransparent(this.mChangeFilesOption, mChangeFilesImage);
		}
		private void mChangeSettingsOption_MouseLeave(object sender, System.EventArgs e)
		{
			DoTransparent(this.mChangeSettingsOption, mChangeSettingsImage);
		}
		private void mRemoveBackupOption_MouseLeave(object sender, System.EventArgs e)
		{
			DoTransparent(this.mRemoveBackupOption, mRemoveBackupImage);
		}
		private void mShowLogOption_MouseLeave(object sender, System.EventArgs e)
		{
			DoTransparent(this.mShowLogOption, mShowLogImage);
		}
		private void mEncryptedOption_MouseLeave(object sender, System.EventArgs e)
		{
			DoTransparent(this.mEncryptedOption, mEncryptedImage);
		}
		/// <summary>
		/// Only acts while the main form is active. It swaps in the hover image, or tints the
		/// button when there is none.
		/// </summary>
		private void DoHover(PictureBox p, Image i)
		{
			if (!mGartelixMain.IsActive)
			{
				return;
			}
			if (i != null)
			{
				p.Image = i;
			}
			else
			{
				try
				{
					p.BackColor = mHoverColor;
				}
				catch
				{}
			}
		}

		/// <summary>
		/// Only acts while the main form is active. Showing an empty tooltip clears the current one
		/// before the normal image or a transparent back color is restored.
		/// </summary>
		private void DoTransparent(PictureBox p, Image i)
		{
			if (!mGartelixMain.IsActive)
			{
				return;
			}
			this.mToolTip.Show(string.Empty, p);
			if (i != null)
			{
				p.Image = i;
			}
			else
			{
				try
				{
					p.BackColor = Color.Transparent;
				}
				catch
				{}
			}
		}
		/// <summary>
		/// Shows or hides the verify and pause/schedule buttons together.
		/// </summary>
		public void ShowPanelOptions(bool bShow)
		{
			mVerifyOption.Visible = mPauseScheduleOption.Visible = bShow;
		}

		/// <summary>
		/// Switches the pause button, its tooltip, the cancel item and the verify tooltip to
		/// plain-pause mode, and hides the schedule marker.
		/// </summary>
		private void SetPauseOptions()
		{
			mPauseText = resourcesFormStrings.GetString("PauseBackupUntil.Text");
			mPauseScheduleOption.Image = mPauseScheduleImage = mPauseImage;
			mPauseScheduleHoverImage = mPauseHoverImage;
			mCancelPause.Text = resourcesFormStrings.GetString("CancelPause.Text");
			mVerifyBackupText = resourcesFormStrings.GetString("VerifyBackup.Text");
			ShowScheduleImage(false);
		}

		/// <summary>
		/// The schedule counterpart of SetPauseOptions: reschedule image and texts, "backup now"
		/// for verify, and the schedule marker shown.
		/// </summary>
		private void SetScheduleOptions()
		{
			mPauseText = resourcesFormStrings.GetString("RescheduleBackupUntil.Text");
			mPauseScheduleOption.Image = mPauseScheduleImage = mRescheduleImage;
			mPauseScheduleHoverImage = mRescheduleHoverImage;
			mCancelPause.Text = resourcesFormStrings.GetString("CancelSchedule.Text");
			mVerifyBackupText = resourcesFormStrings.GetString("BackupNow.Text");
			ShowScheduleImage(true);
		}

		/// <summary>
		/// Runs just before the menu shows. It chooses whether the cancel item is visible, always
		/// hides the item at index 1, and checks the hour that matches the controller's pause
		/// index.
		/// </summary>
		private void mMenu_Popup(object sender, System.EventArgs e)
		{
			// For NAS and disk-image plans, the matching product level hides the cancel item. Any
			// other level instead saves BackupFromNAS as false.
			if (bBackupFromNAS || bBackupImage)
			{
				if (mProductLevel == "33E4843A-9FFD-4696-B776-17479D844DC4")
				{
					this.mCancelPause.Visible = false;		// Options are a different color than backup plans and the first item
															// has a graphic that overlaps the index area so rather than calculating
															// the index every time we'll just punt in this case.
					this.mMenu.MenuItems[1].Visible = false;
				}
				else
				{
					// Stop presenting NAS backup as being in progress
					InstanceManager.Instance.SaveSettingStr(mMSC.GetMessageSinkId().ToString(), "Instance", "BackupFromNAS", bool.FalseString);
				}
			}
			else
			{
				// The cancel item appears only while the plan is paused or scheduled.
				if (!mMSC.IsPaused() && !mMSC.IsScheduled())
				{
					this.mCancelPause.Visible = false;		// Options are a different color than backup plans and the first item
															// has a graphic that overlaps the index area so rather than calculating
															// the index every time we'll just punt in this case.
					this.mMenu.MenuItems[1].Visible = false;
				}
				else
				{
					this.mCancelPause.Visible = true;		// Options are a different color than backup plans and the first item
															// has a graphic that overlaps the index area so rather than calculating
															// the index every time we'll just punt in this case.
					this.mMenu.MenuItems[1].Visible = false;
				}
			}
			ClearPauseBackupUntil();
			SetPauseBackupUntil(mMSC.GetPauseIndex());
		}
		
		/// <summary>
		/// Fills menu items 2 to 25 with today's hours from midnight to 11 PM, in the panel's short
		/// time format. Each item's Tag holds its DateTime, so the hour h sits at index h + 2 (3 PM
		/// at 17).
		/// </summary>
		private void SetHourMenu()
		{
			DateTime now = DateTime.Now;
			DateTime t = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0);
			CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
			for (int i = 2; i < 26; i++)
			{
				string s = t.ToString("t", ci);
				mMenu.MenuItems[i].Text = s;
				mMenu.MenuItems[i].Tag = t;
				t = t.AddHours(1);
			}
		}

		/// <summary>
		/// Clears the current backup until indicator
		/// </summary>
		private void ClearPauseBackupUntil()
		{
			foreach(MenuItem m in this.mMenu.MenuItems)
			{
				m.Checked = false;
			}
		}
		/// <summary>
		/// Sets the pause backup until indicator
		/// </summary>
		private void SetPauseBackupUntil(int index)
		{
			// For disk-image plans with a daily-at-hour schedule, the stored value is first turned
			// into a menu index by ScheduleHelper.
			if(mProviderType == "Galvilix.DiskImageCmd" && ScheduleHelper.GetType(index) == ScheduleHelper.ScheduleType.DailyAtHour)
			{
				index = ScheduleHelper.GetHourIndex(index);
			}
			// An index of 0 or below leaves every item unchecked.
			if (index > 0)
			{
				this.mMenu.MenuItems[index].Checked = true;
			}
		}

		/// <summary>
		/// Handles the Pause Backup Until Menu item click event
		/// </summary>
		private void PauseBackupUntilTime_Selected(MenuItem bItem)
		{
			// Handles both cancel and hour choices. Picking the hour that is already checked does
			// nothing.
			if (bItem.Checked)
			{
				return;		// already set
			}
			StatusCode currStatus;
			// Cancel returns the button to pause mode and deletes the saved pause information. If
			// the shell is paused or busy, the plan's pause is cancelled; otherwise the plan is
			// marked for verification and resumed.
			if (bItem == mCancelPause)
			{
				DBG.INFO(string.Format("BackupDestinationActivityPanel::PauseBackupUntilTime_Selected() - Cancelling {0} backup - {1}", mMSC.IsScheduled() ? "scheduled" : "paused", this.mBackupName));
				SetPauseOptions();
				mGartelixMain.Shell.DeletePauseInfo(mMSC);
				currStatus = mGartelixMain.Shell.Status;
				if(currStatus == StatusCode.PAUSED || currStatus == StatusCode.ENGINEBUSY)
				{
					// Cancel the pause
					mMSC.Pause(-1, true);
				}
				else
				{
					mMSC.SetNeedsVerification(true, false);
					mGartelixMain.Shell.DoResumeBackup(mMSC);
				}
				ForceUpdateStatusLabel();
				return;
			}
			bool bSchedule = false;
			DialogResult dr;
			// A plan not yet scheduled asks the user. Yes switches to schedule mode, No keeps a
			// plain pause, and any other result leaves everything unchanged.
			if (!mMSC.IsScheduled())
			{ 
				dr = Galvilix.Utility.MsgBox.ShowMsg(this, resourcesFormStrings.GetString("ScheduleBackupCaption.Text"), String.Format(resourcesFormStrings.GetString("ScheduleBackupMsg.Text"), "\n"), MsgBox.MsgIcons.Information, MsgBox.MsgButtons.YesNo, MsgBox.MsgButtons.Yes);
				if (dr == DialogResult.Yes)
				{
					bSchedule = true;
					SetScheduleOptions();
				}
				else if (dr != DialogResult.No)
				{
					return;
				}
			}
			else
			{
				bSchedule = true;
			}
			ClearPauseBackupUntil();
			bItem.Checked = true;
			// The item's position is the pause index that SetPauseBackupUntil later uses to
			// restore the check mark.
			int index = this.mMenu.MenuItems.IndexOf(bItem);
			mMSC.SetPauseIndex(index);
			// The resume moment comes from the item's Tag, set by SetHourMenu, through the shell's
			// CalculateResumeTime.
			DateTime pauseUntilTime = mGartelixMain.Shell.CalculateResumeTime((DateTime)bItem.Tag);
			// The resume time is saved in the invariant culture so that ShowPausedUntilTime and
			// mVerifyOption_Click can parse it back.
			string s = pauseUntilTime.ToString(CultureInfo.InvariantCulture);
			mGartelixMain.Shell.SavePauseInfo(mMSC, index, s, bSchedule);
			DBG.INFO("BackupDestinationActivity::PauseBackupUntilTime_Selected() - New Resume time selected = " + s + ", Scheduled = " + bSchedule + " for " + this.mBackupName);
			mGartelixMain.Shell.DoSuspendBackupUntil(mMSC, pauseUntilTime);
			ForceUpdateStatusLabel();
		}


		/// <summary>
		/// Each menu handler passes its own item to PauseBackupUntilTime_Selected, which uses the
		/// item's position and Tag.
		/// </summary>
		private void mCancelPause_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(mCancelPause);
		}
		
		private void m12AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m12AM);
		}
		private void m1AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m1AM);
		}
		private void m2AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m2AM);
		}
		private void m3AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m3AM);
		}
		private void m4AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m4AM);
		}
		private void m5AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m5AM);
		}
		private void m6AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m6AM);
		}
		private void m7AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m7AM);
		}
		private void m8AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m8AM);
		}
		private void m9AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m9AM);
		}
		
		private void m10AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m10AM);
		}
		private void m11AM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m11AM);
		}
		private void m12PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m12PM);
		}
		private void m1PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m1PM);
		}
		private void m2PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m2PM);
		}
		private void m3PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m3PM);
		}
		private void m4PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m4PM);
		}
		private void m5PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m5PM);
		}
		private void m6PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m6PM);
		}
		private void m7PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m7PM);
		}
		private void m8PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m8PM);
		}
		private void m9PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m9PM);
		}
		private void m10PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m10PM);
		}
		private void m11PM_Click(object sender, System.EventArgs e)
		{
			PauseBackupUntilTime_Selected(m11PM);
		}

		/// <summary>
		/// Starts ImageAnimator on the transfer GIF once, when the control loads. Frame changes
		/// then arrive through gif_FrameChanged.
		/// </summary>
		private void BackupDestinationActivityPanel_Load(object sender, System.EventArgs e)
		{
			if (ImageAnimator.CanAnimate(this.mAnimationProgress))
			{
				// Begin the animation only once.
				try
				{
					ImageAnimator.Animate(this.mAnimationProgress, new EventHandler(gif_FrameChanged));
				}
				catch
				{}
			}
		}

	    /// <summary>
	    /// Called by ImageAnimator on its own thread for each frame. It moves the handler to the UI
	    /// thread, advances the frame number with wrap-around, and asks the panel to repaint.
	    /// </summary>
	    private void gif_FrameChanged(object sender, EventArgs e)
		{
			try 
			{
				if (this == null || this.IsDisposed || mTransferAnimationPanel == null)
				{
					return;
				}
				// The handler is re-posted to the UI thread, so mCurrentFrame changes only there.
				if (this.InvokeRequired)
				{ 
					this.BeginInvoke(new EventHandler(gif_FrameChanged), new Object[]{sender, e});
					return;
				}
				mCurrentFrame++;
				// Example: with 12 frames the number runs 0 to 11 and then back to 0. From -1,
				// after hiding, it goes to 0.
				if (mCurrentFrame == mTotalFrameCount)
				{
					mCurrentFrame = 0;
				}
				try
				{
					mTransferAnimationPanel.Invalidate();
				} 
				catch {}
			}
			catch (Exception ex)
			{
				DBG.VERBOSE("BackupDestinationActivityPanel::gif_FrameChanged - Error with transfer animation " + ex.ToString());
			}
		}
		
		/// <summary>
		/// Selects the current frame and draws it only while the animation is marked visible.
		/// </summary>
		private void mTransferAnimationPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(this.IsDisposed || mTransferAnimationPanel == null)
			{
				return;
			}
			Graphics g = e.Graphics;
			try
			{
				// Selecting frame -1 or a number out of range throws. The catch below leaves -1 as
				// it is and steps any other value back by one.
				mAnimationProgress.SelectActiveFrame(FrameDimension.Time, mCurrentFrame);
			}
			catch 
			{
				if (mCurrentFrame > -1)
				{
					mCurrentFrame--;
				}
			}
			if (mDisplayAnimationProgress)
			{
				try 
				{
					g.DrawImage(this.mAnimationProgress, 0, 0);
				}
				catch
				{}
			}					
		}
	}
}
