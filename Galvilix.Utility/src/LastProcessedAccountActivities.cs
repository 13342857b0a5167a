/*
 * Holds nine public long timestamps, one per account activity or news feed poll, with no methods,
 * so callers read and update the fields directly.
 */
namespace Galvilix.Utility
{
    public class LastProcessedAccountActivities
    {
        public long NameChangeTimeStamp;
        public long EmailAddedTimeStamp;
        public long EmailRemovedTimeStamp;
        public long EmptyEmailTimeStamp;
        public long AvatarChangedTimeStamp;
        
        public long AccountNewsRssPollingTimeStamp;
        public long UserNewsRssPollingTimeStamp;
        public long ShareNewsRssPollingTimeStamp;

        public long AccountUpgradeTimeStamp; 
    }
}
