/*
 * Shows a manifest's directories, files and per-file instance checksums as a checkbox tree that is
 * filled lazily. Setting Manifest builds the top two levels, and expanding a node fills the level
 * under its children, so nodes with entries show an expand glyph before being opened.
 * GetCheckedItems collects the FullPath of every checked node.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Tree view that shows the contents of a backup manifest with check boxes.
	/// </summary>
	[System.CLSCompliant(false)]
	public class BackupManifestTreeView : System.Windows.Forms.TreeView
	{
		#region Class members
		private Galvilix.EvriMex.DataAccess.IManifest			mManifest;							// Manifest object
		private System.ComponentModel.Container					components;							// Required designer variable.
		#endregion Class members
		#region Class properties
		public Galvilix.EvriMex.DataAccess.IManifest Manifest {
			set {
				Nodes.Clear();
				mManifest = value;
				if(mManifest != null) {
					PopulateNodes(Nodes, null);
					foreach(TreeNode directoryNode in Nodes) {
						// Fill one level below each top node now, since expansion only loads the
						// grandchildren of the expanded node.
						PopulateNodes(directoryNode.Nodes, directoryNode.FullPath);
					}
				}
			}
		}
		#endregion Class properties

		public BackupManifestTreeView()
		{
			InitializeComponent();
		}

		public StringCollection GetCheckedItems()
		{
			StringCollection	slist = new StringCollection();
			DoGetCheckedItems(Nodes, slist);
			return slist;
		}
		/// <summary>
		/// Depth-first, so a checked parent's path comes before its checked descendants' paths.
		/// </summary>
		protected void DoGetCheckedItems(TreeNodeCollection nodes, StringCollection list)
		{
			foreach(TreeNode node in nodes) {
				if(node.Checked) {
					list.Add(node.FullPath);
				}
				if(node.Nodes != null) {
					DoGetCheckedItems(node.Nodes, list);
				}
			}			
		}

		/// <summary>
		/// A null path means the manifest root; each file node gets one child per instance
		/// checksum.
		/// </summary>
		protected void PopulateNodes(TreeNodeCollection nodes, string path)
		{
			if(mManifest == null)
				return;
			BeginUpdate();
			try {
				foreach(string directory in mManifest.EnumDirectoriesForDirectory(path)) {
					nodes.Add(directory);
				}
				TreeNode node;
				foreach(string file in mManifest.EnumFilesForDirectory(path)) {
					node = nodes.Add(file);
					// At the root the file name alone is the manifest key, e.g. "a.txt"; under
					// "docs" it becomes "docs\a.txt".
					foreach(Galvilix.EvriMex.DataAccess.FileInstance instance in mManifest.EnumInstancesForFile(path == null ? file : System.IO.Path.Combine(path, file), true)) {
						node.Nodes.Add(instance.Checksum);
					}
				}
			}
			catch(ArgumentException)
			{
				// Directory isn't added to manifest yet. No big deal.
			}
			EndUpdate();
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs tvcea)
		{
			base.OnBeforeExpand (tvcea);
			BeginUpdate();
			foreach(TreeNode node in tvcea.Node.Nodes) {
				// Nodes that already have children are skipped, so expanding again adds no
				// duplicates; nodes without entries are queried again each time.
				if(node.Nodes.Count == 0)
					PopulateNodes(node.Nodes, node.FullPath);
			}
			EndUpdate();
		}		

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}

			try {
				base.Dispose( disposing );
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR(ex.ToString());
			}
		}

		private void InitializeComponent() {
			CheckBoxes = true;
		}
		#endregion Component Designer generated code
	}
}
