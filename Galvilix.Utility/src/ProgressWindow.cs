using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// A small modal window with a message, a progress bar and Cancel, shown while a worker
	/// thread does the work and reports through IProgressCallback. The worker's calls wait until
	/// the window is up and run on its thread.
	/// </summary>
	public class ProgressWindow : Form, IProgressCallback
	{
		private Label mText = new Label();
		private ProgressBar mProgressBar = new ProgressBar();
		private Button mCancelButton = new Button();
		private ManualResetEvent mInitEvent = new ManualResetEvent(false);
		private bool mCancelSelected = false;

		public ProgressWindow(Branding.NameType nameType)
		{
			Text = Branding.Instance.GetName(nameType);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 110);

			mText.Location = new Point(12, 12);
			mText.Size = new Size(336, 20);
			mProgressBar.Location = new Point(12, 38);
			mProgressBar.Size = new Size(336, 20);
			mCancelButton.Location = new Point(273, 72);
			mCancelButton.Size = new Size(75, 25);
			mCancelButton.Text = new System.Resources.ResourceManager("Galvilix.Utility.FormStrings", typeof(ProgressWindow).Assembly).GetString("Cancel.Text");
			mCancelButton.Click += new EventHandler(mCancelButton_Click);
			Controls.AddRange(new Control[] { mText, mProgressBar, mCancelButton });
			CancelButton = mCancelButton;
			Branding.Instance.SetFont(this);
			Branding.Instance.SetWindowIcon(this);
		}

		/// <summary>
		/// True if the user pressed Cancel.
		/// </summary>
		public bool CancelSelected
		{
			get { return mCancelSelected; }
		}

		public bool IsAborting
		{
			get { return mCancelSelected; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			mInitEvent.Set();
		}

		private void mCancelButton_Click(object sender, EventArgs e)
		{
			mCancelSelected = true;
		}

		// Runs the action on the window's thread once the window is shown.
		private void OnWindow(MethodInvoker action)
		{
			mInitEvent.WaitOne();
			if (IsDisposed)
				return;
			if (InvokeRequired)
				Invoke(action);
			else
				action();
		}

		public void Begin(int minimum, int maximum)
		{
			SetRange(minimum, maximum);
		}

		public void SetRange(int minimum, int maximum)
		{
			OnWindow(delegate { mProgressBar.Minimum = minimum; mProgressBar.Maximum = maximum; mProgressBar.Value = minimum; });
		}

		public void SetText(string text)
		{
			OnWindow(delegate { mText.Text = text; });
		}

		public void StepTo(int value)
		{
			OnWindow(delegate { mProgressBar.Value = Math.Max(mProgressBar.Minimum, Math.Min(mProgressBar.Maximum, value)); });
		}

		public void End()
		{
			OnWindow(delegate { DialogResult = mCancelSelected ? DialogResult.Cancel : DialogResult.OK; Close(); });
		}
	}
}
