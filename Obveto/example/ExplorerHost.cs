using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Obveto.ContextMenuExt;

namespace Obveto.Example
{
    /// <summary>
    /// Does Explorer's part for the Obveto context menu, and no more: creates the extension's COM
    /// class, initialises it with the selected items (an HDROP) or a folder (an item id list), asks
    /// it to fill a popup menu, lists the menu and invokes its commands.
    ///   mono ObvetoHost.exe [--background FOLDER | PATH...] [--invoke TEXT]... [--invoke-all]
    /// </summary>
    public class ExplorerHost
    {
        public const int FirstCommandId = 1000;
        public const uint CMF_EXPLORE = 0x4;

        public class MenuEntry
        {
            public int Depth;
            public string Text;
            public uint Id;
            public bool Enabled, Separator, Popup;
        }

        [DllImport("user32.dll")]
        static extern IntPtr CreatePopupMenu();
        [DllImport("user32.dll")]
        static extern int GetMenuItemCount(IntPtr hMenu);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool GetMenuItemInfo(IntPtr hMenu, uint item, bool byPosition, ref MENUITEMINFO mii);

        private readonly Obveto.ContextMenuExt.ContextMenu extension = new Obveto.ContextMenuExt.ContextMenu();
        private readonly IntPtr hMenu = CreatePopupMenu();
        public readonly List<MenuEntry> Items = new List<MenuEntry>();

        /// <summary>Explorer hands paths in Windows form; under MONO_IOMAP=all they reach the same files.</summary>
        public static string ShellPath(string path)
        {
            return Path.GetFullPath(path).Replace('/', '\\');
        }

        /// <summary>Right-click on selected files or folders: a data object offering CF_HDROP.</summary>
        public uint Select(params string[] paths)
        {
            IntPtr dataObject = Marshal.GetIUnknownForObject(new HDropDataObject(paths));
            return ((IShellExtInit)extension).Initialize(IntPtr.Zero, dataObject, 0);
        }

        /// <summary>Right-click on a folder's background: only the folder's item id list.</summary>
        public uint OpenFolder(string folder)
        {
            // One SHITEMID per path name (cb, then the name, NUL-ended), closed by cb = 0.
            MemoryStream ids = new MemoryStream();
            foreach (string name in ShellPath(folder).Split('\\'))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(name + "\0");
                ids.Write(BitConverter.GetBytes((ushort)(bytes.Length + 2)), 0, 2);
                ids.Write(bytes, 0, bytes.Length);
            }
            ids.Write(new byte[2], 0, 2);
            IntPtr pidl = Marshal.AllocHGlobal((int)ids.Length);
            Marshal.Copy(ids.ToArray(), 0, pidl, (int)ids.Length);
            return ((IShellExtInit)extension).Initialize(pidl, IntPtr.Zero, 0);
        }

        public int QueryContextMenu()
        {
            int result = ((IContextMenu)extension).QueryContextMenu(hMenu, 0, FirstCommandId, 0x7FFF, CMF_EXPLORE);
            Items.Clear();
            ReadMenu(hMenu, 0);
            return result;
        }

        private void ReadMenu(IntPtr menu, int depth)
        {
            for (int i = 0; i < GetMenuItemCount(menu); i++)
            {
                MENUITEMINFO mii = new MENUITEMINFO();
                mii.cbSize = (uint)Marshal.SizeOf(typeof(MENUITEMINFO));
                mii.fMask = (uint)(MIIM.FTYPE | MIIM.STATE | MIIM.ID | MIIM.SUBMENU | MIIM.STRING);
                mii.dwTypeData = new string(' ', 260);
                mii.cch = 260;
                GetMenuItemInfo(menu, (uint)i, true, ref mii);
                MenuEntry entry = new MenuEntry();
                entry.Depth = depth;
                entry.Text = mii.cch > 0 ? mii.dwTypeData : "";
                entry.Id = mii.wID;
                entry.Enabled = (mii.fState & (uint)(MF.GRAYED | MF.DISABLED)) == 0;
                entry.Separator = (mii.fType & (uint)MF.SEPARATOR) != 0;
                entry.Popup = mii.hSubMenu != IntPtr.Zero;
                Items.Add(entry);
                if (entry.Popup)
                    ReadMenu(mii.hSubMenu, depth + 1);
            }
        }

        /// <summary>Invokes the first enabled command with this text, as a click on it would.</summary>
        public MenuEntry Invoke(string text)
        {
            MenuEntry entry = Items.Find(e => e.Text == text && e.Enabled && !e.Popup && !e.Separator);
            if (entry == null)
                throw new ArgumentException("No enabled command \"" + text + "\" in the menu.");
            Invoke(entry);
            return entry;
        }

