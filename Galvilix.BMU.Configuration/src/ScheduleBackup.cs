/*
 * Wizard page where the user picks an hour of the day for a scheduled backup. It saves that choice
 * into the provider instance settings kept in the wizard frame's Tag hashtable, and then moves on
 * to the next page. On load it reads the current task, rebuilds the hour list as culture-formatted
 * times, and reselects any previously saved hour. On Next it checks that an hour is selected,
 * works out the next time that hour occurs, and writes the schedule values. It then picks the
 * following page from the original task, destination type, build type and product type.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.ServiceProcess;

using XMLSettings;
using DevComponents.DotNetBar;
using Microsoft.Win32;
using Microsoft.Windows.Forms.Navigation;
using Microsoft.VistaInterop.ShellObj;
using Microsoft.VistaInterop.ShellAPI;

using Galvilix.EvriMex.Providers;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
    public class ScheduleBackup : Microsoft.Windows.Forms.Navigation.Page
    {
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private DevComponents.DotNetBar.PanelEx panelEx1;
        private Label mSelectTimeLabel;
        private Label mDescLabel;
        private ComboBox mHourComboBox;
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ScheduleBackup()
        {
            // The culture is set before InitializeComponent so that the ComponentResourceManager
            // used there loads strings for the configured UI culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Runs after InitializeComponent because it sets the image on panelEx1, which only
            // exists once the designer code has created it.
            this.DoBranding();
            this.mTitle = resourcesFormStrings.GetString("SelectBackupTime.Text");
            mIsLastPage = false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduleBackup));
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.mHourComboBox = new System.Windows.Forms.ComboBox();
            this.mSelectTimeLabel = new System.Windows.Forms.Label();
            this.mDescLabel = new System.Windows.Forms.Label();
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.panelEx2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelEx2
            // 
            this.panelEx2.Controls.Add(this.mHourComboBox);
            this.panelEx2.Controls.Add(this.mSelectTimeLabel);
            this.panelEx2.Controls.Add(this.mDescLabel);
            resources.ApplyResources(this.panelEx2, "panelEx2");
            this.panelEx2.Name = "panelEx2";
            this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
            this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // mHourComboBox
            // 
            this.mHourComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mHourComboBox.FormattingEnabled = true;
            this.mHourComboBox.Items.AddRange(new object[] {
            resources.GetString("mHourComboBox.Items"),
            resources.GetString("mHourComboBox.Items1"),
            resources.GetString("mHourComboBox.Items2"),
            resources.GetString("mHourComboBox.Items3"),
            resources.GetString("mHourComboBox.Items4"),
            resources.GetString("mHourComboBox.Items5"),
            resources.GetString("mHourComboBox.Items6"),
            resources.GetString("mHourComboBox.Items7"),
            resources.GetString("mHourComboBox.Items8"),
            resources.GetString("mHourComboBox.Items9"),
            resources.GetString("mHourComboBox.Items10"),
            resources.GetString("mHourComboBox.Items11"),
            resources.GetString("mHourComboBox.Items12"),
            resources.GetString("mHourComboBox.Items13"),
            resources.GetString("mHourComboBox.Items14"),
            resources.GetString("mHourComboBox.Items15"),
            resources.GetString("mHourComboBox.Items16"),
            resources.GetString("mHourComboBox.Items17"),
            resources.GetString("mHourComboBox.Items18"),
            resources.GetString("mHourComboBox.Items19"),
            resources.GetString("mHourComboBox.Items20"),
            resources.GetString("mHourComboBox.Items21"),
            resources.GetString("mHourComboBox.Items22"),
            resources.GetString("mHourComboBox.Items23")});
            resources.ApplyResources(this.mHourComboBox, "mHourComboBox");
            this.mHourComboBox.Name = "mHourComboBox";
            // 
            // mSelectTimeLabel
            // 
            resources.ApplyResources(this.mSelectTimeLabel, "mSelectTimeLabel");
            this.mSelectTimeLabel.Name = "mSelectTimeLabel";
            // 
            // mDescLabel
            // 
            resources.ApplyResources(this.mDescLabel, "mDescLabel");
            this.mDescLabel.Name = "mDescLabel";
            // 
            // panelEx1
            // 
            this.panelEx1.CanvasColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.Alpha = ((byte)(150));
            this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackColor2.Alpha = ((byte)(150));
            this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx1.Style.GradientAngle = 90;
            // 
            // ScheduleBackup
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.panelEx2);
            resources.ApplyResources(this, "$this");
            this.Name = "ScheduleBackup";
            this.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.Load += new System.EventHandler(this.ScheduleBackup_Load);
            this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.ScheduleBackup_PageEnter);
            this.panelEx2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Applies the shared font and background, then chooses the left panel image: Sync products
        /// get a sync-specific image from FormStrings, and every other product gets the default
        /// panel image.
        /// </summary>
        private void DoBranding()
        {
            Branding oBranding = Branding.Instance;
            oBranding.SetFont(this);
            oBranding.SetWindowBackground(this);
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                Bitmap imgLeftPanel = (Bitmap)resourcesFormStrings.GetObject("AutoSyncLeftPanel.Image");
                oBranding.SetPanelImage(this.panelEx1, Branding.ImageType.LeftPanelSync, imgLeftPanel);
            }
            else
            {
                oBranding.SetPanelImage(this.panelEx1);
            }
        }

        /// <summary>
        /// The frame's Tag hashtable carries wizard state between pages. Only the
        /// EmailPhotosToPhotoShare task turns this into the final page with a Done button.
        /// SetHourList must run before CheckScheduledTime, because clearing the items would drop
        /// any selection made first.
        /// </summary>
        private void ScheduleBackup_Load(object sender, System.EventArgs e)
        {
            Hashtable frameData = (Hashtable)this.Frame.Tag;
            RuleTask task = (RuleTask)frameData["task"];
            if (task == RuleTask.EmailPhotosToPhotoShare)
            {
                this.mIsLastPage = true;
                this.mButton2Text = resourcesFormStrings.GetString("Done.Text");
            }
            else
            {
                this.mIsLastPage = false;
            }
            SetHourList();
            CheckScheduledTime();
        }

        /// <summary>
        /// Marks this page as step 2 in the parent wizard each time the page is entered.
        /// </summary>
        private void ScheduleBackup_PageEnter(object sender, PageEventArgs e)
        {
            ConfigWizard wizard = this.ParentForm as ConfigWizard;
            wizard.SetStepNumber(2);
        }

        /// <summary>
        /// Returning false keeps the wizard on this page; returning true follows the Go call made
        /// for the chosen next page.
        /// </summary>
        public override bool GoNextPage()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");
            
            Hashtable frameData = (Hashtable)this.Frame.Tag;

            // Validation
            if (this.mHourComboBox.SelectedItem == null)
            {
                MessageBox.Show(this.Parent, resourcesFormStrings.GetString("SelectBackupTimeMsg.Text"), resourcesFormStrings.GetString("SelectBackupTimeCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            // Execute the 'Next' button
            int sIndex = this.mHourComboBox.SelectedIndex + 1;
            // The combo text was produced with the "t" format in the same culture, so ParseExact
            // in CalculateResumeTime can read it back.
            string scheduleDT = CalculateResumeTime(this.mHourComboBox.Text);

            XMLSettings.Settings settings = (XMLSettings.Settings)frameData["provider_instance_settings"];

            settings.SaveSettingStr("Instance", "BackupFromNAS", "True");

            // For scheduled backup
            settings.SaveSettingStr("Instance", "ScheduledBackup", "True");
            settings.SaveSettingInt("Instance", "PauseIndex", sIndex);
            settings.SaveSettingStr("Instance", "PauseUntilTime", scheduleDT);

            // The routing uses "original_task", not the "task" key read on load. Email photo jobs
            // go to a confirm page chosen by destination, build type, then product type. Restore
            // goes to its own confirm page, and everything else goes to naming the job.
            RuleTask origTask = (RuleTask)frameData["original_task"];
            if (origTask == RuleTask.EmailPhotos)
            {
                string buildType = (string)frameData["build_type"];
                DestinationType destType = (DestinationType)frameData["destinationType"];
                if (destType == DestinationType.PhotoShare)
                {
                    Go(typeof(PhotoConfirm));
                }
                else if (buildType == "iextend" || buildType == "iExtend_avanquest")
                {
                    Go(typeof(iExtendConfirm));
                }
                else
                {
                    if (ConfigManager.Instance.ProductType == "Sync")
                    {
                        Go(typeof(ConfirmSync));
                    }
                    else
                    {
                        Go(typeof(Confirm));
                    }
                }
            }
            else if (origTask == RuleTask.Restore)
            {
                Go(typeof(ReattachRestoreConfirm));
            }
            else
            {
                Go(typeof(NameBackupJob));
            }
            return true;
        }
        /// <summary>
        /// Replaces the designer items with the same number of hourly times, starting at today's
        /// midnight and formatted in the configured culture's short time pattern. With 24 items
        /// this gives 00:00 to 23:00 in en-GB, or 12:00 AM to 11:00 PM in en-US. An empty list is
        /// left as it is.
        /// </summary>
        private void SetHourList()
        {
            DateTime current = System.DateTime.Now;
            DateTime updatedTime = new DateTime(current.Year, current.Month, current.Day, 0, 0, 0, 0);

            CultureInfo oCulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

            ComboBox.ObjectCollection rgCollection = this.mHourComboBox.Items;
            string sHour;
            ArrayList rgArrayList = new ArrayList();
            for (int i = 0; i < rgCollection.Count; i++)
            {
                sHour = updatedTime.ToString("t", oCulture);
                rgArrayList.Add(sHour);
                updatedTime = updatedTime.AddHours(1);
            }
            if (rgArrayList.Count > 0)
            {
                rgCollection.Clear();
                rgCollection.AddRange(rgArrayList.ToArray());
            }
        }

        /// <summary>
        /// Restores the saved choice by turning the 1-based PauseIndex back into a list index. A
        /// stored 5 selects index 4, while the default 0 gives -1 and leaves nothing selected.
        /// </summary>
        private void CheckScheduledTime()
        {
            Hashtable frameData = (Hashtable)this.Frame.Tag;
            XMLSettings.Settings settings = (XMLSettings.Settings)frameData["provider_instance_settings"];
            int sCheckPt = settings.GetSettingInt("Instance", "PauseIndex", 0) - 1;
            if (sCheckPt > -1)
            {
                this.mHourComboBox.SelectedIndex = sCheckPt;
            }
        }

        /// <summary>
        /// Places the chosen hour on today's date and adds days until it is not before now. For
        /// example, at 14:30 a choice of 09:00 moves to 09:00 tomorrow, while 18:00 stays today. A
        /// time equal to now is kept as it is.
        /// </summary>
        private string CalculateResumeTime(string sHour)
        {
            DateTime current = System.DateTime.Now;
            CultureInfo oCulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            DateTime srcTime = DateTime.ParseExact(sHour, "t", oCulture);
            DateTime updatedTime = new DateTime(current.Year, current.Month, current.Day, srcTime.Hour, srcTime.Minute, srcTime.Second, srcTime.Millisecond);

            for (; updatedTime.CompareTo(current) < 0; )
            {
                updatedTime = updatedTime.AddDays(1);
            }
            // The result is written in the culture's "G" pattern, meaning short date plus long
            // time.
            return updatedTime.ToString("G", oCulture);
        }
    }
}
