/*
 * Shows a folder picker dialog: a tree of local hard disks, or of a single given root, whose
 * subfolders load lazily as nodes are selected or expanded, plus a button that creates a new
 * folder under the selected node. Each constructor sets the UI culture, builds the controls,
 * applies branding and fills the tree. The Load event then walks the tree to any path given
 * through SelectedPath. mFolder holds the folder last selected, expanded, created or preselected,
 * and it gates every result property. fixPath turns a node's FullPath into a file-system path
 * wherever a node becomes a DirectoryInfo, and blacklisted folders are never added as nodes.
 */
using System;
using System.Drawing;
using System.Management;
using System.Windows.Forms;
using System.Resources;
using Galvilix.Utility;
using Galvilix.EvriMex.Utility;
namespace Galvilix.EvriMex.UI
{
    /// <summary>
    /// Folder picker over local hard disks, or only the given root, returning the chosen path
    /// through SelectedPath.
    /// </summary>
    [CLSCompliant(false)]
	public class DriveFolderBrowser : System.Windows.Forms.Form
	{
        /// <summary>
        /// When null, fillTree lists every logical drive; otherwise it lists only this path as a
        /// single top node.
        /// </summary>
        private string mRoot;
        /// <summary>
        /// Path to preselect, written only by the SelectedPath setter and read only by
        /// SetSelectedPath when the form loads.
        /// </summary>
        private string mSelectedPath;
        /// <summary>
        /// Null until a node is selected, expanded or preselected, and null again after cancel;
        /// BeforeSelect, BeforeExpand, SetSelectedPath and new-folder creation all replace it.
        /// </summary>
        private System.IO.DirectoryInfo mFolder;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button selectBtn;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label Description;
        private System.Windows.Forms.Button mNewFolder;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// These properties return null when nothing is chosen, the folder no longer exists, or the
        /// dialog was cancelled, since cancel clears mFolder.
        /// </summary>
        public string name 
        {
            get
            {
                if(mFolder == null || !mFolder.Exists )
                {
                    return null;
                }
                return mFolder.Name;
            }
         }
        /// <summary>
        /// Unlike name and info, this reads the path from the selected node rather than from
        /// mFolder, so the two can differ after another node is expanded.
        /// </summary>
        public string fullPath
        {
            get
            {
                if(mFolder == null || !mFolder.Exists || treeView1.SelectedNode == null)
                {
                    return null;
                }
                return fixPath(treeView1.SelectedNode);
            }
        }
        public System.IO.DirectoryInfo info
        {
            get
            {
                if(mFolder == null || !mFolder.Exists)
                {
                    return null;
                }
                return mFolder;
            }
        }
        public string SelectedPath
        {
            get
            {
                if (mFolder == null || !mFolder.Exists  || treeView1.SelectedNode == null)
                {
                    return null;
                }
                // Only reports the tree selection; the setter only seeds the initial selection
                // applied on Load.
                return fixPath(treeView1.SelectedNode);
            }
            // Has no effect once the form has loaded, because the preselection runs only from the
            // Load handler.
            set
            {
                mSelectedPath = value;
            }
        }