        public void Invoke(MenuEntry entry)
        {
            CMINVOKECOMMANDINFO info = new CMINVOKECOMMANDINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(CMINVOKECOMMANDINFO));
            info.verb = entry.Id - FirstCommandId;
            info.nShow = 1;
            IntPtr pici = Marshal.AllocHGlobal((int)info.cbSize);
            Marshal.StructureToPtr(info, pici, false);
            ((IContextMenu)extension).InvokeCommand(pici);
            Marshal.FreeHGlobal(pici);
        }

        /// <summary>Lets work the commands started on pool threads finish, as a running Explorer would.</summary>
        public static void WaitForPoolThreads()
        {
            int maxWorkers, maxIo, workers, io;
            ThreadPool.GetMaxThreads(out maxWorkers, out maxIo);
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(100);
                ThreadPool.GetAvailableThreads(out workers, out io);
                if (workers == maxWorkers)
                    break;
            }
        }

        [STAThread]
        public static int Main(string[] args)
        {
            ExplorerHost host = new ExplorerHost();
            List<string> paths = new List<string>(), verbs = new List<string>();
            string background = null;
            bool all = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--background" && i + 1 < args.Length) background = args[++i];
                else if (args[i] == "--invoke" && i + 1 < args.Length) verbs.Add(args[++i]);
                else if (args[i] == "--invoke-all") all = true;
                else paths.Add(args[i]);
            }
            if (background == null && paths.Count == 0)
            {
                Console.Error.WriteLine("usage: mono ObvetoHost.exe [--background FOLDER | PATH...] [--invoke TEXT]... [--invoke-all]");
                return 2;
            }
            uint init = background != null ? host.OpenFolder(background) : host.Select(paths.ToArray());
            Console.WriteLine("Initialize: 0x" + init.ToString("X8"));
            Console.WriteLine("QueryContextMenu: " + host.QueryContextMenu());
            foreach (MenuEntry e in host.Items)
                Console.WriteLine(new string(' ', 2 * e.Depth) + (e.Separator ? "-----" : (e.Popup ? "" : "[" + e.Id + "] ")
                    + e.Text + (e.Popup ? " >" : "") + (e.Enabled ? "" : " (disabled)")));
            if (all)
                foreach (MenuEntry e in host.Items)
                    if (e.Enabled && !e.Popup && !e.Separator)
                        verbs.Add(e.Text);
            foreach (string verb in verbs)
            {
                Console.WriteLine("InvokeCommand: " + verb);
                host.Invoke(verb);
                Application.DoEvents();
                List<Form> opened = new List<Form>();
                foreach (Form form in Application.OpenForms)
                    opened.Add(form);
                foreach (Form form in opened)
                {
                    Console.WriteLine("  window opened: " + form.Text + " (" + form.GetType().Name + ")");
                    form.Close();
                }
            }
            WaitForPoolThreads();
            return 0;
        }
    }

    /// <summary>The selection as Explorer hands it: CF_HDROP in an HGLOBAL (DROPFILES + UTF-16 names).</summary>
    class HDropDataObject : System.Runtime.InteropServices.ComTypes.IDataObject
    {
        private readonly IntPtr hDrop;

        public HDropDataObject(string[] paths)
        {
            StringBuilder names = new StringBuilder();
            foreach (string path in paths)
                names.Append(ExplorerHost.ShellPath(path)).Append('\0');
            names.Append('\0');
            byte[] list = Encoding.Unicode.GetBytes(names.ToString());
            const int header = 20; // pFiles, pt.x, pt.y, fNC, fWide
            hDrop = Marshal.AllocHGlobal(header + list.Length);
            Marshal.WriteInt32(hDrop, 0, header);
            Marshal.WriteInt32(hDrop, 4, 0);
            Marshal.WriteInt32(hDrop, 8, 0);
            Marshal.WriteInt32(hDrop, 12, 0);
            Marshal.WriteInt32(hDrop, 16, 1);
            Marshal.Copy(list, 0, hDrop + header, list.Length);
        }

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            if (format.cfFormat != 15 || (format.tymed & TYMED.TYMED_HGLOBAL) == 0)
                throw new COMException("Format not offered", unchecked((int)0x80040064)); // DV_E_FORMATETC
            medium = new STGMEDIUM();
            medium.tymed = TYMED.TYMED_HGLOBAL;
            medium.unionmember = hDrop;
        }

        public int QueryGetData(ref FORMATETC format) { return format.cfFormat == 15 ? 0 : unchecked((int)0x80040064); }
        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium) { throw new NotImplementedException(); }
        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut) { throw new NotImplementedException(); }
        public void SetData(ref FORMATETC format, ref STGMEDIUM medium, bool release) { throw new NotImplementedException(); }
        public IEnumFORMATETC EnumFormatEtc(DATADIR direction) { throw new NotImplementedException(); }
        public int DAdvise(ref FORMATETC format, ADVF advf, IAdviseSink sink, out int connection) { throw new NotImplementedException(); }
        public void DUnadvise(int connection) { throw new NotImplementedException(); }
        public int EnumDAdvise(out IEnumSTATDATA enumAdvise) { throw new NotImplementedException(); }
    }
}
