/*
 * Provides a static check on a settings file, reached only through IsProviderMIB, because the
 * private constructor blocks instances.
 */
using System;
using Galvilix.EvriMex;
using System.IO;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
  public class MIBSupport
  {
    private MIBSupport()
    {}

    public static bool IsProviderMIB(string pathToSettings)
    {
      try
      {
        // The file name without its extension is passed as the first argument of the settings
        // lookup. The method returns false whether that lookup succeeds or throws, and any
        // exception is logged.
        string name = Path.GetFileNameWithoutExtension(pathToSettings);
        InstanceManager.Instance.GetSettingStr(name, "Instance", "Name", string.Empty);

        return false;
      }
      catch (Exception e)
      {
        DBG.ERROR(e.ToString());
        return false;
      }
    }
    
  }
}
