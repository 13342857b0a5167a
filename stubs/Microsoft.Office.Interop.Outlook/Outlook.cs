// Stand-in for the Outlook interop assembly (Outlook is a host program that does not run here), written from its
// callers: 020 OutlookAddressBook.cs names OlDefaultFolders; 028 iPodFileStore.cs walks folders through the same
// type library imported under the namespace Interop.Outlook; 030 IOLPIMBase.cs imports the namespace only.
// Plain: the types describe Outlook's folders, and with no Outlook nothing here hands one out.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }
}

namespace Interop.Outlook
{
    public interface Items : IEnumerable
    {
        int Count { get; }
        Items Restrict(string filter);
    }

    public interface MAPIFolder
    {
        string FullFolderPath { get; }
        Items Items { get; }
        /// <summary>The subfolders, each a MAPIFolder.</summary>
        IEnumerable Folders { get; }
    }
}
