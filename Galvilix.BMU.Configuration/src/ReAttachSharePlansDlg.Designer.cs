namespace Galvilix.BMU.Configuration
{
	partial class ReAttachSharePlansDlg
	{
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReAttachSharePlansDlg));
            this.lvPublishedPlans = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.lvSubscribedPlans = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.mButton2 = new DevComponents.DotNetBar.ButtonX();
            this.mButton1 = new DevComponents.DotNetBar.ButtonX();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // lvPublishedPlans
            // 
            this.lvPublishedPlans.CheckBoxes = true;
            this.lvPublishedPlans.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvPublishedPlans.FullRowSelect = true;
            this.lvPublishedPlans.HideSelection = false;
            this.lvPublishedPlans.Location = new System.Drawing.Point(12, 8);
            this.lvPublishedPlans.MultiSelect = false;
            this.lvPublishedPlans.Name = "lvPublishedPlans";
            this.lvPublishedPlans.OwnerDraw = true;
            this.lvPublishedPlans.Size = new System.Drawing.Size(344, 207);
            this.lvPublishedPlans.TabIndex = 0;
            this.lvPublishedPlans.UseCompatibleStateImageBehavior = false;
            this.lvPublishedPlans.View = System.Windows.Forms.View.Details;
            this.lvPublishedPlans.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lvPublishedPlans_DrawColumnHeader);
            this.lvPublishedPlans.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lvPublishedPlans_DrawSubItem);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Sharing Circles I\'ve Created";
            this.columnHeader1.Width = 340;
            // 
            // lvSubscribedPlans
            // 
            this.lvSubscribedPlans.CheckBoxes = true;
            this.lvSubscribedPlans.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.lvSubscribedPlans.FullRowSelect = true;
            this.lvSubscribedPlans.HideSelection = false;
            this.lvSubscribedPlans.Location = new System.Drawing.Point(12, 231);
            this.lvSubscribedPlans.MultiSelect = false;
            this.lvSubscribedPlans.Name = "lvSubscribedPlans";
            this.lvSubscribedPlans.OwnerDraw = true;
            this.lvSubscribedPlans.Size = new System.Drawing.Size(344, 207);
            this.lvSubscribedPlans.TabIndex = 3;
            this.lvSubscribedPlans.UseCompatibleStateImageBehavior = false;
            this.lvSubscribedPlans.View = System.Windows.Forms.View.Details;
            this.lvSubscribedPlans.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lvSubscribedPlans_DrawColumnHeader);
            this.lvSubscribedPlans.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lvSubscribedPlans_DrawSubItem);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Sharing Circles I\'ve Joined";
            this.columnHeader2.Width = 340;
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
            this.mButton2.Location = new System.Drawing.Point(194, 467);
            this.mButton2.Name = "mButton2";
            this.mButton2.Size = new System.Drawing.Size(118, 34);
            this.mButton2.TabIndex = 6;
            this.mButton2.Text = "Cancel";
            this.mButton2.Click += new System.EventHandler(this.mButton2_Click);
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
            this.mButton1.Location = new System.Drawing.Point(59, 467);
            this.mButton1.Name = "mButton1";
            this.mButton1.Size = new System.Drawing.Size(118, 34);
            this.mButton1.TabIndex = 5;
            this.mButton1.Text = "OK";
            this.mButton1.Click += new System.EventHandler(this.mButton1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(96, 106);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(26, 26);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Green;
            this.label1.Location = new System.Drawing.Point(129, 113);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Loading Sharing Circles...";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(96, 327);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(26, 26);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 9;
            this.pictureBox2.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Green;
            this.label2.Location = new System.Drawing.Point(129, 335);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(127, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Loading Sharing Circles...";
            // 
            // ReAttachSharePlansDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(370, 521);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.mButton2);
            this.Controls.Add(this.mButton1);
            this.Controls.Add(this.lvSubscribedPlans);
            this.Controls.Add(this.lvPublishedPlans);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReAttachSharePlansDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Restore Sharing Circles";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReAttachSharePlansDlg_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.ListView lvPublishedPlans;
        private System.Windows.Forms.ListView lvSubscribedPlans;
        public DevComponents.DotNetBar.ButtonX mButton2;
        public DevComponents.DotNetBar.ButtonX mButton1;
        private System.Collections.ArrayList ExistingShareList = new System.Collections.ArrayList();
        public System.Collections.ArrayList SelectedPublishedPlans = new System.Collections.ArrayList();
        public System.Collections.ArrayList SelectedSubscribedPlans = new System.Collections.ArrayList();
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label2;
        private System.Threading.Thread loadingThread;
	}
}
