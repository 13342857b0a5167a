/*
 * Identifies a share by its name and owner pair, so two instances with equal strings compare and
 * hash as the same.
 */
namespace Galvilix.Utility {
    public class MyShareInfo {
        public string share_owner;
        public string share_name;


        public MyShareInfo() {
        }


        public MyShareInfo(string shareName, string shareOwner) {
            share_name = shareName;
            share_owner = shareOwner;
        }


        public override bool Equals(object obj) {
            bool flag = false;
            if (obj is MyShareInfo) {
                MyShareInfo info = (MyShareInfo) obj;
                if ((share_name == info.share_name) && (share_owner == info.share_owner)) {
                    flag = true;
                }
            }
            return flag;
        }

        public override int GetHashCode() {
            // Needs both fields non-null. XOR gives swapped values the same hash, e.g. name "a"
            // owner "b" and name "b" owner "a".
            return (share_name.GetHashCode() ^ share_owner.GetHashCode());
        }
    }
}
