/*
 * A DotNetBar text box that trims its text when focus leaves it and can show or clear an error
 * icon beside itself through its own ErrorProvider.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using DevComponents.DotNetBar.Validator;
using DevComponents.DotNetBar.Controls;

namespace Galvilix.Utility
{
    public class TextBoxEx : TextBoxX
    {
        public string OriginalText = string.Empty;

        private ErrorProvider mErrorProvider;
        private System.ComponentModel.IContainer components;

        public TextBoxEx()
        {
            this.InitializeComponent();
        }

        protected override void OnLeave(EventArgs e)
        {            
            // Trimmed before the base Leave handling, so Leave handlers see the trimmed text.
            this.Text = this.Text.Trim();

            base.OnLeave(e);
        }

        public void ClearError()
        {
            this.mErrorProvider.Clear();
        }

        public void SetError(string errorMsg)
        {
            // Clearing first means only the newest message is shown.
            this.mErrorProvider.Clear();
            this.mErrorProvider.SetError(this, errorMsg);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // TextBoxEx
            // 
            ((System.ComponentModel.ISupportInitialize)(this.mErrorProvider)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
