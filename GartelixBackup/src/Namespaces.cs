// Namespaces this part's files name in a using line only; none of their types is used.
namespace Gartelix.Client { }
namespace Gartelix.Client.DataAccess { }
namespace Gartelix.Client.DriveDetection { }
namespace Gartelix.Client.UI.Backup { }
namespace Gartelix.Client.UI.Dialogs { }
namespace Gartelix.Client.UI.TrayBar { }
namespace Gartelix.Utilities { }
namespace Galvilix.BMU.Properties { }
namespace Galvilix.EvriMex.Actions { }
namespace Galvilix.Interop.Structs { }
namespace Galvilix.Utility.Configuration { }
namespace Galvilix.Utility.Framework { }
namespace Galvilix.Utility.Resources { }
namespace InteropUser32 { }
