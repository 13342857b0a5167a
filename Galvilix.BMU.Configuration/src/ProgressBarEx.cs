/*
 * Places a transparent, auto-sized status label over a standard progress bar inside a user
 * control, so text can read on top of the bar. The constructor only runs the designer setup, which
 * puts the bar at the control's origin at the control's own 253 by 20 size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// Progress bar with a status label drawn over it.
    /// </summary>
    public class ProgressBarEx : UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Fills the whole control.
        /// </summary>
        private System.Windows.Forms.ProgressBar mProgressBar;
        /// <summary>
        /// Added to Controls before the bar, which puts it in front in z-order; its transparent
        /// background lets the bar show around the text.
        /// </summary>
        private System.Windows.Forms.Label mStatusLabel;

        public ProgressBarEx()
        {
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a disposing call releases the designer's components; base.Dispose runs in both
            // cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mProgressBar = new System.Windows.Forms.ProgressBar();
            this.mStatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mProgressBar
            // 
            this.mProgressBar.Location = new System.Drawing.Point(0, 0);
            this.mProgressBar.Margin = new System.Windows.Forms.Padding(0);
            this.mProgressBar.Name = "mProgressBar";
            this.mProgressBar.Size = new System.Drawing.Size(253, 20);
            this.mProgressBar.TabIndex = 0;
            // 
            // mStatusLabel
            // 
            this.mStatusLabel.AutoSize = true;
            this.mStatusLabel.BackColor = System.Drawing.Color.Transparent;
            this.mStatusLabel.ForeColor = System.Drawing.Color.Black;
            this.mStatusLabel.Location = new System.Drawing.Point(5, 4);
            this.mStatusLabel.Name = "mStatusLabel";
            this.mStatusLabel.Size = new System.Drawing.Size(0, 13);
            this.mStatusLabel.TabIndex = 1;
            // 
            // ProgressBarEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mStatusLabel);
            this.Controls.Add(this.mProgressBar);
            this.Name = "ProgressBarEx";
            this.Size = new System.Drawing.Size(253, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
