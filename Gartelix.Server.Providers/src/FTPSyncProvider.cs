/*
 * Reads FTP connection settings into an FTPConfigurations object and uses them to build and probe
 * an FTP-backed file store. Config fills the shared ftpConfig field from the base class's mConfig
 * table, and CreateFileStore later hands that same object to a factory, so Config must run first.
 * The static helpers ValidateConfiguration, CommitConfiguration and GetAvblSpaceAndChkDirExists
 * each build their own private configuration. Each opens a short-lived FTPFileStoreSync, connects,
 * queries or writes, and disconnects. All of them recover the password the same way: they first
 * try to unprotect it, and if that returns null they keep short stored values as given and blank
 * longer ones. The constructor loads four images once, and the image getters pick the FTPS or
 * plain FTP pair from a useFTPS setting that is read lazily and cached.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security;

using Microsoft.Samples.DPAPI;

using XMLSettings;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Gartelix.Server.Providers
{
  public class FTPSyncProvider : SyncProvidersBase
  {
    private bool IsDisposed = false;

    /// <summary>
    /// Filled by Config and read by CreateFileStore; until Config has run it holds only whatever
    /// defaults FTPConfigurations gives itself.
    /// </summary>
    protected FTPConfigurations ftpConfig = new FTPConfigurations();

    /// <summary>
    /// Loaded once in the constructor, and the same Stream object is handed out on every call. Any
    /// of the four can be null if neither the branding nor the embedded resource supplies an image.
    /// </summary>
    private Stream mFTPImage;
    private Stream mFTPGrayImage;
    private Stream mFTPSImage;
    private Stream mFTPSGrayImage;

    public FTPSyncProvider()
    {
      mFTPImage = GetFTPImage();
      mFTPGrayImage = GetFTPGrayImage();
      mFTPSImage = GetFTPSImage();
      mFTPSGrayImage = GetFTPSGrayImage();

    }

    /// <summary>
    /// Reads in the configuration for this provider from the config file
    /// </summary>
    /// <param name="settings">the configuration hashtable</param>
    public override void Config(Hashtable settings)
    {
      // The finally block parses mConfig even when base.Config throws. If the finally block then
      // throws its own exception, that exception replaces the one from base.Config.
      try
      {
        base.Config(settings);
      }
      finally
      {
        // obtain the FTP server from the config
        if (mConfig.ContainsKey("host"))
        {
          // The cast requires a string value; any other stored type raises InvalidCastException.
          ftpConfig.Host = (string)mConfig["host"];
        }
        else
        {
          // Host, user and password are mandatory and throw when absent, while port, the two base
          // directories and the FTPS flags fall back to defaults.
          throw new GalvilixException("missing server in config file");
        }

        // obtain the FTP port from the config
        if (mConfig.ContainsKey("port"))
        {
          // Convert.ToInt32 accepts numeric values or numeric strings; a value such as "abc"
          // throws FormatException.
          ftpConfig.Port = Convert.ToInt32(mConfig["port"]);
        }
        else
        {
          // The default port for FTP is 21
          ftpConfig.Port = 21;
        }

        if (mConfig.ContainsKey("LeftBaseDir"))
        {
          ftpConfig.LeftBaseDir = (string)mConfig["LeftBaseDir"];
        }
        else
        {
          // The default LeftBaseDir is gartelix.
          ftpConfig.LeftBaseDir = "gartelix";
        }

        if (mConfig.ContainsKey("RightBaseDir"))
        {
          ftpConfig.RightBaseDir = (string)mConfig["RightBaseDir"];
        }
        else
        {
          // A missing RightBaseDir is only logged, and a placeholder directory name is used
          // instead of failing.
          DBG.ERROR("ConfigUserMachine not found in config");
          ftpConfig.RightBaseDir = "unknown user.unknown machine";
        }

        // obtain the FTP user from the config
        if (mConfig.ContainsKey("user"))
        {
          ftpConfig.UserName = (string)mConfig["user"];
        }
        else
        {
          throw new GalvilixException("no user name specified in config");
        }

        if (mConfig.ContainsKey("useFTPS"))
        {
          // Convert.ToBoolean on a string accepts "true" or "false" in any case; any other text
          // throws FormatException.
          ftpConfig.UseFTPS = Convert.ToBoolean(mConfig["useFTPS"]);
        }
        else
        {
          ftpConfig.UseFTPS = false;
        }

        if (mConfig.ContainsKey("secureDataTransfer"))
        {
          ftpConfig.SecureDataTransfer = Convert.ToBoolean(mConfig["secureDataTransfer"]);
        }
        else
        {
          ftpConfig.SecureDataTransfer = false;
        }

        // obtain the FTP password from the config
        if (mConfig.ContainsKey("password"))
        {
          string passwd = (string)mConfig["password"];

          // A key that is present but holds null raises ConfigurationException, unlike a missing
          // key, which raises GalvilixException.
          if (passwd == null)
          {
            throw new ConfigurationException("no password specified in config");
          }
          else
          {
            try
            {
              // When unprotecting yields null, the stored value's length decides the outcome. A
              // 12-character value is used as the password as given. A 30-character value, being
              // longer than 20, becomes an empty password.
              ftpConfig.Password = DataProtection.UnprotectData(passwd);
              if (ftpConfig.Password == null)
              {
                if (passwd.Length > 20)
                  ftpConfig.Password = string.Empty;
                else
                  ftpConfig.Password = passwd;
              }
            }
            catch (Exception ex)
            {
              // Any failure while unprotecting is only logged and leaves an empty password. Config
              // therefore still succeeds, and the problem shows up later when logging in.
              DBG.WARNING(ex.ToString());
              ftpConfig.Password = string.Empty;
            }
          }
        }
        else
        {
          throw new GalvilixException("no password specified in config");
        }

        DBG.INFO("FTPSyncProvider::Config() - Syncing with to: " + ftpConfig.RightBaseDir);
      }
    }


    /// <summary>
    /// Creates the L1 cache for the providerspecific (ftp)
    /// implementation of this provider
    /// </summary>
    protected override IFileStoreSync CreateFileStore()
    {

      FTPFileStoreSyncFactory factory = null;
      FTPFileStoreSync aFTPFileStore = null;

      // When this flag is set, no factory is created and the method returns null.
      if (mUseUserProxyFileStore)
      {
      }
      else
      {
        factory = new FTPFileStoreSyncFactory();
      }

      if (factory != null)
      {
        try
        {
          aFTPFileStore = factory.GetFileStore(ftpConfig);
        }
        catch (SocketException)
        {
          DBG.VERBOSE("User Proxy not available to access ");
        }
      }

      return aFTPFileStore;
    }

    /// <summary>
    /// Are we connected to the FTP server?
    /// </summary>
    /// <returns>true if we are connected.. false otherwise</returns>
    protected override bool IsConnected()
    {
      // Adds nothing to the base check; FTP connectivity is judged entirely by the base class.
      return base.IsConnected();
    }

    /// <summary>
    /// Reports whether the destination is a V1 store; always reports that it is.
    /// </summary>
    /// <param name="server">FTP host</param>
    /// <param name="port">FTP port</param>
    /// <param name="user">FTP username</param>
    /// <param name="password">FTP password</param>
    /// <param name="storeRoot">name of LeftBaseDir</param>
    /// <param name="job">FTP DestDirPath</param>
    /// <returns>always true</returns>
    public static bool IsV1Job(string server, int port, string user, string password, string storeRoot, string job)
    {
      return true;
    }

    /// <summary>
    /// Reports whether the passed in jobpassword is valid; every password is accepted.
    /// this is a static method that does not instantiate the provider before calling
    /// it.
    /// </summary>
    /// <param name="server">FTP host</param>
    /// <param name="port">FTP port</param>
    /// <param name="user">FTP username</param>
    /// <param name="password">FTP userpassword</param>
    /// <param name="storeRoot">name of LeftBaseDir</param>
    /// <param name="job">DestDirPath</param>
    /// <param name="jobPassword">password to validate</param>
    /// <returns>always true</returns>
    public static bool IsPasswordValid(string server, int port, string user, string password, string storeRoot, string job, string jobPassword)
    {
      return true;
    }

    /// <summary>
    /// Checks a candidate configuration from the "ProviderSettings" section by actually connecting.
    /// Unlike Config, a missing LeftBaseDir or RightBaseDir is an error here rather than getting a
    /// default. On success it returns a SpaceInfo with OK status plus the available and used space
    /// reported by the server.
    /// </summary>
    public static SpaceInfo ValidateConfiguration(Settings config)
    {
      FTPConfigurations aFTPConfig = new FTPConfigurations();

      // obtain the FTP server from the config
      aFTPConfig.Host = config.GetSettingStr("ProviderSettings", "host", null);
      if (aFTPConfig.Host == null)
      {
        throw new ConfigurationException("missing hostname config element");
      }

      // obtain the FTP port from the config
      aFTPConfig.Port = config.GetSettingInt("ProviderSettings", "port", 21);

      aFTPConfig.LeftBaseDir = config.GetSettingStr("ProviderSettings", "LeftBaseDir", null);
      if (aFTPConfig.LeftBaseDir == null)
      {
        throw new ConfigurationException("missing Source Directory config element");
      }

      aFTPConfig.RightBaseDir = config.GetSettingStr("ProviderSettings", "RightBaseDir", null);
      if (aFTPConfig.RightBaseDir == null)
      {
        throw new ConfigurationException("missing Dest Directory config element");
      }

      // obtain the FTP user from the config
      aFTPConfig.UserName = config.GetSettingStr("ProviderSettings", "user", null);
      if (aFTPConfig.UserName == null)
      {
        throw new ConfigurationException("missing User Name config element");
      }

      // The FalseString default means an absent key yields false rather than throwing.
      aFTPConfig.UseFTPS = Convert.ToBoolean(config.GetSettingStr("ProviderSettings", "useFTPS", bool.FalseString));
      aFTPConfig.SecureDataTransfer = Convert.ToBoolean(config.GetSettingStr("ProviderSettings", "secureDataTransfer", bool.FalseString));

      // obtain the FTP password from the config
      string passwd = config.GetSettingStr("ProviderSettings", "password", null);

      if (passwd == null)
      {
        throw new ConfigurationException("missing Password config element");
      }

      // Pre-set to empty so the password stays empty if UnprotectData throws, since the catch
      // below only logs.
      aFTPConfig.Password = string.Empty;
      try
      {
        aFTPConfig.Password = DataProtection.UnprotectData(passwd);
        if (aFTPConfig.Password == null)
        {
          if (passwd.Length > 20)
            aFTPConfig.Password = string.Empty;
          else
            aFTPConfig.Password = passwd;
        }
      }
      catch (Exception ex)
      {
        DBG.WARNING(ex.ToString());
      }
      
      try
      {
        // The product key is hashed only when it is non-empty; an empty key passes an empty string
        // to ConnectFTPDir. A null key makes Length throw, and that exception is wrapped by the
        // final catch.
        string productKey = Galvilix.Utility.ConfigManager.Instance.ProductKey;
        string hashedProductKey = string.Empty;
        if (productKey.Length > 0)
        {
          hashedProductKey = Galvilix.Utility.Encryptor.HashFromString(productKey);  
        }

        using (FTPFileStoreSync aFTPFileStore = new FTPFileStoreSync(aFTPConfig))
        {
          // The encryption password defaults to an empty string and is unprotected only when it
          // has content.
          string encryptionPassword = config.GetSettingStr("ProviderSettings", "encryption_password", string.Empty);
          if (encryptionPassword != null && encryptionPassword != string.Empty)
          {
            encryptionPassword = DataProtection.UnprotectData(encryptionPassword);
          }
          
          aFTPFileStore.ConnectFTPDir(hashedProductKey, encryptionPassword);

          // Space figures are read before ValidateFTP runs; if validation then throws, this
          // SpaceInfo is dropped and the exception goes through the catches below.
          SpaceInfo si = new SpaceInfo(ProviderDestinationStatus.OK, true,
              aFTPFileStore.GetAvailableSpaceonFTP(), aFTPFileStore.GetUsedSpaceonFTP(), 0);

          aFTPFileStore.ValidateFTP();
          aFTPFileStore.DoDisconnectFTPDir();
          aFTPFileStore.Dispose();
          return si;
        }
      }
      catch(LoginException)
      {
         throw;
      }
      catch(FtpProtocolErrorException)
      {
         throw;
      }
      catch (ServiceNotRespondingException)
      {
        throw;
      }
      catch (ConfigurationException)
      {
        throw;
      }
      catch (Exception ex)
      {
        // The exception types caught above are rethrown unchanged so callers can tell them apart.
        // Anything else becomes a ConfigurationException that keeps the cause as its inner
        // exception.
        throw new ConfigurationException("Failed to connect to destination", ex);
      }
      
    }

    /// <summary>
    /// Prepares the destination by connecting and writing an identifier file for this instance. It
    /// reads a raw Hashtable, where a missing key reads as null. Missing string keys therefore
    /// throw, but Convert.ToInt32(null) yields 0, so a missing port becomes 0 rather than 21, and
    /// missing FTPS flags become false.
    /// </summary>
    public static void CommitConfiguration(Hashtable config, RuleTask task)
    {
      FTPConfigurations aFTPConfig = new FTPConfigurations();

      // obtain the FTP server from the config
      aFTPConfig.Host = (string)config["host"];
      if (aFTPConfig.Host == null)
      {
        throw new ConfigurationException("missing hostname config element");
      }

      // obtain the FTP port from the config
      aFTPConfig.Port = Convert.ToInt32(config["port"]);

      aFTPConfig.LeftBaseDir = (string)config["LeftBaseDir"];
      if (aFTPConfig.LeftBaseDir == null)
      {
        throw new ConfigurationException("missing Source Directory config element");
      }

      aFTPConfig.RightBaseDir = (string)config["RightBaseDir"];
      if (aFTPConfig.RightBaseDir == null)
      {
        throw new ConfigurationException("missing Dest Directory config element");
      }

      // obtain the FTP user from the config
      aFTPConfig.UserName = (string)config["user"];
      if (aFTPConfig.UserName == null)
      {
        throw new ConfigurationException("missing User Name config element");
      }

      aFTPConfig.UseFTPS = Convert.ToBoolean(config["useFTPS"]);
      aFTPConfig.SecureDataTransfer = Convert.ToBoolean(config["secureDataTransfer"]);

      // obtain the FTP password from the config
      string passwd = (string)config["password"];

      if (passwd == null)
      {
        throw new ConfigurationException("missing Password config element");
      }

      // A missing InstanceID is logged and replaced by a placeholder, and that placeholder is what
      // StoreIdentifierFile writes to the store.
      string instanceid = (string)config["InstanceID"];
      if(instanceid == null)
      {
        DBG.ERROR("FTPSyncProvider::CommitConfiguration - ConfigUserMachine not found in config");
        instanceid = "unknown user.unknown machine";
      }

      aFTPConfig.Password = string.Empty;
      try
      {
        aFTPConfig.Password = DataProtection.UnprotectData(passwd);
        if (aFTPConfig.Password == null)
        {
          if (passwd.Length > 20)
            aFTPConfig.Password = string.Empty;
          else
            aFTPConfig.Password = passwd;
        }
      }
      catch (Exception ex)
      {
        DBG.WARNING("FTPSyncProvider::CommitConfiguration - " + ex.Message);
      }

      try
      {
        string productKey = Galvilix.Utility.ConfigManager.Instance.ProductKey;
        string hashedProductKey = string.Empty;
        if (productKey.Length > 0)
        {
          hashedProductKey = Galvilix.Utility.Encryptor.HashFromString(productKey);  
        }

        using (FTPFileStoreSync aFTPFileStore = new FTPFileStoreSync(aFTPConfig))
        {
          string encryptionPassword = config["encryption_password"] as string;
          if (encryptionPassword != null && encryptionPassword != string.Empty)
          {
            encryptionPassword = DataProtection.UnprotectData(encryptionPassword);
          }

          // A false result throws ConfigurationException inside the try. This method has no
          // ConfigurationException catch, so the final catch wraps it again as "Failed to connect
          // to destination".
          bool flag = aFTPFileStore.ConnectFTPDir(hashedProductKey, encryptionPassword);
          if (flag)
          {
            // Only after a successful connect does the method write the identifier file, ping the
            // store and disconnect, in that order.
            aFTPFileStore.StoreIdentifierFile(instanceid);
            aFTPFileStore.Ping();
            aFTPFileStore.DoDisconnectFTPDir();
          }
          else
          {
            throw new ConfigurationException("Failed to connect to store");
          }
        }
      }
      catch (PasswordException ex )
      {
        // We need to talk with a user interface first to get the passowrd as required by the store.
        throw new UserInterventionRequiredException( ResultCode.BAD_PASSWORD , "Password invalid", ex );
      }
      catch(LoginException)
      {
         throw;
      }
      catch(FtpProtocolErrorException)
      {
         throw;
      }
      catch( ServiceNotRespondingException )
      {
         throw;
      }
      catch (Exception ex)
      {
        throw new ConfigurationException("Failed to connect to destination", ex);
      }
    }

    /// <summary>
    /// Loads the instance's settings file by id and builds the configuration with the same rules as
    /// ValidateConfiguration. It connects without a product key or encryption password. It returns
    /// a two-element ArrayList: index 0 is the available space as a boxed ulong, and index 1 is
    /// whether dirPath exists as a boxed bool. Callers must unbox the entries in that order and
    /// with those types.
    /// </summary>
    public static ArrayList GetAvblSpaceAndChkDirExists(string id, string dirPath, MDriveType dirDriveType)
    {
      string settingsfile = ConfigManager.Instance.PathToInstanceSettings(id);
      Settings configfile = new Settings("", settingsfile);
      settingsfile = string.Empty;

      FTPConfigurations aFTPConfig = new FTPConfigurations();

      // obtain the FTP server from the config
      aFTPConfig.Host = configfile.GetSettingStr("ProviderSettings", "host", null);
      if (aFTPConfig.Host == null)
      {
        throw new ConfigurationException("missing hostname config element");
      }

      // obtain the FTP port from the config
      aFTPConfig.Port = configfile.GetSettingInt("ProviderSettings", "port", 21);

      aFTPConfig.LeftBaseDir = configfile.GetSettingStr("ProviderSettings", "LeftBaseDir", null);
      if (aFTPConfig.LeftBaseDir == null)
      {
        throw new ConfigurationException("missing Source Directory config element");
      }

      aFTPConfig.RightBaseDir = configfile.GetSettingStr("ProviderSettings", "RightBaseDir", null);
      if (aFTPConfig.RightBaseDir == null)
      {
        throw new ConfigurationException("missing Dest Directory config element");
      }

      // obtain the FTP user from the config
      aFTPConfig.UserName = configfile.GetSettingStr("ProviderSettings", "user", null);
      if (aFTPConfig.UserName == null)
      {
        throw new ConfigurationException("missing User Name config element");
      }

      aFTPConfig.UseFTPS = Convert.ToBoolean(configfile.GetSettingStr("ProviderSettings", "useFTPS", bool.FalseString));
      aFTPConfig.SecureDataTransfer = Convert.ToBoolean(configfile.GetSettingStr("ProviderSettings", "secureDataTransfer", bool.FalseString));

      // obtain the FTP password from the config
      string passwd = configfile.GetSettingStr("ProviderSettings", "password", null);

      if (passwd == null)
      {
        throw new ConfigurationException("missing Password config element");
      }

      aFTPConfig.Password = string.Empty;
      try
      {
        aFTPConfig.Password = DataProtection.UnprotectData(passwd);
        if (aFTPConfig.Password == null)
        {
          if (passwd.Length > 20)
            aFTPConfig.Password = string.Empty;
          else
            aFTPConfig.Password = passwd;
        }
      }
      catch (Exception ex)
      {
        DBG.WARNING(ex.ToString());
      }

      try
      {
        using (FTPFileStoreSync aFTPFileStore = new FTPFileStoreSync(aFTPConfig))
        {
          aFTPFileStore.ConnectFTPDir();
          ulong avblspaceinftp = aFTPFileStore.GetAvailableSpaceonFTP();
          // The directory check is given both the path and its drive type, and their meaning is
          // left to ExistsDirectory.
          bool ftpdirexists = aFTPFileStore.ExistsDirectory(dirPath, dirDriveType);
          aFTPFileStore.DoDisconnectFTPDir();
          aFTPFileStore.Dispose();

          ArrayList al = new ArrayList();
          al.Add(avblspaceinftp);
          al.Add(ftpdirexists);

          return al;
        }
      }
      catch (LoginException)
      {
        throw;
      }
      catch (FtpProtocolErrorException)
      {
        throw;
      }
      catch (ServiceNotRespondingException)
      {
        throw;
      }
      catch (ConfigurationException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new ConfigurationException("Failed to connect to destination", ex);
      }
    }

    /// <summary>
    /// Prefers a branding-supplied image and falls back to a resource embedded in this assembly.
    /// The other three image getters follow the same pattern with their own image type and resource
    /// name.
    /// </summary>
    private Stream GetFTPImage()
    {
      Branding branding = Branding.Instance;

      // A null result from branding means no override exists, which triggers the embedded-resource
      // fallback.
      Stream stream = branding.GetImageStream(Branding.ImageType.RuleProviderFtp);
      if (stream == null)
      {
        Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
        // The resource name must match the embedded file's namespace-qualified name exactly, or
        // the result is null.
        stream = thisExe.GetManifestResourceStream("Gartelix.Server.Providers.ftp.png");
      }
      return stream;
    }

    private Stream GetFTPGrayImage()
    {
      Branding branding = Branding.Instance;

      Stream stream = branding.GetImageStream(Branding.ImageType.RuleProviderFtpGray);
      if (stream == null)
      {
        Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
        stream = thisExe.GetManifestResourceStream("Gartelix.Server.Providers.ftp_gray.png");
      }
      return stream;
    }

    private Stream GetFTPSImage()
    {
      Branding branding = Branding.Instance;

      Stream stream = branding.GetImageStream(Branding.ImageType.RuleProviderFtps);
      if (stream == null)
      {
        Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
        stream = thisExe.GetManifestResourceStream("Gartelix.Server.Providers.ftps.png");
      }
      return stream;
    }

    private Stream GetFTPSGrayImage()
    {
      Branding branding = Branding.Instance;

      Stream stream = branding.GetImageStream(Branding.ImageType.RuleProviderFtpsGray);
      if (stream == null)
      {
        Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
        stream = thisExe.GetManifestResourceStream("Gartelix.Server.Providers.ftps_gray.png");
      }
      return stream;
    }

    /// <summary>
    /// Shared by GetImageStream and GetGrayImageStream: whichever runs first reads the setting for
    /// both. Later changes to useFTPS are not picked up by this instance.
    /// </summary>
    private bool mUseFTPS;
    private bool mCheckedFTP = false;  // The code only checks for FTP Secure once.

    public override System.IO.Stream GetImageStream()
    {
      if (!mCheckedFTP)
      {
        // Reads the setting through mInstanceID, so the instance id must be set before the first
        // image request; an absent key counts as false.
        mUseFTPS = Convert.ToBoolean(InstanceManager.Instance.GetSettingStr(mInstanceID, "ProviderSettings", "useFTPS", bool.FalseString));
        mCheckedFTP = true;
        DBG.INFO("FTPSyncProvider::GetImageStream() - Use FTPS = " + mUseFTPS.ToString());
      }

      if (mUseFTPS)
      {
        return mFTPSImage;
      }

      // Returns the same preloaded stream object each time, which may be null if no image was
      // found in the constructor.
      return mFTPImage;
    }

    public override System.IO.Stream GetGrayImageStream()
    {
      if (!mCheckedFTP)
      {
        mUseFTPS = Convert.ToBoolean(InstanceManager.Instance.GetSettingStr(mInstanceID, "ProviderSettings", "useFTPS", bool.FalseString));
        mCheckedFTP = true;
        DBG.INFO("FTPSyncProvider::GetGrayImageStream() - Use FTPS = " + mUseFTPS.ToString());
      }

      if (mUseFTPS)
      {
        return mFTPSGrayImage;
      }

      // Gray variant of the same choice: the FTPS gray image when FTPS is on, otherwise the plain
      // FTP gray image.
      return mFTPGrayImage;
    }

    /// <summary>
    /// Read only by CreateFileStore, where true leaves it without a factory; here it is only
    /// initialised to false.
    /// </summary>
    private bool mUseUserProxyFileStore = false;


  }
}
