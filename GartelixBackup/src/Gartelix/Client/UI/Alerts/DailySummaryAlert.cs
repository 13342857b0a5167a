using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Galvilix.BMU.Tools;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Gartelix.Client.UI.Alerts
{
	/// <summary>
	/// The daily summary: each plan with its state and how many items it keeps, shown in the
	/// corner of the screen while the option is on.
	/// </summary>
	public class DailySummaryAlert : FadingForm
	{
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		private BMUMonitorShell mShell;
		private Label mSummaryLabel;

		public DailySummaryAlert(BMUMonitorShell shell)
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			mShell = shell;
			Branding.Instance.SetFont(this);
			Branding.Instance.SetWindowIcon(this);
			WindowLifetime = 10000;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DailySummaryAlert));
			this.mSummaryLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mSummaryLabel
			// 
			resources.ApplyResources(this.mSummaryLabel, "mSummaryLabel");
			this.mSummaryLabel.Name = "mSummaryLabel";
			// 
			// DailySummaryAlert
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mSummaryLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "DailySummaryAlert";
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

		public void Display()
		{
			StringBuilder sb = new StringBuilder();
			foreach (IMessageSinkController msc in mShell.EngineController.EnumMessageSinkControllers())
			{
				int count = msc.GetBackedUpCount();
				sb.AppendFormat("{0}: {1}, ", msc.GetName(), StatusCodeFormatter.ToFriendlyString(msc.GetStatus(), false));
				sb.AppendFormat(resourcesFormStrings.GetString("Stored.Text"), count,
					resourcesFormStrings.GetString(count == 1 ? "Item.Text" : "Items.Text"), string.Empty);
				sb.Append("\n");
			}
			mSummaryLabel.Text = sb.ToString();
			System.Drawing.Rectangle workingArea = Screen.GetWorkingArea(Cursor.Position);
			SetDesktopLocation(workingArea.Right - Width, workingArea.Bottom - Height);
			FadeIn();
		}
	}
}
