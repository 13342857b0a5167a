// Namespaces that files of this assembly name in a using line and that hold nothing the files use.

namespace Galvilix.Util { }
namespace Galvilix.UI { }
namespace Galvilix.PIM { }
namespace Galvilix.Model { }
namespace Galvilix.Configuration { }
namespace Utility { }
namespace App { }
namespace Timing { }
namespace Branding { }
namespace Microsoft.Office.Interop.Outlook { }
