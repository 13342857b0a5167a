namespace Gartelix.Client.UI
{
	/// <summary>
	/// What the monitor's start-up calls to drive the splash window the program shows meanwhile.
	/// </summary>
	public delegate void ShowSplashForm();
	public delegate void CloseSplashForm();
	public delegate void NotifyStatusHandler(string message, int current, int total);
	public delegate void NotifyPercentageHandler(int current, int total);
}
