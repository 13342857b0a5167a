/*
 * Prompts for a password in a branded form, localized through the UI culture named in the
 * application settings. The constructor sets that culture, builds the controls, tries to attach
 * the form to an owner window whose handle is stored in the registry, then applies branding. OK
 * closes the dialog only when the text has at least four characters and PasswordConfirmed, which
 * subclasses may override, agrees; Cancel closes with Cancel. The owner link is cleared on closing
 * and again in Dispose.
 */
namespace Galvilix.EvriMex.UI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Configuration;
	using System.Threading;
	using Galvilix.Utility;
	using Microsoft.Win32;

	public class AskPassword : System.Windows.Forms.Form
	{
		/// <summary>
		/// Public so the caller can read the entered text after the dialog closes.
		/// </summary>
		public TextBox Password;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Label label2;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Message texts come from the FormStrings resources, resolved with the UI culture set in
		/// the constructor.
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AskPassword));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.Password = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = false;
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnOK.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// Password
			// 
			resources.ApplyResources(this.Password, "Password");
			this.Password.Name = "Password";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// AskPassword
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.Password);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AskPassword";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AskPassword_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public AskPassword()
		{
			// Set before InitializeComponent so the designer resources load in that culture; a
			// missing setting makes the CultureInfo constructor throw.
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

			// Required for Windows Form Designer support
			InitializeComponent();

			Init();
			DoBranding();
		}

		void Init()
		{
			// Under a debugger no owner is looked up, and the form stays unowned.
			if ( System.Diagnostics.Debugger.IsAttached )
			{
				return;
			}
			IntPtr HWND = IntPtr.Zero;

			try
			{
				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(ConfigurationManager.AppSettings["Gartelix.RegistryBase"], true) )
				{
					if ( regKey != null )
					{
						// The ProgressWindow value is read as a window handle, with 0 when absent,
						// leaving HWND at zero.
						HWND = new IntPtr( Convert.ToInt64( regKey.GetValue("ProgressWindow", 0) ) );
					}
				}
			}
			catch ( Exception e )
			{
				DBG.ERROR( "AskPassword::Init() - " + e.ToString() );
			}

			if ( HWND != IntPtr.Zero )
			{
				// FromHandle finds a control only for a window this process owns; otherwise the
				// form stays unowned.
				Control ownerControl = System.Windows.Forms.Control.FromHandle( HWND );
				if ( ownerControl != null )
				{
					this.Owner = ownerControl.FindForm();
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The owner link is dropped before disposal; exceptions from base.Dispose are logged
			// and not rethrown.
			this.Owner = null;
			if( disposing && components != null )
			{
				components.Dispose();
			}
			try 
			{
				base.Dispose(disposing);
			}
			catch ( Exception e )
			{
				DBG.ERROR( "AskPassword::Dispose() - " + e.ToString() );
			}
		}

		void DoBranding()
		{
			Branding branding = Branding.Instance;

			branding.SetWindowIcon( this );
			bool backgroundSet = branding.SetWindowBackground( this );

			// Text colour changes only when a branded background was applied.
			if ( backgroundSet )
			{
				branding.SetRegularTextColor( label2 );
			}
			branding.SetImage( mLogoPic );
			branding.SetButton( btnCancel );
			branding.SetButton( btnOK );
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if ( Password.Text == null || 
			     Password.Text.Length < 4 )
			{
				MessageBox.Show( this, 
					resourcesFormStrings.GetString("InvalidPasswordMsg.Text"), 
					resourcesFormStrings.GetString("InvalidPasswordCaption.Text"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				// Anything shorter than four characters, empty included, keeps the dialog open.
				this.DialogResult = DialogResult.None;
			}
			else if ( PasswordConfirmed() )
			{
				// OK is set only once every check has passed: Mono closes a modal dialog as soon
				// as its DialogResult is set, so the button itself carries none.
				this.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>A further check before OK closes the dialog (SetPasswordDialog's second box).</summary>
		protected virtual bool PasswordConfirmed()
		{
			// The base form adds no check, so the length test alone decides.
			return true;
		}

		private void AskPassword_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Clears the owner link as the form closes, as Dispose does.
			this.Owner = null;
		}		
	}
}
