/*
 * Immutable pairing of a path with whether it names a file or a folder. This is the unit
 * TaggingEngine queues; its duplicate checks compare both members, so one path can be pending once
 * as each type.
 */
namespace Galvilix.EvriMex
{
    /// <summary>
    /// TaggingStackItem class
    /// </summary>
    public class TaggingStackItem
    {
        private string mPath;
        private ItemTypes mItemType;
        public enum ItemTypes
        {
            FILE,
            FOLDER
        }

        public TaggingStackItem(string path, ItemTypes itemType)
        {
            mPath = path;
            mItemType = itemType;
        }

       public string Path
       {
           get
           {
               return this.mPath;
           }
       }

       public ItemTypes ItemType
       {
           get
           {
               return this.mItemType;
           }
       }
    }
}
