/*
 * Pairs a share owner with a share name as a value key: two filters are equal when both strings
 * match exactly (ordinal, case-sensitive), and the hash combines both parts so equal filters hash
 * alike in sets and dictionaries.
 */
namespace Galvilix.Utility
{
    //wrapper class to easily compare a share feed information
    public class ShareFeedFilter
    {
        private string _mShareOwner;

        public string MShareOwner
        {
            get { return _mShareOwner; }
            set { _mShareOwner = value; }
        }

        private string _mShareName;

        public string MShareName
        {
            get { return _mShareName; }
            set { _mShareName = value; }
        }

        public ShareFeedFilter(string shareOwner, string shareName)
        {
            MShareOwner = shareOwner;
            MShareName = shareName;
        }

        public override bool Equals(object obj)
        {
            bool retVal = false;
            if (obj is ShareFeedFilter)
            {
                ShareFeedFilter sff = (ShareFeedFilter)obj;
                // Any object that is not a ShareFeedFilter, null included, gives false; two null
                // names or two null owners count as matching.
                if (this.MShareName == sff.MShareName &&
                        this.MShareOwner == sff.MShareOwner)
                    retVal = true;
            }
            return retVal;
        }

        public override int GetHashCode()
        {
            // A null part counts as 0, and XOR makes ("a","b") and ("b","a") hash the same; both
            // properties stay settable, so a filter must not change while it is a key in a hashed
            // collection.
            return (this._mShareOwner == null ? 0 : this._mShareOwner.GetHashCode()) ^ (this._mShareName == null ? 0 : this._mShareName.GetHashCode());
        }
    }
    
}
