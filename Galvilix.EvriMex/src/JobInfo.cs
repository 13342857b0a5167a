using System;

namespace Galvilix.EvriMex
{
  /// <summary>
  /// Serializable so that instances cross the remoting boundary by value.
  /// </summary>
  [Serializable()]
  public class JobInfo 
  {
    /// <summary>
    /// Set this to true or false to indicate whether the stage is encrypted or not
    /// </summary>
    public bool IsEncrypted 
    {
      get { return mEncrypted; } 
      set { mEncrypted = value; }
    }
    public string Name
    {
      get { return mName; }
    }
    public string OwnerToken
    {
      get { return mOwnerToken; }
    }
    public System.Version StoreVersion
    {
      get { return mVersion; }
    }

    /// <summary>
    /// Leaves every field at its default, and afterwards only IsEncrypted can be changed.
    /// </summary>
    public JobInfo() { }

    /// <summary>
    /// The values are fixed here, since Name, OwnerToken and StoreVersion have no setters.
    /// </summary>
    public JobInfo( bool encrypted, string name, string ownerToken, Version version)
    {
      mEncrypted = encrypted;
      mName = name;
      mOwnerToken = ownerToken;
      mVersion = version;
    }

    // Members
    private bool mEncrypted;
    private string mName;
    private string mOwnerToken;
    private System.Version mVersion;
  }
}
