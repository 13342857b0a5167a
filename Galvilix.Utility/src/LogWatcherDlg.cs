/*
 * Shows a live tail of a log file in a dialog and lets the user pick the global debug trace level.
 * Starting, on form load or with the Start button, creates a Tail for the file if it exists,
 * subscribes to its MoreData event and swaps which of Start and Stop is enabled. Stopping, closing
 * and disposing stop the current Tail. Each MoreData chunk is appended to the text box after the
 * oldest characters are trimmed, so the box stays within the limit set in the numeric control. The
 * two radio buttons read DBG.Level at construction and write it back whenever their check state
 * changes.
 */
namespace Galvilix.Utility
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Diagnostics;
    using System.IO;

	public class LogWatcherDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Null until the first start that finds the file. After Stop it still holds the stopped
		/// Tail, which a later start replaces with a new one.
		/// </summary>
		private Tail myTail;
		/// <summary>
		/// Stays null with the parameterless constructor. File.Exists then returns false, so
		/// tailing never starts.
		/// </summary>
		private string mFileToWatch;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox tailFileContentsTextbox;
		private System.Windows.Forms.Button clearButton;
		/// <summary>
		/// Steps by 500. The constructors raise its Maximum to the text box's MaxLength, and its
		/// Value is the trimming limit that myTail_MoreData reads for every chunk.
		/// </summary>
		private System.Windows.Forms.NumericUpDown maxCharsNumericUpDown;
		private System.Windows.Forms.Label maxCharsLabel;
		private System.Windows.Forms.Button startTailButton;
		private System.Windows.Forms.Button stopTailButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.RadioButton mInfoRadioButton;
        private System.Windows.Forms.RadioButton mVerboseRadioButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label mLogFileLabel;
        private System.Windows.Forms.Label label1;

		/// <summary>
		/// Does not call Init or set a file, so both level buttons start unchecked and the label
		/// keeps its designer text.
		/// </summary>
		public LogWatcherDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// 
			// Set the maximum value for the TextBox.MaxLength and then
			// the NumericUpDown limit to TextBox.MaxLength
			//
			this.maxCharsNumericUpDown.Value = this.maxCharsNumericUpDown.Maximum = this.tailFileContentsTextbox.MaxLength;
		}


        public LogWatcherDlg(string fileToWatch)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

			// Checking a radio button raises its CheckedChanged, which writes the same level back
			// to DBG.
			Init();
			
			this.mLogFileLabel.Text = mFileToWatch = fileToWatch;

            // 
            // Set the maximum value for the TextBox.MaxLength and then
            // the NumericUpDown limit to TextBox.MaxLength
            //
            this.maxCharsNumericUpDown.Value = this.maxCharsNumericUpDown.Maximum = this.tailFileContentsTextbox.MaxLength;			

        }

        /// <summary>
        /// When DBG.Level is neither Info nor Verbose, both buttons stay unchecked and DBG is left
        /// unchanged.
        /// </summary>
        void Init()
        {
            if (DBG.Level == TraceLevel.Info)
            {
                this.mInfoRadioButton.Checked = true;
            }
            if (DBG.Level == TraceLevel.Verbose)
            {
                this.mVerboseRadioButton.Checked = true;
            }
        }

		private void startTailButton_Click(object sender, System.EventArgs e)
		{
            DoStart();
		}

        /// <summary>
        /// A missing file is ignored without any message: no Tail is created and the Start button
        /// stays enabled.
        /// </summary>
        void DoStart()
        {
            //
            // Make sure that the file we are going to watch exists.
            //
            if ( File.Exists(mFileToWatch) )
            {
                myTail = new Tail(mFileToWatch);
                // Start is disabled while tailing, so only one Tail is subscribed at a time.
                myTail.MoreData += new Tail.MoreDataHandler(this.myTail_MoreData);
                myTail.Start();
                this.stopTailButton.Enabled = true;
                this.startTailButton.Enabled = false;				
            }			
        }

        /// <summary>
        /// Re-enables Start even when no Tail was ever created, and may call Stop on a Tail that is
        /// already stopped.
        /// </summary>
        void DoStop()
        {
            if (this.myTail != null)
                this.myTail.Stop();

            this.stopTailButton.Enabled = false;
            this.startTailButton.Enabled = true;
        }

		private void stopTailButton_Click(object sender, System.EventArgs e)
		{
			DoStop();
		}

		/// <summary>
		/// Trims the oldest characters so that the box never holds more than the chosen maximum.
		/// Whether the handler runs on the UI thread depends on Tail.
		/// </summary>
		private void myTail_MoreData(object tailObject, string newData)
		{
			//
			// Only show up to the last this.maxCharsNumericUpDown accounting for what
			// already exists in the tailFileContentsTextbox.
			// 
			int max = (int) this.maxCharsNumericUpDown.Value;

			// We do not want to display more characters than we are allowing, so see if any of the data is
			// going to be dropped.  If so, we don't need to add to the TextBox.
			if(newData.Length > max)
				newData = newData.Remove(0, newData.Length - max);

			// Oversized new data is cut to its last max characters first, so that the Remove below
			// never asks for more than the box holds. For example, with max 1000, 900 shown and
			// 1500 arriving, the data drops to 1000 and all 900 old characters go. With 300
			// arriving instead, 1200 - 1000 = 200 old characters are removed.
			int amountOfCharsToAdd = this.tailFileContentsTextbox.Text.Length + newData.Length;
			// With max 0, newData is first cut to nothing and then every shown character is
			// removed, so the box ends up empty.
			if(amountOfCharsToAdd > max)
				this.tailFileContentsTextbox.Text = this.tailFileContentsTextbox.Text.Remove(0, amountOfCharsToAdd - max);
			
			// Add the new data
			this.tailFileContentsTextbox.AppendText(newData);
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			this.tailFileContentsTextbox.Clear();
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
            // Stopping first keeps MoreData from writing into a closed form.
            DoStop();
			this.Close();
		}

        private void mInfoRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            // Runs on every check-state change, including when the button is unchecked.
            DBG.Level = TraceLevel.Info;
        }

        private void mVerboseRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            DBG.Level = TraceLevel.Verbose;
        }

        /// <summary>
        /// Tailing begins as soon as the form loads if the file exists, without the user pressing
        /// Start.
        /// </summary>
        private void LogWatcherDlg_Load(object sender, System.EventArgs e)
        {
            DoStart();
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (myTail != null)
				{
					// Removing the handler before Stop means the Tail no longer holds a delegate
					// into this form after disposal.
					myTail.MoreData -= new Tail.MoreDataHandler(this.myTail_MoreData);
					myTail.Stop();
				}
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tailFileContentsTextbox = new System.Windows.Forms.TextBox();
            this.clearButton = new System.Windows.Forms.Button();
            this.maxCharsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxCharsLabel = new System.Windows.Forms.Label();
            this.startTailButton = new System.Windows.Forms.Button();
            this.stopTailButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.mInfoRadioButton = new System.Windows.Forms.RadioButton();
            this.mVerboseRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.mLogFileLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.maxCharsNumericUpDown)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tailFileContentsTextbox
            // 
            this.tailFileContentsTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tailFileContentsTextbox.Location = new System.Drawing.Point(12, 77);
            this.tailFileContentsTextbox.Multiline = true;
            this.tailFileContentsTextbox.Name = "tailFileContentsTextbox";
            this.tailFileContentsTextbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tailFileContentsTextbox.Size = new System.Drawing.Size(560, 296);
            this.tailFileContentsTextbox.TabIndex = 9;
            // 
            // clearButton
            // 
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.clearButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.clearButton.Location = new System.Drawing.Point(196, 421);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(48, 24);
            this.clearButton.TabIndex = 18;
            this.clearButton.Text = "Clear";
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // maxCharsNumericUpDown
            // 
            this.maxCharsNumericUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.maxCharsNumericUpDown.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.maxCharsNumericUpDown.Location = new System.Drawing.Point(124, 423);
            this.maxCharsNumericUpDown.Name = "maxCharsNumericUpDown";
            this.maxCharsNumericUpDown.Size = new System.Drawing.Size(64, 20);
            this.maxCharsNumericUpDown.TabIndex = 17;
            // 
            // maxCharsLabel
            // 
            this.maxCharsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.maxCharsLabel.Location = new System.Drawing.Point(12, 421);
            this.maxCharsLabel.Name = "maxCharsLabel";
            this.maxCharsLabel.Size = new System.Drawing.Size(112, 24);
            this.maxCharsLabel.TabIndex = 16;
            this.maxCharsLabel.Text = "Maximum characters:";
            // 
            // startTailButton
            // 
            this.startTailButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.startTailButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.startTailButton.Location = new System.Drawing.Point(57, 25);
            this.startTailButton.Name = "startTailButton";
            this.startTailButton.Size = new System.Drawing.Size(56, 23);
            this.startTailButton.TabIndex = 15;
            this.startTailButton.Text = "Start";
            this.startTailButton.Click += new System.EventHandler(this.startTailButton_Click);
            // 
            // stopTailButton
            // 
            this.stopTailButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.stopTailButton.Enabled = false;
            this.stopTailButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.stopTailButton.Location = new System.Drawing.Point(121, 25);
            this.stopTailButton.Name = "stopTailButton";
            this.stopTailButton.Size = new System.Drawing.Size(56, 23);
            this.stopTailButton.TabIndex = 14;
            this.stopTailButton.Text = "Stop";
            this.stopTailButton.Click += new System.EventHandler(this.stopTailButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.closeButton.Location = new System.Drawing.Point(501, 422);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(56, 23);
            this.closeButton.TabIndex = 19;
            this.closeButton.Text = "Close";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // mInfoRadioButton
            // 
            this.mInfoRadioButton.AutoSize = true;
            this.mInfoRadioButton.Location = new System.Drawing.Point(27, 19);
            this.mInfoRadioButton.Name = "mInfoRadioButton";
            this.mInfoRadioButton.Size = new System.Drawing.Size(43, 17);
            this.mInfoRadioButton.TabIndex = 20;
            this.mInfoRadioButton.TabStop = true;
            this.mInfoRadioButton.Text = "Info";
            this.mInfoRadioButton.UseVisualStyleBackColor = true;
            this.mInfoRadioButton.CheckedChanged += new System.EventHandler(this.mInfoRadioButton_CheckedChanged);
            // 
            // mVerboseRadioButton
            // 
            this.mVerboseRadioButton.AutoSize = true;
            this.mVerboseRadioButton.Location = new System.Drawing.Point(91, 19);
            this.mVerboseRadioButton.Name = "mVerboseRadioButton";
            this.mVerboseRadioButton.Size = new System.Drawing.Size(64, 17);
            this.mVerboseRadioButton.TabIndex = 21;
            this.mVerboseRadioButton.TabStop = true;
            this.mVerboseRadioButton.Text = "Verbose";
            this.mVerboseRadioButton.UseVisualStyleBackColor = true;
            this.mVerboseRadioButton.CheckedChanged += new System.EventHandler(this.mVerboseRadioButton_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.mVerboseRadioButton);
            this.groupBox1.Controls.Add(this.mInfoRadioButton);
            this.groupBox1.Location = new System.Drawing.Point(245, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(175, 44);
            this.groupBox1.TabIndex = 23;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Debug Log Level";
            // 
            // mLogFileLabel
            // 
            this.mLogFileLabel.Location = new System.Drawing.Point(12, 376);
            this.mLogFileLabel.Name = "mLogFileLabel";
            this.mLogFileLabel.Size = new System.Drawing.Size(559, 42);
            this.mLogFileLabel.TabIndex = 24;
            this.mLogFileLabel.Text = "log file go here";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 58);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 13);
            this.label1.TabIndex = 25;
            this.label1.Text = "Log Messages:";
            // 
            // LogWatcherDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(596, 457);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mLogFileLabel);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.maxCharsNumericUpDown);
            this.Controls.Add(this.maxCharsLabel);
            this.Controls.Add(this.startTailButton);
            this.Controls.Add(this.stopTailButton);
            this.Controls.Add(this.tailFileContentsTextbox);
            this.Controls.Add(this.groupBox1);
            this.Name = "LogWatcherDlg";
            this.Text = "Log File";
            this.Load += new System.EventHandler(this.LogWatcherDlg_Load);
            ((System.ComponentModel.ISupportInitialize)(this.maxCharsNumericUpDown)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		} // InitializeComponent

        #endregion
    }
}
