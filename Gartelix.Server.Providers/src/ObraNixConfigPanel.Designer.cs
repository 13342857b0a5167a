namespace Gartelix.Server.Providers {

    partial class ObraNixConfigPanel {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }


        private DevComponents.DotNetBar.ButtonX mLeftQuickSelectButtonX1;
        private DevComponents.DotNetBar.ButtonItem mMyDocumentButtonItem;
        private DevComponents.DotNetBar.ButtonItem mMyPicturesButtonItem;
        private DevComponents.DotNetBar.ButtonItem mMyMusicButtonItem;
        private DevComponents.DotNetBar.ButtonItem mMyVideoButtonItem;
        private DevComponents.DotNetBar.ButtonItem mMyBrowseButtonItem;

        private System.Windows.Forms.Label mieRightLabel;
        private System.Windows.Forms.Label mieLeftLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.TextBox mLeftFolderTextBox;
        private System.Windows.Forms.TextBox mServerTextBox;
        private System.Windows.Forms.Label label3;
        
        private System.Windows.Forms.TextBox mDirectoryTextBox;
        private System.Windows.Forms.TextBox mPasswordTextBox;
        private System.Windows.Forms.TextBox mUserNameTextBox;
        private System.Windows.Forms.CheckBox mSecureDataCheckBox;
        private System.Windows.Forms.CheckBox mSecureLoginCheckBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        
        private Vista.Api.FolderBrowserDialog mFolderBrowserDialog;
        private System.Windows.Forms.Label mLeftDescriptionLabel;
       

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObraNixConfigPanel));
            this.mLeftQuickSelectButtonX1 = new DevComponents.DotNetBar.ButtonX();
            this.mMyDocumentButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyPicturesButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyMusicButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyVideoButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyBrowseButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mieRightLabel = new System.Windows.Forms.Label();
            this.mieLeftLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.mLeftFolderTextBox = new System.Windows.Forms.TextBox();
            this.mServerTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.mDirectoryTextBox = new System.Windows.Forms.TextBox();
            this.mPasswordTextBox = new System.Windows.Forms.TextBox();
            this.mUserNameTextBox = new System.Windows.Forms.TextBox();
            this.mSecureDataCheckBox = new System.Windows.Forms.CheckBox();
            this.mSecureLoginCheckBox = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.mFolderBrowserDialog = new Vista.Api.FolderBrowserDialog();
            this.mLeftDescriptionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // mLeftQuickSelectButtonX1
            // 
            this.mLeftQuickSelectButtonX1.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.mLeftQuickSelectButtonX1.CustomColorName = "CustomMenuColors";
            resources.ApplyResources(this.mLeftQuickSelectButtonX1, "mLeftQuickSelectButtonX1");
            this.mLeftQuickSelectButtonX1.Name = "mLeftQuickSelectButtonX1";
            this.mLeftQuickSelectButtonX1.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mMyDocumentButtonItem,
            this.mMyPicturesButtonItem,
            this.mMyMusicButtonItem,
            this.mMyVideoButtonItem,
            this.mMyBrowseButtonItem});
            // 
            // mMyDocumentButtonItem
            // 
            this.mMyDocumentButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyDocumentButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyDocumentButtonItem.Icon")));
            this.mMyDocumentButtonItem.Name = "mMyDocumentButtonItem";
            resources.ApplyResources(this.mMyDocumentButtonItem, "mMyDocumentButtonItem");
            this.mMyDocumentButtonItem.Click += new System.EventHandler(this.mMyDocumentButtonItem_Click);
            // 
            // mMyPicturesButtonItem
            // 
            this.mMyPicturesButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyPicturesButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyPicturesButtonItem.Icon")));
            this.mMyPicturesButtonItem.Name = "mMyPicturesButtonItem";
            resources.ApplyResources(this.mMyPicturesButtonItem, "mMyPicturesButtonItem");
            this.mMyPicturesButtonItem.Click += new System.EventHandler(this.mMyPicturesButtonItem_Click);
            // 
            // mMyMusicButtonItem
            // 
            this.mMyMusicButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyMusicButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyMusicButtonItem.Icon")));
            this.mMyMusicButtonItem.Name = "mMyMusicButtonItem";
            resources.ApplyResources(this.mMyMusicButtonItem, "mMyMusicButtonItem");
            this.mMyMusicButtonItem.Click += new System.EventHandler(this.mMyMusicButtonItem_Click);
            // 
            // mMyVideoButtonItem
            // 
            this.mMyVideoButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyVideoButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyVideoButtonItem.Icon")));
            this.mMyVideoButtonItem.Name = "mMyVideoButtonItem";
            resources.ApplyResources(this.mMyVideoButtonItem, "mMyVideoButtonItem");
            this.mMyVideoButtonItem.Click += new System.EventHandler(this.mMyVideoButtonItem_Click);
            // 
            // mMyBrowseButtonItem
            // 
            this.mMyBrowseButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyBrowseButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyBrowseButtonItem.Icon")));
            this.mMyBrowseButtonItem.Name = "mMyBrowseButtonItem";
            resources.ApplyResources(this.mMyBrowseButtonItem, "mMyBrowseButtonItem");
            this.mMyBrowseButtonItem.Click += new System.EventHandler(this.mMyBrowseButtonItem_Click);
            // 
            // mieRightLabel
            // 
            resources.ApplyResources(this.mieRightLabel, "mieRightLabel");
            this.mieRightLabel.Name = "mieRightLabel";
            // 
            // mieLeftLabel
            // 
            resources.ApplyResources(this.mieLeftLabel, "mieLeftLabel");
            this.mieLeftLabel.Name = "mieLeftLabel";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // mLeftFolderTextBox
            // 
            resources.ApplyResources(this.mLeftFolderTextBox, "mLeftFolderTextBox");
            this.mLeftFolderTextBox.Name = "mLeftFolderTextBox";
            // 
            // mServerTextBox
            // 
            resources.ApplyResources(this.mServerTextBox, "mServerTextBox");
            this.mServerTextBox.Name = "mServerTextBox";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // mDirectoryTextBox
            // 
            resources.ApplyResources(this.mDirectoryTextBox, "mDirectoryTextBox");
            this.mDirectoryTextBox.Name = "mDirectoryTextBox";
            // 
            // mPasswordTextBox
            // 
            resources.ApplyResources(this.mPasswordTextBox, "mPasswordTextBox");
            this.mPasswordTextBox.Name = "mPasswordTextBox";
            // 
            // mUserNameTextBox
            // 
            resources.ApplyResources(this.mUserNameTextBox, "mUserNameTextBox");
            this.mUserNameTextBox.Name = "mUserNameTextBox";
            // 
            // mSecureDataCheckBox
            // 
            resources.ApplyResources(this.mSecureDataCheckBox, "mSecureDataCheckBox");
            this.mSecureDataCheckBox.Name = "mSecureDataCheckBox";
            this.mSecureDataCheckBox.UseVisualStyleBackColor = true;
            // 
            // mSecureLoginCheckBox
            // 
            resources.ApplyResources(this.mSecureLoginCheckBox, "mSecureLoginCheckBox");
            this.mSecureLoginCheckBox.Name = "mSecureLoginCheckBox";
            this.mSecureLoginCheckBox.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // mLeftDescriptionLabel
            // 
            resources.ApplyResources(this.mLeftDescriptionLabel, "mLeftDescriptionLabel");
            this.mLeftDescriptionLabel.Name = "mLeftDescriptionLabel";
            // 
            // ObraNixConfigPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.mLeftDescriptionLabel);
            this.Controls.Add(this.mServerTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.mDirectoryTextBox);
            this.Controls.Add(this.mPasswordTextBox);
            this.Controls.Add(this.mUserNameTextBox);
            this.Controls.Add(this.mSecureDataCheckBox);
            this.Controls.Add(this.mSecureLoginCheckBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.mLeftQuickSelectButtonX1);
            this.Controls.Add(this.mieRightLabel);
            this.Controls.Add(this.mieLeftLabel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mLeftFolderTextBox);
            this.Name = "ObraNixConfigPanel";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
