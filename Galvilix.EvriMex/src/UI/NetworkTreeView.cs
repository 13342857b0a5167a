using System;
using System.IO;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Tree of the computers on the network, their shared folders and the folders inside them,
	/// for NetworkBrowser. Shares and folders are read when their node is opened. Selecting a
	/// share or folder enables the browser's Select and New Folder buttons.
	/// </summary>
	public class NetworkTreeView : TreeView
	{
		private NetworkBrowser mParentForm;
		private bool mListShares;
		private bool mListHiddenShares;

		private enum NodeKind
		{
			Server,
			Share,
			Folder
		}

		public NetworkTreeView()
		{
			this.HideSelection = false;
		}

		public void SetParentForm(NetworkBrowser parentForm)
		{
			mParentForm = parentForm;
		}

		/// <summary>
		/// Lists the network's computers (servers) and, under each, its disk shares; shares
		/// ending in "$" only when hidden shares are asked for. Domains and printers are not
		/// listed: the tree offers folders only.
		/// </summary>
		public void SeekThroughDomains(bool listDomains, bool listServers, bool listPrinters, bool listShares, bool listHiddenShares)
		{
			mListShares = listShares;
			mListHiddenShares = listHiddenShares;
			Nodes.Clear();
			if (!listServers)
			{
				return;
			}
			Cursor = Cursors.WaitCursor;
			BeginUpdate();
			foreach (NetworkDriveInfo server in new ServerEnum(ResourceScope.RESOURCE_GLOBALNET, ResourceType.RESOURCETYPE_DISK,
				ResourceUsage.RESOURCEUSAGE_ALL, ResourceDisplayType.RESOURCEDISPLAYTYPE_SERVER))
			{
				string name = server.m_lpRemoteName.TrimStart('\\');
				AddNode(Nodes, name, NodeKind.Server, @"\\" + name);
			}
			EndUpdate();
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// The UNC path of the selected share or folder, \\server\share\folder.
		/// </summary>
		public string GetFullName()
		{
			if (SelectedNode == null)
			{
				return null;
			}
			return ((NodeInfo)SelectedNode.Tag).Path;
		}

		/// <summary>
		/// Asks for a name and makes a new folder in the selected share or folder.
		/// </summary>
		public void AddFolder()
		{
			TreeNode parent = SelectedNode;
			if (parent == null || ((NodeInfo)parent.Tag).Kind == NodeKind.Server)
			{
				return;
			}
			AddNewFolder addFolder = new AddNewFolder();
			if (addFolder.ShowDialog(mParentForm) != DialogResult.OK || addFolder.FolderName.Length == 0)
			{
				return;
			}
			string path = ((NodeInfo)parent.Tag).Path + @"\" + addFolder.FolderName;
			try
			{
				Directory.CreateDirectory(path);
			}
			catch (Exception e)
			{
				DBG.ERROR("NetworkTreeView::AddFolder() - " + e.ToString());
				MessageBox.Show(mParentForm, e.Message, mParentForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			Expand(parent);
			SelectedNode = AddNode(parent.Nodes, addFolder.FolderName, NodeKind.Folder, path);
		}

		private class NodeInfo
		{
			public NodeKind Kind;
			public string Path;
			public bool Loaded;
		}

		/// <summary>
		/// Nodes that can hold more get a placeholder child, so they show an expand sign until
		/// they are opened.
		/// </summary>
		private TreeNode AddNode(TreeNodeCollection nodes, string text, NodeKind kind, string path)
		{
			NodeInfo info = new NodeInfo();
			info.Kind = kind;
			info.Path = path;
			TreeNode node = new TreeNode(text);
			node.Tag = info;
			if (kind != NodeKind.Server || mListShares)
			{
				node.Nodes.Add(new TreeNode(string.Empty));
			}
			nodes.Add(node);
			return node;
		}

		private void Expand(TreeNode node)
		{
			NodeInfo info = (NodeInfo)node.Tag;
			if (info.Loaded)
			{
				return;
			}
			info.Loaded = true;
			node.Nodes.Clear();
			try
			{
				if (info.Kind == NodeKind.Server)
				{
					foreach (Share share in ShareCollection.GetShares(info.Path))
					{
						if (mListHiddenShares || !share.NetName.EndsWith("$"))
						{
							AddNode(node.Nodes, share.NetName, NodeKind.Share, info.Path + @"\" + share.NetName);
						}
					}
				}
				else
				{
					foreach (string folder in Directory.GetDirectories(info.Path))
					{
						string name = Path.GetFileName(folder);
						AddNode(node.Nodes, name, NodeKind.Folder, info.Path + @"\" + name);
					}
				}
			}
			catch (Exception e)
			{
				// A computer or share that cannot be read shows no children.
				DBG.WARNING("NetworkTreeView::Expand() - " + info.Path + ": " + e.Message);
			}
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			Expand(e.Node);
			base.OnBeforeExpand(e);
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			if (mParentForm != null)
			{
				mParentForm.SetSelectButton(((NodeInfo)e.Node.Tag).Kind != NodeKind.Server);
			}
		}
	}
}