		/// <summary>
		/// Most sizes and texts come from the form's resources, and the tree node loaded from
		/// resources is discarded when fillTree clears the tree.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DriveFolderBrowser));
			this.panel1 = new System.Windows.Forms.Panel();
			this.Description = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.mNewFolder = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.selectBtn = new System.Windows.Forms.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.Description);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// Description
			// 
			this.Description.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.Description, "Description");
			this.Description.Name = "Description";
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.BackColor = System.Drawing.Color.Transparent;
			this.panel2.Controls.Add(this.mNewFolder);
			this.panel2.Controls.Add(this.cancelBtn);
			this.panel2.Controls.Add(this.selectBtn);
			this.panel2.Name = "panel2";
			// 
			// mNewFolder
			// 
			this.mNewFolder.BackColor = System.Drawing.SystemColors.Control;
			this.mNewFolder.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mNewFolder.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mNewFolder, "mNewFolder");
			this.mNewFolder.Name = "mNewFolder";
			this.mNewFolder.UseVisualStyleBackColor = false;
			this.mNewFolder.Click += new System.EventHandler(this.mNewFolder_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.BackColor = System.Drawing.SystemColors.Control;
			this.cancelBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.cancelBtn, "cancelBtn");
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.UseVisualStyleBackColor = false;
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// selectBtn
			// 
			this.selectBtn.BackColor = System.Drawing.SystemColors.Control;
			this.selectBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.selectBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.selectBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.selectBtn, "selectBtn");
			this.selectBtn.Name = "selectBtn";
			this.selectBtn.UseVisualStyleBackColor = false;
			this.selectBtn.Click += new System.EventHandler(this.selectBtn_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.treeView1);
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// treeView1
			// 
			resources.ApplyResources(this.treeView1, "treeView1");
			this.treeView1.ImageList = this.imageList1;
			this.treeView1.ItemHeight = 16;
			this.treeView1.Name = "treeView1";
			this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
																				  ((System.Windows.Forms.TreeNode)(resources.GetObject("treeView1.Nodes")))});
			this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
			this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			this.imageList1.Images.SetKeyName(5, "");
			this.imageList1.Images.SetKeyName(6, "");
			this.imageList1.Images.SetKeyName(7, "");
			this.imageList1.Images.SetKeyName(8, "");
			// 
			// DriveFolderBrowser
			// 
			this.AcceptButton = this.selectBtn;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.cancelBtn;
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DriveFolderBrowser";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Load += new System.EventHandler(this.FolderSelect2_Load);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #region Public Methods
        /// <summary>
        /// Supplies the localized message-box texts and captions used when creating a new folder.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// The culture is set before InitializeComponent so ApplyResources loads localized
        /// resources; a missing CurrentUICulture setting makes the CultureInfo constructor throw.
        /// </summary>
        public DriveFolderBrowser()
		{
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Do whatever branding we are supposed to do.
			DoBranding();
			//
			fillTree();
		}

        /// <summary>
        /// The root becomes the text of the only top node, and SetSelectedPath matches a path's
        /// first segment plus "\" against that text, so a root such as "C:\Data" is never matched
        /// for preselection.
        /// </summary>
        public DriveFolderBrowser( string root )
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Do whatever branding we are supposed to do.
            DoBranding();
            // mRoot must be set before fillTree, which lists only this root instead of all drives.
            mRoot = root;
            fillTree();
        }
        #endregion

        #region Protected, internal, & private methods
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            // An exception from the base Form disposal is logged through DBG.ERROR instead of
            // propagating.
            try
            {
                base.Dispose( disposing );
            }
            catch (Exception ex)
            {
               Galvilix.Utility.DBG.ERROR(ex.ToString());
            }
        }

        private void DoBranding()
        {
            Galvilix.Utility.Branding branding = Galvilix.Utility.Branding.Instance;

            branding.SetWindowIcon(this);
            // The label's text color is rebranded only when the background was changed.
            bool colors = branding.SetWindowBackground(this);
            if (colors)
            {
                branding.SetRegularTextColor(this.Description);
            }
            branding.SetButton(this.mNewFolder);
            branding.SetButton(this.cancelBtn);
            branding.SetButton(this.selectBtn);

        }

		#endregion
		/// <summary>
		/// Runs from the constructors, so the top two folder levels of each listed drive are read
		/// from disk before the dialog is shown.
		/// </summary>
		private void fillTree()
		{
			int nodeIndex = 0;
			int nodeIndexSelected = 0;
			treeView1.Nodes.Clear();
			System.IO.DirectoryInfo folder;
			string [] drives= null;
            if (mRoot == null)
            {
                // Entries come back in the form "C:\", which is why the floppy check compares
                // against "A:\".
                drives = System.IO.Directory.GetLogicalDrives();
            }
            else
            {
                drives = new String [] { mRoot };
            }
			MDriveInfo drive;
			TreeNode parent;
			foreach(string s in drives)
			{
				// Drive A: is always skipped so probing does not touch a floppy drive.
				if(string.Compare( s, "A:\\", true) != 0)
				{
					try
					{
                        folder = new System.IO.DirectoryInfo( s );
                        // A drive with no readable media, such as an empty optical drive, reports
                        // not existing and is skipped.
                        if (!folder.Exists) continue;

						 drive = new MDriveInfo( s );
                        // Without a root only hard disks are listed; with a root any drive type
                        // except removable is kept.
                        if (mRoot == null && drive.DriveType != MDriveInfo.DeviceType.HardDiskDrive) continue;

                        switch (drive.DriveType)
						{
							case (MDriveInfo.DeviceType.CDRom):
								// Numbers are indexes into imageList1 for the drive icon.
								nodeIndex = 5;
								nodeIndexSelected = 5;
								break;
							case (MDriveInfo.DeviceType.HardDiskDrive):
								nodeIndex = 6;
								nodeIndexSelected = 6;
								break;
							case (MDriveInfo.DeviceType.Network):
								nodeIndex = 7;
								nodeIndexSelected = 7;
								break;
							case (MDriveInfo.DeviceType.Removable):
								continue;
                            // Drive types without their own case use image 2, or image 3 when
                            // selected.
                            default:
						        nodeIndex = 2;
								nodeIndexSelected = 3;
                                break;
						}

						parent = new TreeNode(s,nodeIndex,nodeIndexSelected);
						treeView1.Nodes.Add(parent);
						getSubDirs(parent);

					}
					catch (Exception ex)
					{
						// A drive that fails to open is skipped so the others still appear.
						Console.WriteLine(ex.Message);
					}
				}

			}

		}

        /// <summary>
        /// Compares node text case-insensitively against direct children only, and returns false
        /// when the parent has no children or none matches.
        /// </summary>
        private bool SetChildNodeFocus( TreeNode parent, string folder)
        {
            bool ret = false;
			if(parent.Nodes.Count > 0)
			{
				foreach(TreeNode childnode in parent.Nodes)
				{
					if(string.Compare( childnode.Text.ToString(), folder.ToString(), true) == 0 )
					{
						// Setting SelectedNode raises BeforeSelect, which loads the child's
						// subfolders and points mFolder at it.
						childnode.TreeView.SelectedNode = childnode;
						childnode.TreeView.Focus();
                        ret = true;
						break;
					}
				}

			}
            return ret;
        }

        private void SetSelectedPath()
        {
            if (mSelectedPath != null)
            {
                // For "C:\Data\Docs", the drive node "C:\" matches "C:" plus "\", then "Data" and
                // "Docs" are selected in turn. If no drive matches, mFolder is left unchanged.
                string strPath = mSelectedPath;

                // Expects a backslash path like "C:\Data\Docs"; the first part plus "\" must equal
                // the drive node text.
                string [] arrFolder = strPath.Split(new char[] {'\\'});

                // First level sub folders
                TreeNode parent;

                foreach (TreeNode nde in treeView1.Nodes)
                {
                    parent = nde;

                    // This drive comparison is case-sensitive, unlike the case-insensitive child
                    // comparison, so "c:\..." does not match a "C:\" node.
                    if (string.Compare(arrFolder[0].ToString() + "\\", nde.Text.ToString()) == 0)
                    {
                        // go thru sub folders
                        for (int x = 1; x < arrFolder.Length; x++)
                        {
                            // Stops at the first folder missing from the tree, leaving the deepest
                            // match selected.
                            if (!SetChildNodeFocus(parent, arrFolder[x].ToString()))
                            {
                                break;
                            }
                            parent = nde.TreeView.SelectedNode;
                            getSubDirs(parent);
                        }
                        // fixPath drops the separator doubled after the drive.
                        mFolder = new System.IO.DirectoryInfo(fixPath(parent));
                    }
                }
            }
        }
        /// <summary>
        /// Image 3 is the closed-folder image used for every folder node; a null parent is ignored.
        /// </summary>
        private void AddFolderToNode( TreeNode parent, string folder )
		{
            if (parent != null)
            {
                TreeNode child = new TreeNode(folder, 3, 3);
                parent.Nodes.Add( child );
            }
		}

		/// <summary>
		/// Runs a WMI query for every Win32_LogicalDisk instance and returns the results
		/// unfiltered.
		/// </summary>
		protected ManagementObjectCollection getDrives()
		{
			ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * From Win32_LogicalDisk ");
			ManagementObjectCollection moc = mos.Get();

			return moc;

		}
		/// <summary>
		/// Matches case-insensitively against the current logical drives except "A:\", so a custom
		/// root that is not a drive root is treated as an ordinary folder.
		/// </summary>
		private bool IsRootDrive( string path)
		{
			bool ret = false;
			string [] drives= System.IO.Directory.GetLogicalDrives();

			foreach(string s in drives)
			{
				if(string.Compare( s, "A:\\", true) != 0)
				{
					if(string.Compare( s, path, true) == 0)
					{
						ret = true;
						break;
					}
			   }
			}

			return ret;

		}

		/// <summary>
		/// Loads children of the node and one level of grandchildren, so every folder shows an
		/// expand marker before it is opened. Nodes that already have children are not reloaded.
		/// </summary>
		private void getSubDirs(TreeNode parent)
		{
			// A failure while listing the parent itself abandons the whole load and is only
			// written to the console.
			try
			{
				System.IO.DirectoryInfo directory;
				TreeNode tmpParent;

				if(parent.Nodes.Count == 0)
				{
					directory = new System.IO.DirectoryInfo(fixPath(parent));
					foreach(System.IO.DirectoryInfo dir in directory.GetDirectories())
					{
                        if (!Blacklist.Instance.IsBlacklisted(dir.FullName))
                        {
                            tmpParent = new TreeNode(dir.Name, 3, 3);
                            parent.Nodes.Add(tmpParent);
                        }
					}
				}
				// Non-root folders get the open-folder image when selected; drives keep their
				// drive icon.
				if(!IsRootDrive( parent.FullPath))
				{
					parent.SelectedImageIndex = 2;
				}
				foreach(TreeNode tmp in parent.Nodes)
				{
					if(tmp.Nodes.Count == 0)
					{
						// Only access denial on a child is swallowed here; other errors reach the
						// outer catch and stop loading the remaining children.
						try
						{
							directory = new System.IO.DirectoryInfo(fixPath(tmp));
							foreach(System.IO.DirectoryInfo dir in directory.GetDirectories())
							{
                                if (!Blacklist.Instance.IsBlacklisted(dir.FullName))
                                {
                                    tmpParent = new TreeNode(dir.Name, 3, 3);
                                    tmp.Nodes.Add(tmpParent);
                                }
							}
						}
						catch (UnauthorizedAccessException )
						{}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Returns an empty string if reading the node's FullPath throws.
		/// </summary>
		private string fixPath(TreeNode node)
		{
			string retStr = "";
			try
			{
				retStr = node.FullPath;
				// Drive nodes end in "\" and the tree joins with "\", so "C:\\Data" becomes
				// "C:\Data"; index above 1 ignores a leading UNC "\\".
				int index = retStr.IndexOf(@"\\");
				if (index > 1)
				{
					retStr = node.FullPath.Remove(index,1);
				}
				// The Unix root "/" joined with "\" would read as a UNC path ("/\home").
				if (retStr.StartsWith(@"/\"))
				{
					retStr = retStr.Remove(1, 1);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return retStr;
		}
		/// <summary>
		/// SelectedPath must therefore be set before the dialog is shown for the preselection to
		/// take place.
		/// </summary>
		private void FolderSelect2_Load(object sender, System.EventArgs e)
		{
            SetSelectedPath();
        }

		private void treeView1_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Loaded before selection so the chosen node has children to expand.
			getSubDirs(e.Node);
            mFolder = new System.IO.DirectoryInfo(fixPath(e.Node));
        }

		/// <summary>
		/// Expanding a node also moves mFolder to it, even when it is not the selected node, so
		/// info can name a different folder than SelectedPath.
		/// </summary>
		private void treeView1_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			getSubDirs(e.Node);
            mFolder = new System.IO.DirectoryInfo(fixPath(e.Node));
        }

		/// <summary>
		/// Does nothing when no node is selected, since the new folder is created under the
		/// selected node's path.
		/// </summary>
		private void mNewFolder_Click(object sender, System.EventArgs e)
		{
            if (treeView1.SelectedNode != null)
			{
                AddNewFolder addFolder = new AddNewFolder();
                string strFolder = null;

				if(DialogResult.OK == addFolder.ShowDialog())
                {
                    strFolder = addFolder.FolderName;

                    // Uses fullPath, which is null when mFolder is gone; the new folder is then
                    // built from a bare "\" prefix.
                    string strPath = this.fullPath + "\\" + strFolder.ToString();
                    // An existing folder of that name only produces a localized warning; nothing
                    // is created or selected.
                    if (System.IO.Directory.Exists(strPath))
                    {
                        MessageBox.Show(strFolder.ToString() + " " + resourcesFormStrings.GetString("MessageBoxAlreadyExist.Text"),
                            resourcesFormStrings.GetString("MessageBoxAlreadyExistCaption.Text"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                        return;
                    }
                    try
                    {
                        System.IO.DirectoryInfo folder = System.IO.Directory.CreateDirectory(strPath);
                        if (folder.Exists)
                        {
                            // The node is added directly rather than reloading, since getSubDirs
                            // skips nodes that already have children.
                            AddFolderToNode(treeView1.SelectedNode, strFolder);
                            // Selecting the new child raises BeforeSelect, which already resets
                            // mFolder; the next line sets it to the created path directly.
                            SetChildNodeFocus(treeView1.SelectedNode, strFolder);
                            mFolder = new System.IO.DirectoryInfo(strPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Creation errors such as invalid names or denied access are shown with
                        // the localized error caption, and the tree is left unchanged.
                        MessageBox.Show(ex.Message, 
                            resourcesFormStrings.GetString("MessageBoxErrorCaption.Text"), 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Exclamation);
                    }
                }
			}
		}

		/// <summary>
		/// The button's DialogResult of Cancel makes ShowDialog return Cancel.
		/// </summary>
		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
			// Clearing mFolder makes every result property return null after cancel.
			mFolder = null;
            Close();
        }

		/// <summary>
		/// mFolder keeps the folder last selected, expanded or created, which is what the result
		/// properties report.
		/// </summary>
		private void selectBtn_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.OK;
			Close();
		}

	}
}
