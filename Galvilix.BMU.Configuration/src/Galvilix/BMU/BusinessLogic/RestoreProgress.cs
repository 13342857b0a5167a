using System;
using System.Drawing;
using System.Windows.Forms;

using Galvilix.Utility;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// Shows a RestoreCommand's progress; Cancel asks the command to stop. The owner calls Done or
	/// Cancel (on the window's thread) when the command reports its end.
	/// </summary>
	public class RestoreProgress : Form
	{
		private RestoreCommand mCommand;
		private Label mFileLabel;
		private ProgressBar mProgressBar;
		private Button mCancelButton;
		private bool mUserCancel = false;

		public RestoreProgress(RestoreCommand command)
		{
			mCommand = command;
			InitializeComponent();
			mCommand.Notify += new ProgressEventHandler(mCommand_Notify);
		}

		/// <summary>
		/// True when the user pressed Cancel.
		/// </summary>
		public bool GetUserCancel()
		{
			return mUserCancel;
		}

		public void Done()
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		public void Cancel()
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void mCommand_Notify(object sender, ProgressEventArgs args)
		{
			if (args.Type != ProgressEventArgs.EventType.Restore && args.Type != ProgressEventArgs.EventType.Error)
			{
				return;
			}
			try
			{
				BeginInvoke(new MethodInvoker(delegate
				{
					mFileLabel.Text = args.Message;
					mProgressBar.Value = Math.Min(100, args.Percent);
				}));
			}
			catch (InvalidOperationException)
			{
				// the window is not shown yet or already closed
			}
		}

		private void mCancelButton_Click(object sender, EventArgs e)
		{
			mUserCancel = true;
			mCancelButton.Enabled = false;
			mCommand.Cancel();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			mCommand.Notify -= new ProgressEventHandler(mCommand_Notify);
			base.OnFormClosed(e);
		}

		private void InitializeComponent()
		{
			this.mFileLabel = new Label();
			this.mProgressBar = new ProgressBar();
			this.mCancelButton = new Button();
			this.SuspendLayout();
			this.mFileLabel.AutoEllipsis = true;
			this.mFileLabel.Location = new Point(12, 12);
			this.mFileLabel.Size = new Size(376, 20);
			this.mFileLabel.Name = "mFileLabel";
			this.mFileLabel.Text = "Restoring files...";
			this.mProgressBar.Location = new Point(12, 38);
			this.mProgressBar.Size = new Size(376, 20);
			this.mProgressBar.Name = "mProgressBar";
			this.mCancelButton.Location = new Point(313, 72);
			this.mCancelButton.Size = new Size(75, 25);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Text = "Cancel";
			this.mCancelButton.Click += new EventHandler(this.mCancelButton_Click);
			this.ClientSize = new Size(400, 109);
			this.Controls.AddRange(new Control[] { this.mFileLabel, this.mProgressBar, this.mCancelButton });
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "RestoreProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Restore";
			this.ResumeLayout(false);
		}
	}
}
