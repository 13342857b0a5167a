// Stand-in for Vista.Api's FolderBrowserDialog (served by no registry), written from its callers
// (012 FileCopySyncProviderConfigPanel, 014 ObraNixConfigPanel, 020 ConfigLatestPictures): picks a folder
// through Windows Forms' own FolderBrowserDialog.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Vista.Api
{
    public class FolderBrowserDialog : Component
    {
        private readonly System.Windows.Forms.FolderBrowserDialog mDialog = new System.Windows.Forms.FolderBrowserDialog();

        public Environment.SpecialFolder RootFolder
        {
            get { return mDialog.RootFolder; }
            set { mDialog.RootFolder = value; }
        }

        public string SelectedPath
        {
            get { return mDialog.SelectedPath; }
            set { mDialog.SelectedPath = value; }
        }

        public DialogResult ShowDialog()
        {
            return mDialog.ShowDialog();
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            return mDialog.ShowDialog(owner);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mDialog.Dispose();
            base.Dispose(disposing);
        }
    }
}
