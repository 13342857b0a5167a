/*
 * Reads provider registrations from the RegisteredProviders.xml settings file and turns them into
 * RegisteredProvider records, then creates the provider or its configuration panel from the named
 * assembly by reflection. Lookup goes either by GUID, whose uppercase string is the section key,
 * or by name within a type section that maps names to GUID strings. Each overload without a path
 * takes a directory from ConfigManager.Instance and calls the overload that takes one. Both
 * loaders load the assembly, require IsAssemblyTrusted to accept it, and only then instantiate the
 * named class with Activator.CreateInstanceFrom.
 */
namespace Galvilix.EvriMex.Providers
{
	using System.Collections;
	using System;
	using System.Reflection;
	using System.Runtime.Remoting;
	using System.IO;
	using Galvilix.Utility;
	using XMLSettings;

	/// <summary>
	/// Code access security demands: every direct caller and every subclass must hold the FullTrust
	/// permission set.
	/// </summary>
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class RegisteredProvider
	{
		public RegisteredProvider()
		{
		}

		public string Name;
		public string FriendlyName;
		public string Description;
		/// <summary>
		/// Holds the uppercase GUID string used as the section key when the record is built by
		/// GetRegisteredProvider.
		/// </summary>
		public string Id;
		public string Type;
		/// <summary>
		/// File name of the provider assembly, combined with a directory before loading.
		/// </summary>
		public string Assembly;
		/// <summary>
		/// Type name passed to Activator.CreateInstanceFrom; the created object must implement
		/// IProvider.
		/// </summary>
		public string Class;
		public string SubscribeConfigPanelClass;
		public string PublishConfigPanelClass;
		public string LongDescription;
		public bool AllowConfig;
		public bool IsSubscription;

		public RegisteredProvider( string name,
			string friendlyName,
			string description,
			string id,
			string type,
			string assembly,
			string className,
			string subscribeConfigPanelClassName, 
			string publishConfigPanelClassName,
			string longDescription,
			bool allowConfig,
			bool isSubscription )
		{
			Name = name;
			FriendlyName = friendlyName;
			Description = description;
			LongDescription = longDescription;
			Id = id;
			Type = type;
			Assembly = assembly;
			Class = className;
			this.SubscribeConfigPanelClass = subscribeConfigPanelClassName;
			this.PublishConfigPanelClass = publishConfigPanelClassName;
			AllowConfig = allowConfig;
			IsSubscription = isSubscription;
		}

		public override string ToString()
		{
			// Gives, for example, "Name: X, Id: ABC, Type: T, Assembly: x.dll"; a null field
			// leaves an empty gap.
			return "Name: " + Name +
				", Id: " + Id +
				", Type: " + Type + 
				", Assembly: " + Assembly;
		}

		#region static public methods

		static public Settings LoadRegisteredProviderSettings(string pathToSettings)
		{
			// The message always names RegisteredProviders.xml, whatever path was passed.
			if ( !File.Exists(pathToSettings) )
			{
				throw new ConfigurationException("RegisteredProviders.xml is missing");
			}
			return new Settings(string.Empty, pathToSettings);
		}

		static public IEnumerable GetRegisteredProviders( string providerType )
		{
			string registeredProviderName = ConfigManager.Instance.PathToConfig( @"providers\RegisteredProviders.xml" );
			Settings settings = LoadRegisteredProviderSettings( registeredProviderName );
			// Yields the entries GetSettingAll returns for the section named by providerType.
			return settings.GetSettingAll( providerType );
		}

		static public RegisteredProvider GetRegisteredProvider( Guid providerID )
		{
			ConfigManager settingsMgr = ConfigManager.Instance;
			return GetRegisteredProvider( settingsMgr.PathToConfig("providers"), 
				providerID );
		}

		static public RegisteredProvider GetRegisteredProvider( string pathToProviders, 
																Guid providerID )
		{
			string registeredProviderName = Path.Combine( pathToProviders, "RegisteredProviders.xml" );
			Settings settings = LoadRegisteredProviderSettings( registeredProviderName );

			// Guid.ToString gives the hyphenated hex form, and ToUpper makes it match the
			// uppercase section names.
			string key = providerID.ToString().ToUpper();
			RegisteredProvider providerInfo;
			// Each text field gets null as its default, so a missing entry leaves that field null.
			string name = settings.GetSettingStr(key, "Name", null);
			string fname = settings.GetSettingStr(key, "Friendly Name", null);
			string type = settings.GetSettingStr(key, "Type", null);
			string desc = settings.GetSettingStr(key, "Description", null);
			string assembly = settings.GetSettingStr(key, "Assembly", null);
			string providerClass = settings.GetSettingStr(key, "Class", null);
			string subscribeConfigPanelClass = settings.GetSettingStr(key, "SubscribeConfigPanelClass", null);
			string publishConfigPanelClass = settings.GetSettingStr(key, "PublishConfigPanelClass", null);
			string longDesc = settings.GetSettingStr(key, "Long Description", null);
			// AllowConfig defaults to true and IsSubscription to false; Convert.ToBoolean throws
			// FormatException on any text other than True or False, in any case.
			bool allowConfig = Convert.ToBoolean( settings.GetSettingStr( key, "AllowConfig", Boolean.TrueString ) );
			bool isSubscription = Convert.ToBoolean( settings.GetSettingStr( key, "IsSubscription", Boolean.FalseString ) );

			providerInfo = new RegisteredProvider( name, fname, desc,
				key, type, assembly, providerClass, 
				subscribeConfigPanelClass, 
				publishConfigPanelClass,
				longDesc, 
				allowConfig,
				isSubscription);
			return providerInfo;
		}

		static public RegisteredProvider GetRegisteredProvider( string providerName, string providerType )
		{
			ConfigManager settingsMgr = ConfigManager.Instance;
			return GetRegisteredProvider( settingsMgr.PathToConfig("providers"), 
				providerName, providerType );
		}

		static public RegisteredProvider GetRegisteredProvider( string pathToProviders, 
			string providerName, string providerType )
		{
			string registeredProviderName = Path.Combine( pathToProviders, "RegisteredProviders.xml" );
			Settings settings = LoadRegisteredProviderSettings( registeredProviderName );
			// The type section maps each provider name to its GUID string.
			string providerGUID = settings.GetSettingStr( providerType, providerName, "" );

			// An unknown name gives null rather than an exception; a malformed GUID string still
			// makes new Guid throw FormatException.
			if ( providerGUID == null || providerGUID == "" )
			{
				return null;
			}
			return GetRegisteredProvider( pathToProviders, new Guid(providerGUID) );
		}

		static public IProvider LoadProvider( RegisteredProvider providerInfo )
		{
			ConfigManager settingsMgr = ConfigManager.Instance;
			// Uses InstallDir as the assembly directory, while the config-panel overload uses the
			// providers config path.
			return LoadProvider( settingsMgr.InstallDir, 
				providerInfo );
		}

		static public IProvider LoadProvider( string pathToProviders, RegisteredProvider providerInfo )
		{
			IProvider provider;

			string pathToProvider = Path.Combine( pathToProviders, providerInfo.Assembly );
			DBG.VERBOSE( "LoadProvider - loading assembly: " + Path.GetFileName(pathToProvider) );
			// The assembly is loaded first so that its public key token can be checked before any
			// of its code is instantiated.
			Assembly providerAssembly = System.Reflection.Assembly.LoadFrom( pathToProvider );
			DBG.VERBOSE( "LoadProvider - assembly loaded: " + Path.GetFileName(pathToProvider) );

			// we need to check to see if the provider assembly is
			// really one we trust.  Since we are dynamically loading
			// these things might otherwise be a hole for someone else
			// to gain access.
			if ( !IsAssemblyTrusted(providerAssembly) )
			{
				throw new ConfigurationException("Untrusted Provider found in Providers directory!");
			}

			DBG.VERBOSE( "LoadProvider - creating provider from type: " + Path.GetFileName(pathToProvider) );
			// CreateInstanceFrom loads the class by path, and Unwrap returns the instance; the
			// cast throws InvalidCastException if the class does not implement IProvider.
			ObjectHandle oh = Activator.CreateInstanceFrom( pathToProvider, providerInfo.Class );
			DBG.VERBOSE( "LoadProvider - provider created from type: " + Path.GetFileName(pathToProvider) );

			DBG.VERBOSE( "LoadProvider - unwrapping provider: " + Path.GetFileName(pathToProvider) );
			provider = (IProvider)oh.Unwrap();
			DBG.VERBOSE( "LoadProvider - provider unwrapped: " + Path.GetFileName(pathToProvider) );

			return provider;
		}

		[CLSCompliant(false)]
		static public object LoadProviderConfigPanel( RegisteredProvider providerInfo )
		{
			ConfigManager settingsMgr = ConfigManager.Instance;
			return LoadProviderConfigPanel( settingsMgr.PathToConfig("providers"), 
				providerInfo );
		}

		[CLSCompliant(false)]
		static public object LoadProviderConfigPanel( string pathToProviders, RegisteredProvider providerInfo )
		{
			object oPanel;
			string pathToProvider = Path.Combine( pathToProviders, providerInfo.Assembly );

			Assembly providerAssembly = System.Reflection.Assembly.LoadFrom( pathToProvider );

			// we need to check to see if the provider assembly is
			// really one we trust.  Since we are dynamically loading
			// these things might otherwise be a hole for someone else
			// to gain access.
			if ( !IsAssemblyTrusted(providerAssembly) )
			{
				throw new ConfigurationException("Untrusted Provider found in Providers directory!");
			}

			// A missing panel class for the provider's kind throws before anything is
			// instantiated.
			if (!providerInfo.IsSubscription && providerInfo.PublishConfigPanelClass == null)
			{
				throw new ApplicationException("Publish Provider has no config panel class");
			}

			if (providerInfo.IsSubscription && providerInfo.SubscribeConfigPanelClass == null)
			{
				throw new ApplicationException("Subscription Provider has no config panel class");
			}

	
			ObjectHandle oh = null ;
			
			// IsSubscription picks which of the two panel classes is created.
			if (providerInfo.IsSubscription)
			{
				oh = Activator.CreateInstanceFrom( pathToProvider, providerInfo.SubscribeConfigPanelClass);
			}
			else
			{
				oh = Activator.CreateInstanceFrom( pathToProvider, providerInfo.PublishConfigPanelClass);
			}

			// A null handle is reported as an ApplicationException rather than returned.
			if ( oh != null )
			{
				oPanel = oh.Unwrap();
			}
			else
			{
				throw new ApplicationException("Unable to load provider config panel");
			}

			return oPanel;
		}

		static public bool IsAssemblyTrusted( Assembly a )
		{
			Assembly evriMexAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			// The executing assembly's own public key token is the reference every provider must
			// match.
			byte [] evriMexTokens = evriMexAssembly.GetName().GetPublicKeyToken();

			try
			{   
                byte [] assemblyTokens = a.GetName().GetPublicKeyToken();
                // An assembly with no public key token is rejected and logged as a warning.
                if (assemblyTokens == null)
                {
                    DBG.WARNING("Untrusted assembly: " + a.GetName());
                    return false;
                }

				// Compares byte by byte over the reference token's length; the first differing
				// byte returns false.
				for( int i = 0; i < evriMexTokens.Length; i++ )
				{
					if ( evriMexTokens[i] != assemblyTokens[i] )
					{
						return false;
					}				
				}
				return true;
			}
			catch ( Exception e )
			{
				DBG.ERROR( e.ToString() );
				return false;
			}			
		}
	    #endregion
	}
}
