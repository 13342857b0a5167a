/*
 * Shows how much of a space limit is used, as a progress bar with a text label, colouring the bar
 * green, yellow or red by percentage. TipText appears as a tooltip while the mouse is over the bar
 * or the label. Init must run once before updates: it fixes the culture, saves the designer label
 * text as the format template and loads the detailed template from FormStrings.
 * UpdateUsedSpaceStatus then fills the bar and one of the two templates, while
 * UpdatePercentageStatus shows only a number with a percent sign.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using System.Resources;
using System.Globalization;
using System.Threading;

namespace Galvilix.Utility
{
    public class UsageCtrl : System.Windows.Forms.UserControl
    {
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Null until Init builds it from the branding language.
        /// </summary>
        private CultureInfo ci;

        /// <summary>
        /// Becomes true after the first update that completes and is never reset; WasSpaceSet
        /// reports it.
        /// </summary>
        private bool mSpaceSet = false;

        private System.ComponentModel.IContainer components;
        private VistaStyleProgressBar.ProgressBar mUsedSpaceProgressBar;
        private System.Windows.Forms.Label mUsedSpaceLabel;
        private System.Windows.Forms.ToolTip mToolTip;

        /// <summary>
        /// Template taken from the designer label text in Init: {0} is the percentage and {1} the
        /// formatted maximum.
        /// </summary>
        private string mUsedSpaceText = string.Empty;
        /// <summary>
        /// Detailed template: {0} is the formatted used amount, {1} the formatted maximum and {2}
        /// the percentage.
        /// </summary>
        private string mUsedSpacePercentageText = string.Empty;

        private string mTipText = string.Empty;
        public string TipText
        {
            get { return mTipText; }
            set { mTipText = value; }
        }


        public UsageCtrl()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        public void Init()
        {
            // Also sets the thread's UI culture, so the resource string below is read in the
            // branded language.
            Thread.CurrentThread.CurrentUICulture = this.ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);

            // Read before any update overwrites the label, because the template is the designer
            // text itself.
            mUsedSpaceText = mUsedSpaceLabel.Text;
            mUsedSpacePercentageText = resourcesFormStrings.GetString("SpaceUsageActualWithPercentage.Text");
            
            DoBranding();
        }

        private void DoBranding()
        {
            Branding branding = Branding.Instance;

            branding.SetFont(this);
            branding.SetRegularTextColor(mUsedSpaceLabel);
        }


        public void SetTextAlign(ContentAlignment align)
        {
            this.mUsedSpaceLabel.TextAlign = align;
        }

        public bool WasSpaceSet()
        {
            return mSpaceSet;
        }

        public void UpdateUsedSpaceStatus(ulong usedSpace, ulong maxSpace)
        {
            UpdateUsedSpaceStatus(usedSpace, maxSpace, false);
        }

        // usedSpace and maxSpace can be in bytes or percentage
        public void UpdateUsedSpaceStatus(ulong usedSpace, ulong maxSpace, bool showSpaceDetails)
        {
            try
            {
                // ci is null until Init runs, and setting a null culture throws, so an update
                // before Init ends in the empty catch without changing the label.
                Thread.CurrentThread.CurrentUICulture = ci;

                // A zero maximum gives the bar a range of 100.
                mUsedSpaceProgressBar.MaxValue = (maxSpace == 0) ? 100 : maxSpace;
                mUsedSpaceProgressBar.Value = usedSpace;

                // Integer arithmetic truncates, so 749 used of 1000 gives 74.
                int percentageUsed = (int)((usedSpace * 100) / maxSpace);

                if (!showSpaceDetails)
                {
                    mUsedSpaceLabel.Text = string.Format(mUsedSpaceText, percentageUsed, Formatter.Instance.BytesToKBMBGB(maxSpace));
                }
                else
                {
                    mUsedSpaceLabel.Text = string.Format(mUsedSpacePercentageText, Formatter.Instance.BytesToKBMBGB(usedSpace), Formatter.Instance.BytesToKBMBGB(maxSpace), percentageUsed);
                }

                // Thresholds are 90 and above red, 75 to 89 yellow, and below 75 green; for
                // example, 45 of 50 gives 90, which is red.
                if (percentageUsed >= 90)
                {
                     mUsedSpaceProgressBar.EndColor = Color.Red;
                }
                else if (percentageUsed >= 75)
                {
                    mUsedSpaceProgressBar.EndColor = Color.Yellow;
                }
                else
                {
                    mUsedSpaceProgressBar.EndColor = Color.Green;
                }

                mUsedSpaceProgressBar.Refresh();

                // Reached only when every step above succeeded; any exception leaves through the
                // empty catch with this flag unchanged.
                mSpaceSet = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets only the bar and a plain percent label; it keeps the bar colour and does not touch
        /// mSpaceSet.
        /// </summary>
        public void UpdatePercentageStatus(ulong pct, ulong maxValue)
        {
            mUsedSpaceProgressBar.MaxValue = (maxValue == 0) ? 100 : maxValue;
            mUsedSpaceProgressBar.Value = pct;

            // Shows pct as given, for example 42%, without scaling it by maxValue.
            mUsedSpaceLabel.Text = string.Format("{0}%", pct);
            mUsedSpaceProgressBar.Refresh();
        }

        private void mUsedSpaceProgressBar_MouseHover(object sender, System.EventArgs e)
        {
            // The tooltip text is read on each hover, so later changes to TipText take effect;
            // leaving the control clears it.
            mToolTip.SetToolTip(mUsedSpaceProgressBar, mTipText);
        }

        private void mUsedSpaceProgressBar_MouseLeave(object sender, System.EventArgs e)
        {
            mToolTip.SetToolTip(mUsedSpaceProgressBar, string.Empty);
        }

        private void mUsedSpaceLabel_MouseHover(object sender, System.EventArgs e)
        {
            mToolTip.SetToolTip(mUsedSpaceLabel, mTipText);
        }

        private void mUsedSpaceLabel_MouseLeave(object sender, System.EventArgs e)
        {
            mToolTip.SetToolTip(mUsedSpaceLabel, string.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The bar starts at 0 of 100 in green; the tooltip shows without delay and hides after 3
        /// seconds.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsageCtrl));
            this.mUsedSpaceLabel = new System.Windows.Forms.Label();
            this.mUsedSpaceProgressBar = new VistaStyleProgressBar.ProgressBar();
            this.mToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // mUsedSpaceLabel
            // 
            resources.ApplyResources(this.mUsedSpaceLabel, "mUsedSpaceLabel");
            this.mUsedSpaceLabel.Name = "mUsedSpaceLabel";
            this.mUsedSpaceLabel.MouseLeave += new System.EventHandler(this.mUsedSpaceLabel_MouseLeave);
            this.mUsedSpaceLabel.MouseHover += new System.EventHandler(this.mUsedSpaceLabel_MouseHover);
            // 
            // mUsedSpaceProgressBar
            // 
            resources.ApplyResources(this.mUsedSpaceProgressBar, "mUsedSpaceProgressBar");
            this.mUsedSpaceProgressBar.BackColor = System.Drawing.Color.Transparent;
            this.mUsedSpaceProgressBar.BackgroundColor = System.Drawing.Color.LightGray;
            this.mUsedSpaceProgressBar.MaxValue = ((ulong)(100ul));
            this.mUsedSpaceProgressBar.MinValue = ((ulong)(0ul));
            this.mUsedSpaceProgressBar.Name = "mUsedSpaceProgressBar";
            this.mUsedSpaceProgressBar.StartColor = System.Drawing.Color.Green;
            this.mUsedSpaceProgressBar.Value = ((ulong)(0ul));
            this.mUsedSpaceProgressBar.MouseLeave += new System.EventHandler(this.mUsedSpaceProgressBar_MouseLeave);
            this.mUsedSpaceProgressBar.MouseHover += new System.EventHandler(this.mUsedSpaceProgressBar_MouseHover);
            // 
            // mToolTip
            // 
            this.mToolTip.AutomaticDelay = 0;
            this.mToolTip.AutoPopDelay = 3000;
            this.mToolTip.InitialDelay = 0;
            this.mToolTip.ReshowDelay = 0;
            // 
            // UsageCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mUsedSpaceLabel);
            this.Controls.Add(this.mUsedSpaceProgressBar);
            this.Name = "UsageCtrl";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
