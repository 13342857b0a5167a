// Namespaces that files of this assembly name in a using line and that hold nothing the files use.

namespace Galvilix.BMU.Payload { }
namespace Galvilix.BMU.Properties { }
namespace Galvilix.BMU.Providers { }
namespace Galvilix.BMU.Resources { }
namespace Galvilix.Util { }
namespace Galvilix.EvriMex.Services { }
namespace Galvilix.EvriMex.UserSetup { }
namespace Galvilix.Utility.IO { }
