using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Summary description for KnownDocTypesListView.
	/// </summary>
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, 
	  Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, 
	  Name="FullTrust")]
	public class KnownDocTypesListView : System.Windows.Forms.ListView
	{
		/// <summary>
		/// doc types retrieved from the FileTypeScanner, keyed by extension
		/// </summary>
		protected System.Collections.Specialized.StringDictionary mDocTypes;

		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// returns the selected extension in the listview, null if none selected
		/// </summary>
		public string SelectedExtension
		{
			get
			{
				if( IsDisposed )
				{
					throw new System.ObjectDisposedException( "Object Disposed" );
				}

				if (SelectedItems.Count > 0)
				{
					System.Windows.Forms.ListViewItem item = SelectedItems[0];
					// Tag holds the extension key from mDocTypes. At most one item can be
					// selected, since MultiSelect is false.
					return (string)item.Tag;
				}
				return null;
			}
		}


		/// <summary>
		/// ctor
		/// </summary>
		public KnownDocTypesListView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// This method populates the listview with all of the doctypes from the FileTypeScanner
		/// </summary>
		public void Populate()
		{
			if( IsDisposed )
			{
				throw new System.ObjectDisposedException( "Object Disposed" );
			}
			this.Populate( null );
		}

		/// <summary>
		/// This method populates the listview with all of the doctypes from the FileTypeScanner
		/// </summary>
		/// <param name="exclude">extensions to exclude (for the given app) from this listview</param>
		public void Populate( string[] exclude)
		{
			if( IsDisposed )
			{
				throw new System.ObjectDisposedException( "Object Disposed" );
			}
			// Clearing first lets Populate run again without duplicating rows. mDocTypes is
			// replaced on every call.
			Items.Clear();
			
			// get the doc type information
			this.mDocTypes = FileTypeScanner.GetDocTypes();
			// StringDictionary keys come back lower-cased, so the extension shown and stored in
			// Tag is lower case.
			foreach( string doctype in this.mDocTypes.Keys )
			{
				// doctype is the extension on this pass thru
				// description is the description for this extension

				string description = (string)this.mDocTypes[ doctype ];

				// if description is missing, then there's no entry in the registry
				// pipelineagent and fileasset filters only work for files with
				// known extensions so skip it if there's no description
				if ( description == null ||
                    description == "")
				{
					// Skipped extensions never appear in the list. The remaining rows are sorted
					// by description, the first column.
					continue;
				}

				System.Windows.Forms.ListViewItem newItem;
				
				// the item to be placed into the newItem ListView item
				string [] item;
					
				// set the first item to be the name of this row item
				item = new string[] { description, doctype };

				// create a new item
				newItem = new System.Windows.Forms.ListViewItem( item );
				
				// store the extension in the non-visible tag
				newItem.Tag = (string)doctype;

				// add this item to the list view
				Items.Add(newItem);
			}
		}

		/// <summary>
		/// adds a doc type to the listview
		/// </summary>
		/// <param name="docType"></param>
		/// <param name="description"></param>
		public void Add( string docType, string description )
		{
			if( IsDisposed )
			{
				throw new System.ObjectDisposedException( "Object Disposed" );
			}
			
			// the item to be placed into the newItem ListView item
			string [] item;
			// the row shows the given description next to the extension
			item = new string[] { description, docType };
			System.Windows.Forms.ListViewItem newItem;

			// create a new item
			newItem = new System.Windows.Forms.ListViewItem( item );

			// store the extension in the non-visible tag
			newItem.Tag = docType;

			// add this item to the list view
			this.Items.Add(newItem);
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed check makes a second Dispose do nothing. An exception from
			// base.Dispose is logged and not rethrown.
			if( !IsDisposed )
			{
				try
				{
					if( disposing )
					{
						if (components != null) 
						{
							components.Dispose();
						}
					}
				}
				finally
				{
					try
					{
						base.Dispose( disposing );
					}
					catch(System.Exception ex)
					{
						DBG.ERROR(ex.ToString());
					}
				}
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(KnownDocTypesListView));
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = resources.GetString("columnHeader1.Text");
			this.columnHeader1.Width = ((int)(resources.GetObject("columnHeader1.Width")));
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = resources.GetString("columnHeader2.Text");
			this.columnHeader2.Width = ((int)(resources.GetObject("columnHeader2.Width")));
			// 
			// this
			// 
			this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																			  this.columnHeader1,
																			  this.columnHeader2});
			this.Font = ((System.Drawing.Font)(resources.GetObject("this.Font")));
			this.FullRowSelect = true;
			this.GridLines = true;
			this.MultiSelect = false;
			this.Size = new System.Drawing.Size(216, 216);
			this.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.View = System.Windows.Forms.View.Details;
		}
		#endregion
	}
}
