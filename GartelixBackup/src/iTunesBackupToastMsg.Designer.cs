namespace Galvilix.BMU.Tools
{
  partial class iTunesBackupToastMsg
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    public System.Windows.Forms.PictureBox PicBox;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iTunesBackupToastMsg));
      this.PicBox = new System.Windows.Forms.PictureBox();
      this.mShowAtStartUpCheckBox = new System.Windows.Forms.CheckBox();
      this.mBoldLabel = new System.Windows.Forms.Label();
      this.mDescLabel = new System.Windows.Forms.Label();
      this.mBackupOnlineBtn = new Galvilix.Utility.CustomButton();
      this.mNote = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.PicBox)).BeginInit();
      this.SuspendLayout();
      // 
      // PicBox
      // 
      resources.ApplyResources(this.PicBox, "PicBox");
      this.PicBox.Name = "PicBox";
      this.PicBox.TabStop = false;
      // 
      // mShowAtStartUpCheckBox
      // 
      this.mShowAtStartUpCheckBox.Checked = true;
      this.mShowAtStartUpCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
      resources.ApplyResources(this.mShowAtStartUpCheckBox, "mShowAtStartUpCheckBox");
      this.mShowAtStartUpCheckBox.Name = "mShowAtStartUpCheckBox";
      this.mShowAtStartUpCheckBox.UseVisualStyleBackColor = true;
      // 
      // mBoldLabel
      // 
      this.mBoldLabel.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.mBoldLabel, "mBoldLabel");
      this.mBoldLabel.Name = "mBoldLabel";
      // 
      // mDescLabel
      // 
      resources.ApplyResources(this.mDescLabel, "mDescLabel");
      this.mDescLabel.Name = "mDescLabel";
      // 
      // mBackupOnlineBtn
      // 
      this.mBackupOnlineBtn.BackColor = System.Drawing.Color.Transparent;
      this.mBackupOnlineBtn.ClickImage = ((System.Drawing.Image)(resources.GetObject("mBackupOnlineBtn.ClickImage")));
      this.mBackupOnlineBtn.CornerRadius = 0;
      this.mBackupOnlineBtn.Cursor = System.Windows.Forms.Cursors.Hand;
      this.mBackupOnlineBtn.DisableImage = ((System.Drawing.Image)(resources.GetObject("mBackupOnlineBtn.DisableImage")));
      resources.ApplyResources(this.mBackupOnlineBtn, "mBackupOnlineBtn");
      this.mBackupOnlineBtn.ForeColor = System.Drawing.Color.Black;
      this.mBackupOnlineBtn.HoverImage = ((System.Drawing.Image)(resources.GetObject("mBackupOnlineBtn.HoverImage")));
      this.mBackupOnlineBtn.Name = "mBackupOnlineBtn";
      this.mBackupOnlineBtn.NormalImage = ((System.Drawing.Image)(resources.GetObject("mBackupOnlineBtn.NormalImage")));
      this.mBackupOnlineBtn.ShieldIcon = false;
      this.mBackupOnlineBtn.Click += new System.EventHandler(this.mBackupOnlineBtn_Click);
      // 
      // mNote
      // 
      resources.ApplyResources(this.mNote, "mNote");
      this.mNote.Name = "mNote";
      // 
      // iTunesBackupToastMsg
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.mNote);
      this.Controls.Add(this.mBackupOnlineBtn);
      this.Controls.Add(this.mDescLabel);
      this.Controls.Add(this.mBoldLabel);
      this.Controls.Add(this.mShowAtStartUpCheckBox);
      this.Controls.Add(this.PicBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "iTunesBackupToastMsg";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.TopMost = true;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.iTunesBackupToastMsg_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.PicBox)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
    private System.Windows.Forms.CheckBox mShowAtStartUpCheckBox;
    private System.Windows.Forms.Label mBoldLabel;
    private System.Windows.Forms.Label mDescLabel;
    private Galvilix.Utility.CustomButton mBackupOnlineBtn;
    private System.Windows.Forms.Label mNote;
  }
}
