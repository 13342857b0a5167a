using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using DevComponents.DotNetBar;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
    public class AdvancedFilteringOptionsDlg : Office2007Form
    {
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox1;
        public ButtonX mButton1;
        public ButtonX mButton2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.CheckBox checkBox1;
        private Label label1;
        public int SelectedOption = 0;
        public bool IsRemember = false;

        /// <summary> 
        ///Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Windows Form Designer - do not edit
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedFilteringOptionsDlg));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mButton1 = new ButtonX();
            this.mButton2 = new ButtonX();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = FormStrings.gartelix_share;
            this.pictureBox1.Location = new System.Drawing.Point(303, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(180, 70);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // mButton1
            // 
            this.mButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.mButton1.BackColor = System.Drawing.SystemColors.Control;
            this.mButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mButton1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mButton1.Font = new System.Drawing.Font("Arial", 13.75F);
            this.mButton1.ForeColor = System.Drawing.Color.Black;
            this.mButton1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mButton1.Location = new System.Drawing.Point(196, 217);
            this.mButton1.Name = "mButton1";
            this.mButton1.Size = new System.Drawing.Size(118, 34);
            this.mButton1.TabIndex = 3;
            this.mButton1.Text = "OK";
            this.mButton1.Click += new System.EventHandler(this.mButton1_Click);
            // 
            // mButton2
            // 
            this.mButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.mButton2.BackColor = System.Drawing.SystemColors.Control;
            this.mButton2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mButton2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mButton2.Font = new System.Drawing.Font("Arial", 13.75F);
            this.mButton2.ForeColor = System.Drawing.Color.Black;
            this.mButton2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mButton2.Location = new System.Drawing.Point(328, 217);
            this.mButton2.Name = "mButton2";
            this.mButton2.Size = new System.Drawing.Size(118, 34);
            this.mButton2.TabIndex = 4;
            this.mButton2.Text = "Cancel";
            this.mButton2.Click += new System.EventHandler(this.mButton2_Click);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton1.Location = new System.Drawing.Point(58, 90);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(218, 20);
            this.radioButton1.TabIndex = 5;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Download all photos and videos";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton2.Location = new System.Drawing.Point(58, 116);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(232, 20);
            this.radioButton2.TabIndex = 7;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "I want to choose advanced options";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox1.Location = new System.Drawing.Point(58, 178);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(370, 20);
            this.checkBox1.TabIndex = 8;
            this.checkBox1.Text = "Remember these settings when I join other Sharing Circles";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(325, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 16);
            this.label1.TabIndex = 9;
            this.label1.Text = "( {0} total, {1} )";
            // 
            // AdvancedFilteringOptionsDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(483, 274);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.mButton2);
            this.Controls.Add(this.mButton1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedFilteringOptionsDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Join Options";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public AdvancedFilteringOptionsDlg(ShareSummary shareSummaryInfo)
        {
            InitializeComponent();
            if (shareSummaryInfo != null)
            {
                ulong totalSize = 0;
                ulong.TryParse(shareSummaryInfo.image_size, out totalSize);
                string fileSize = GetFileSize(totalSize);
                label1.Text = string.Format(label1.Text, shareSummaryInfo.image_count, fileSize);
            }else
            {
                string fileSize = GetFileSize(0);
                label1.Text = string.Format(label1.Text, 0, fileSize);
            }
        }

        private string GetFileSize(ulong byteCount)
        {
            string size = "0 Byte";
            if (byteCount >= 1073741824)
                size = String.Format("{0:##.##}", byteCount / 1073741824.0) + " GB";
            else if (byteCount >= 1048576)
                size = String.Format("{0:##.##}", byteCount / 1048576.0) + " MB";
            else if (byteCount >= 1024)
                size = String.Format("{0:##.##}", byteCount / 1024.0) + " KB";
            else if (byteCount > 0 && byteCount < 1024)
                size = byteCount.ToString() + " Bytes";

            return size;
        }

        private void mButton1_Click(object sender, EventArgs e)
        {
            if (radioButton1.Checked)
            {
                SelectedOption = 0;
            }else if (radioButton2.Checked)
            {
                SelectedOption = 1;
            }

            if (checkBox1.Checked)
            {
                IsRemember = true;
            }

            

            if (checkBox1.Checked)
            {
                if (radioButton1.Checked)
                {
                    ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.BMU, "Behavior", "InvitationPopUpDownloadAll", Convert.ToBoolean(true).ToString());
                }

                if (radioButton2.Checked)
                {
                    ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.BMU, "Behavior", "InvitationPopUpFilterDownload", Convert.ToBoolean(true).ToString());
                }
            }
           
            Close();
        }

        private void mButton2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}
