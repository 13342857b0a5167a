using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using XMLSettings;

namespace Galvilix.EvriMex.UI
{
	#region RegisteredProviderComboBox Class
	/// <summary>
	/// Drop-down of registered providers, optionally limited to one provider type; missing or
	/// untrusted modules are left out.
	/// </summary>
	public class RegisteredProviderComboBox : ComboBox
	{
		/// <summary>
		/// Compared with the provider's Type setting, case ignored; empty means no filter.
		/// </summary>
		public string ProviderType
		{
			get
			{
				return mProviderType;
			}
			set
			{
				mProviderType = value;
			}
		}
		string mProviderType = string.Empty;
		protected Settings mRegisteredProviders = null;
		public Settings RegisteredProviders
		{
			set
			{
    			// Setting the providers populates at once, so ProviderType must be set beforehand
    			// to take effect.
    			if(IsDisposed)
    				throw new ObjectDisposedException("RegisteredProviderComboBox");

				mRegisteredProviders = value;
				// At design time no settings or config folder exist, so nothing is loaded.
				if (!DesignMode)
					Populate();
			}
		}

		#region Designer Generated
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.ComponentModel.Container components = null;

		private System.Resources.ResourceManager resourcesFormStrings =
			new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings",
			System.Reflection.Assembly.GetExecutingAssembly());

		public RegisteredProviderComboBox()
		{
			// Required for Windows.Forms Class Composition Designer support
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(
				System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);			
			InitializeComponent();

			// The display member name comes from the resource strings, so it must match a property
			// name on the item type.
			base.DisplayMember = resourcesFormStrings.GetString("FriendlyName.Text");
		}

