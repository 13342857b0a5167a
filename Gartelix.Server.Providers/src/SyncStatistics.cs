/*
 * Declares SyncStatistics as an empty public class with no members.
 */
namespace Gartelix.Server.Providers
{
    public class SyncStatistics
    {
    }
}
