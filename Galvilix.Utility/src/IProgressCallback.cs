namespace Galvilix.Utility
{
	/// <summary>
	/// What a worker thread tells the window that shows its progress.
	/// </summary>
	public interface IProgressCallback
	{
		/// <summary>
		/// Starts showing progress from minimum to maximum.
		/// </summary>
		void Begin(int minimum, int maximum);

		void SetRange(int minimum, int maximum);

		void SetText(string text);

		void StepTo(int value);

		/// <summary>
		/// True once the user asked to cancel.
		/// </summary>
		bool IsAborting { get; }

		/// <summary>
		/// The work is over: the window closes.
		/// </summary>
		void End();
	}
}