		protected void Populate()
		{
			if(IsDisposed)
				throw new ObjectDisposedException("RegisteredProviderComboBox");

			// Each assignment of RegisteredProviders rebuilds the list from scratch.
			base.Items.Clear();

			// Rows are [key, section]; column 0 is only used in log messages and column 1 is the
			// section read below.
			string[,] providersList = mRegisteredProviders.GetSettingAll(ConfigManager.Instance.ProductType);

			// Try to extract the Provider name from the settings
			for(int i = 0; i < providersList.GetLength(0); i++)
			{
				string description = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Description", resourcesFormStrings.GetString("NoneText.Text"));
				string friendlyName = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Friendly Name", resourcesFormStrings.GetString("NoneText.Text"));
				string longDescription = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Long Description", resourcesFormStrings.GetString("NoneText.Text"));
				string name = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Name", resourcesFormStrings.GetString("NoneText.Text"));
				string type = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Type", resourcesFormStrings.GetString("NoneText.Text"));

				string iconFile = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"IconFile", "Galvilix.BMU.Providers.icons.bmp");


				// Only a null description skips the entry; a missing key yields the NoneText
				// default, so this branch is reached only if that default or the stored value is
				// null.
				if (description == null)
				{
					DBG.ERROR("Unable to get provider name for " + providersList[i, 0]);
					continue;
				}

				//filter by provider type, if set
				if(mProviderType.Length > 0 && String.Compare(type, mProviderType, true /*ignore case*/ ) != 0)
					continue;

				// Get the path to the configuration folder
				string mSearchPath = ConfigManager.Instance.PathToConfig("providers");

				// Open up the assembly
				string assemblyFileName = mRegisteredProviders.GetSettingStr(providersList[i, 1], "Assembly", null);
				// Path.Combine throws when the Assembly setting is missing, because its default
				// here is null.
				string dllFile = Path.Combine(mSearchPath, assemblyFileName);
				if (!File.Exists(dllFile))
				{
					DBG.ERROR("Provider assembly does not exist: " + dllFile);
					continue;
				}

				// LoadFrom loads the module into this process before the trust check below runs.
				Assembly reqiredAssembly = Assembly.LoadFrom(dllFile);

				//check if Assembly is trusted
				if(RegisteredProvider.IsAssemblyTrusted(reqiredAssembly))
				{
					// The stream is null when the assembly holds no resource with this name, and
					// the Bitmap constructor below then throws, stopping the whole loop.
					using(Stream s = reqiredAssembly.GetManifestResourceStream(iconFile))
					{
						Bitmap b = new Bitmap(s);
						// The strip is made of 48-pixel frames; an icon of another height is
						// scaled to one frame.
						if (b.Height != 48)
							b = new Bitmap(b, 48, 48);
						// The pixel at (1, 1) is taken as the background colour and made
						// transparent; the bitmap must be at least 2 by 2 pixels.
						Color transparencyTest = b.GetPixel(1, 1);
						b.MakeTransparent(transparencyTest);

						// Create some providers
						ListViewItem item = new RegisteredProviderComboBoxItem(description, friendlyName, 
							name, longDescription, b);
						// Tag holds the settings section of the provider, which is the key callers
						// use to look the provider up again.
						item.Tag = providersList[i, 1];
						base.Items.Add(item);
					}
				}
				else
				{
					DBG.WARNING("Skipped untrusted provider: " + dllFile);
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// embedded protection from Microsoft
			// http://support.microsoft.com/default.aspx?scid=kb;en-us;814472
			if (!this.IsDisposed)
			{
				// The finally block makes sure base disposal runs even if disposing the components
				// throws.
				try
				{
					// Dispose managed resources (call destructor on nested containers here).
					if ( disposing && (components != null) )
						components.Dispose();
				}
				finally
				{
					// Dispose unmanaged resources (release references, otherwise they will leak).
					try
					{
						// base class disposal requires a try catch block here
						// because the base class may be inaccessable
						base.Dispose(disposing);
					}
					catch (Exception err)
					{
						DBG.ERROR(err.ToString());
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RegisteredProviderComboBox));
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = resources.GetString("columnHeader1.Text");
			this.columnHeader1.Width = ((int)(resources.GetObject("columnHeader1.Width")));
			// 
			// RegisteredProviderComboBox
			// 
			this.Text = resources.GetString("this.Text");

		}
		#endregion

		#endregion
	}
	#endregion

	#region RegisteredProviderListView Class
	/// <summary>
	/// Details view with one full-width column listing every registered provider for the product
	/// type, each with a 16-pixel icon.
	/// </summary>
	public class RegisteredProviderListView : ListView
	{
		protected Settings mRegisteredProviders = null;
		public Settings RegisteredProviders
		{
			set
			{
    			if(IsDisposed)
    				throw new ObjectDisposedException("Object Disposed");

				mRegisteredProviders = value;
				if (!DesignMode)
					Populate();
			}
		}

		#region Designer Generated
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.ComponentModel.Container components = null;

		private System.Resources.ResourceManager resourcesFormStrings =
			new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings",
			System.Reflection.Assembly.GetExecutingAssembly());

		public RegisteredProviderListView()
		{
			// Required for Windows.Forms Class Composition Designer support
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(
				System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);			
			InitializeComponent();
		}

		/// <summary>
		/// Placeholder for a callback, required by Bitmap.GetThumbnailImage.
		/// </summary>
		public bool ThumbnailCallback()
		{
			if(IsDisposed)
    			throw new ObjectDisposedException("Object Disposed");

			// Returning false never aborts thumbnail creation.
			return false;
		}

		protected void Populate()
		{
			if(IsDisposed)
    			throw new ObjectDisposedException("Object Disposed");

			Items.Clear();

			// A fresh image list replaces the old one on every populate so image indexes start
			// again at 0.
			SmallImageList = new ImageList();
			SmallImageList.ImageSize = new Size(16, 16);

			string[,] providersList = mRegisteredProviders.GetSettingAll(ConfigManager.Instance.ProductType);

			for(int i = 0; i < providersList.GetLength(0); i++)
			{
				string description = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Description", resourcesFormStrings.GetString("NoneText.Text"));
				string friendlyName = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Friendly Name", resourcesFormStrings.GetString("NoneText.Text"));
				string longDescription = mRegisteredProviders.GetSettingStr(providersList[i, 1], 
					"Long Description", resourcesFormStrings.GetString("NoneText.Text"));

				if (description == null)
				{
					DBG.ERROR("Unable to get provider name for " + providersList[i, 0]);
					continue;
				}

				// Get the path to the configuration folder
				string mSearchPath = ConfigManager.Instance.PathToConfig("providers");

				// Open up the assembly
				string assemblyFileName = mRegisteredProviders.GetSettingStr(providersList[i, 1], "Assembly", null);
				string dllFile = Path.Combine(mSearchPath, assemblyFileName);
				// Unlike the combo box, this list neither checks that the file exists nor that the
				// assembly is trusted before reading its icon.
				Assembly reqiredAssembly = Assembly.LoadFrom(dllFile);

				string iconFile = "Galvilix.BMU.Providers.icons.bmp";
				using(Stream s = reqiredAssembly.GetManifestResourceStream(iconFile))
				{
					Bitmap b = new Bitmap(s);
					if (b.Height != 48)
						b = new Bitmap(b, 48, 48);
					Color transparencyTest = b.GetPixel(1, 1);
					b.MakeTransparent(transparencyTest);
        
					// Create a thumb of the correct size
					Image.GetThumbnailImageAbort callbackAbort = 
						new Image.GetThumbnailImageAbort(ThumbnailCallback);
					// Integer division truncates before scaling: a 96-pixel-wide strip gives 96 /
					// 48 * 16 = 32, two 16-pixel frames, while a strip narrower than 48 pixels
					// gives width 0.
					Image thumb = b.GetThumbnailImage(b.Width / 48 * 16, 16, callbackAbort, IntPtr.Zero);

					// The count before AddStrip is the index of the first image this strip adds,
					// and the item keeps it as its image index, so strips must be added in the
					// same order as items.
					int currentImages = SmallImageList.Images.Count;
					// AddStrip splits the thumbnail into ImageSize-wide (16 by 16) frames, so the
					// thumbnail width must be a whole multiple of 16.
					SmallImageList.Images.AddStrip(thumb);

					// Create some providers
					ListViewItem item = new RegisteredProviderListViewItem(description, 
						friendlyName, longDescription, b, currentImages);
					item.Tag = providersList[i, 1];
					Items.Add(item);
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// embedded protection from Microsoft
			// http://support.microsoft.com/default.aspx?scid=kb;en-us;814472
			if (!this.IsDisposed)
			{
				try
				{
					// Dispose managed resources (call destructor on nested containers here).
					if ( disposing && (components != null) )
						components.Dispose();
				}
				finally
				{
					// Dispose unmanaged resources (release references, otherwise they will leak).
					try
					{
						// base class disposal requires a try catch block here
						// because the base class may be inaccessable
						base.Dispose(disposing);
					}
					catch (Exception err)
					{
						DBG.ERROR(err.ToString());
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RegisteredProviderListView));
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = resources.GetString("columnHeader1.Text");
			this.columnHeader1.Width = 250;
			// 
			// RegisteredProviderListView
			// 
			this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.columnHeader1});
			this.Font = ((System.Drawing.Font)(resources.GetObject("this.Font")));
			this.FullRowSelect = true;
			this.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.HideSelection = false;
			this.MultiSelect = false;
			this.View = System.Windows.Forms.View.Details;
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.RegisteredProviderListView_Layout);

		}
		#endregion

		#endregion

		/// <summary>
		/// Sets column width based on browser width.
		/// </summary>
		private void RegisteredProviderListView_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			// suppress some odd visual anomoalies
			if(!DesignMode)
				columnHeader1.Width = this.Width-10;			
		}
	}
	#endregion
}
