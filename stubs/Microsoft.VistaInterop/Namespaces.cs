// Stand-in for Microsoft.VistaInterop (Vista shell interop, served by no registry), written from its only
// caller, 020 ScheduleBackup.cs, which imports the two namespaces below and uses none of their members.
// The stand-in holds nothing more than the namespaces.
namespace Microsoft.VistaInterop.ShellObj
{
    internal static class Namespace
    {
    }
}

namespace Microsoft.VistaInterop.ShellAPI
{
    internal static class Namespace
    {
    }
}
