using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Security.Permissions;

using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
  [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
  [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
  public class ProcessingRule
  {
    public enum Actions
    {
      Include = 1,
      Exclude = 2
    }

    /// <summary>
    /// Shared by every rule and filled by the first rule built with an application ID; later
    /// documents passed to that constructor are ignored.
    /// </summary>
    protected static Hashtable sApplicationTable = null;

    protected bool mEnabled;
    protected Guid mID;
    protected string mDescription;
    protected Actions mAction;           
    protected Guid mProviderID;
    protected string mPath;
    protected Guid mApplicationID;
    protected string[] mFilters;
    protected bool mSubfolders;
    protected PathTree mPathTree = new PathTree();
    protected Hashtable mCustomFields = new Hashtable();

    public bool Enabled { get { return mEnabled; } set { mEnabled = value; } }
    public Guid ID { get { return mID; } set { mID = value; } }
    public string Description { get { return mDescription; } set { mDescription = value; } }
    public Guid ProviderID { get { return mProviderID; } set { mProviderID = value; } }
    public string Path { get { return mPath; } set {  mPath = value; } }
    public string[] Filters { set { mFilters = value; } get { return GetFilters(); } }
    public bool Subfolders { get {  return mSubfolders; } set { mSubfolders = value; } }
    public Hashtable CustomFields { get { return mCustomFields; } set { mCustomFields = value; } }

    public Actions Action
    {
      get
      {
        return mAction;
      }
      set
      {
        mAction = value;
      }
    }

    /// <summary>
    /// Builds a rule that filters by explicit type patterns. The path tree is built here, so
    /// changing Path, Filters or Subfolders afterwards does not change what Matches answers.
    /// </summary>
    public ProcessingRule(bool enabled, Actions action, Guid id, string description, Guid providerID, string path, bool subfolders, string[] filters )
    {
      mEnabled     = enabled;
      mAction      = action;
      mID          = id;
      mDescription = description;
      mProviderID  = providerID;
      mPath        = path;
      mSubfolders  = subfolders;
      mApplicationID = Guid.Empty;
      mFilters     = filters;
      PopulatePathTree();
    }

    /// <summary>
    /// Builds a rule that takes its patterns from an application's file types. Filters stays null
    /// and GetFilters reads the shared application table instead.
    /// </summary>
    public ProcessingRule(bool enabled, Actions action, Guid id, string description, Guid providerID, string path, bool subfolders, Guid applicationID, XmlDocument appDoc )
    {
      if (sApplicationTable == null)
      {
        sApplicationTable = ApplicationInfo.LoadApplicationInfo(appDoc);
      }
      mEnabled     = enabled;
      mAction      = action;
      mID          = id;
      mDescription = description;
      mProviderID  = providerID;
      mPath        = path;        
      mSubfolders  = subfolders;
      mApplicationID= applicationID;
      mFilters     = null;
      PopulatePathTree();
    }


    /// <summary>
    /// Answers from the path tree built at construction, not from the current Path or Filters
    /// values.
    /// </summary>
    public bool Matches( string path )
    {
      return mPathTree.Matches( path );
    }

    public XmlElement CreateElement( XmlDocument doc )
    {
      XmlElement ruleElem = doc.CreateElement( "ProcessingRule" );
      // An empty ID is left out of the XML rather than written as zeros.
      if (mID != Guid.Empty)
      {
        ruleElem.SetAttribute( "ID", mID.ToString() );
      }

      ruleElem.SetAttribute( "Enabled", mEnabled.ToString().ToLower() );

      XmlElement descriptionElem = doc.CreateElement( "Description" );
      descriptionElem.InnerText = mDescription;
      ruleElem.AppendChild( descriptionElem );

      XmlElement pathElem = doc.CreateElement( "Path" );
      pathElem.InnerText = mPath;
      if ( mSubfolders )
        pathElem.SetAttribute( "subfolders", "true" );
      ruleElem.AppendChild( pathElem );

      // An application rule writes only its ApplicationID, never its resolved file types, so
      // reading it back depends on the application table again.
      if ( mApplicationID != Guid.Empty )
      {          
        XmlElement appElem = doc.CreateElement( "ApplicationID" );
        appElem.InnerText = mApplicationID.ToString();
        ruleElem.AppendChild( appElem );
      }
      else
      {
        XmlElement filtersElem = doc.CreateElement( "Filters" );
        XmlElement filetypesElem = doc.CreateElement( "FileTypes" );
        filtersElem.AppendChild( filetypesElem );
        // Only reached for pattern rules, where mFilters comes from the constructor.
        foreach( string filter in mFilters )
        {
          XmlElement typeElem = doc.CreateElement( "Type" );
          typeElem.InnerText = filter;
          filetypesElem.AppendChild( typeElem );;
        }
        ruleElem.AppendChild( filtersElem );
      }

      XmlElement actionElem = doc.CreateElement( "Action" );
      actionElem.InnerText = mAction.ToString();
      ruleElem.AppendChild( actionElem );

      XmlElement providerElem = doc.CreateElement( "ProviderID" );
      providerElem.InnerText = mProviderID.ToString();
      ruleElem.AppendChild( providerElem );

      if ( mCustomFields.Count > 0 )
      {
        XmlElement cfsElem = doc.CreateElement( "CustomFields" );
        foreach( string key in mCustomFields.Keys )
        {
          XmlElement fieldElem = doc.CreateElement( "Field" );
          fieldElem.SetAttribute( "Key",   key );
          // Every custom field value is cast to string, so a value of any other type stops
          // serialization with an InvalidCastException.
          fieldElem.SetAttribute( "Value", (string)mCustomFields[key] );
          cfsElem.AppendChild( fieldElem );
        }
        ruleElem.AppendChild( cfsElem );
      }

      return( ruleElem );
    }      

    /// <summary>
    /// Adds one pattern per file type or filter to the path tree. Returning early on a missing
    /// table or application leaves the tree empty, so the rule then matches nothing.
    /// </summary>
    private void PopulatePathTree()
    {
      if (mApplicationID != Guid.Empty)
      {
        if (sApplicationTable == null)
        {
          DBG.ERROR("Processing rule specified ApplicationID but no application table found.");
          return;
        }

        DBG.INFO("Looking for application id: " + mApplicationID.ToString());
        ApplicationInfo appInfo = sApplicationTable[ mApplicationID ] as ApplicationInfo;
        if ( appInfo == null )
        {
          DBG.ERROR( "Failed to find entry for Application " + mApplicationID );
          return;
        }        

        // "*" stands for every removable drive present at construction. A drive attached later is
        // not covered until the rule is rebuilt.
        if (mPath == "*")
        {
          // Determine all devices to monitor
          IEnumerable drives = MDriveInfo.GetAllDrives();

          foreach (MDriveInfo drive in drives )
          {
            if (drive.DriveType == MDriveInfo.DeviceType.Removable)
            {
              foreach (String subPath in appInfo.FileTypes)
              {
                // Path.Combine joins the drive root and the pattern, so a drive named "E:\" and
                // the pattern "*.doc" give "E:\*.doc".
                mPathTree.Add(System.IO.Path.Combine(drive.Name, subPath), mSubfolders);
              }
            }
          }
        }
        else
        {
          foreach (String subPath in appInfo.FileTypes)
          {
            mPathTree.Add(System.IO.Path.Combine(mPath, subPath), mSubfolders);
          }
        }
      }
      else if (mPath == "*")
      {
        IEnumerable drives = MDriveInfo.GetAllDrives();

        foreach (MDriveInfo drive in drives )
        {
          if (drive.DriveType == MDriveInfo.DeviceType.Removable)
          {
            foreach (String filter in mFilters)
            {
              mPathTree.Add(System.IO.Path.Combine(drive.Name, filter), mSubfolders);
            }
          }
        }
                
      }
      else
      {

        foreach (String filter in mFilters)
        {
          mPathTree.Add(System.IO.Path.Combine(mPath, filter), mSubfolders);
        }
      }
    }

    private string[] GetFilters()
    {
      // A missing application entry yields an empty array rather than null, so callers can always
      // enumerate the result.
      if (mApplicationID != Guid.Empty)
      {
        ApplicationInfo appInfo = sApplicationTable[ mApplicationID ] as ApplicationInfo;
        if ( appInfo == null )
        {
          DBG.ERROR( "Failed to find entry for Application " + mApplicationID );
          return new string[0];
        }

        // Copies the file types into a fresh array, so changes the caller makes to the array do
        // not reach the application entry.
        int count = appInfo.FileTypes.Count;
        string[] filters = new string[count];
        appInfo.FileTypes.CopyTo(filters);

        string s = "";
        foreach (string t in filters )
          s += t + " ";
        DBG.INFO(s);
        
        return filters;
      }
      else
      {
        return mFilters;
      }
    }
  }
}
