/*
 * Shows text in a read-only box with one OK button. The constructor builds the controls from the
 * form's resources, then applies the shared branding to the window. Callers set Message before
 * showing the dialog.
 */
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// Summary description for GenericTextForm.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), 
	 PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class GenericTextForm : System.Windows.Forms.Form
	{
		#region Member data

		#region Form/Client data

		private System.Windows.Forms.TextBox	mTextBox;
		private System.Windows.Forms.Button		mOKButton;

		#endregion

		#region Non-public data

		private System.ComponentModel.Container	components;

		#endregion

		#endregion Member data

		#region Public interface

		#region Properties

		/// <summary>
		/// Reads and writes the text box directly. The box exists only once the constructor has run
		/// InitializeComponent.
		/// </summary>
		public string Message
		{
			get { return mTextBox.Text; }
			set { mTextBox.Text = value; }
		}
		#endregion

		#endregion Public interface

		#region Non-public code

		/// <summary>
		/// The text box is read-only and skipped by Tab. The OK button has DialogResult.OK and is
		/// the AcceptButton, so pressing Enter or clicking it closes a modal ShowDialog with OK.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenericTextForm));
			this.mTextBox = new System.Windows.Forms.TextBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mTextBox
			// 
			resources.ApplyResources(this.mTextBox, "mTextBox");
			this.mTextBox.BackColor = System.Drawing.Color.White;
			this.mTextBox.Name = "mTextBox";
			this.mTextBox.ReadOnly = true;
			this.mTextBox.TabStop = false;
			// 
			// mOKButton
			// 
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.BackColor = System.Drawing.SystemColors.Control;
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.FlatAppearance.BorderSize = 0;
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.UseVisualStyleBackColor = true;
			// 
			// GenericTextForm
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mTextBox);
			this.Name = "GenericTextForm";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Non-public code

		#region Construction, initialization, destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="GenericTextForm"/> class.
		/// </summary>
		public GenericTextForm()
		{
			// Controls must exist before DoBranding, which then runs after the designer settings
			// such as BackColor.
			InitializeComponent();

			// branding
			DoBranding();
		}

		/// <summary>
		/// Clean up resources
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}

			base.Dispose( disposing );
		}

        #endregion Construction, initialization, destruction


        private void DoBranding()
        {
            Branding branding = Branding.Instance;
            branding.SetWindowIcon(this);            
            branding.SetWindowBackground(this);
          
        }
    }
}
