using System;
using System.Collections;

namespace Galvilix.Utility
{
	/// <summary>
	/// Reports the progress of work made of parts. Push gives the next part its share of the
	/// whole; percentages reported inside it count within that share; Pop ends the part.
	/// </summary>
	public class ProgressMonitor
	{
		private class Range
		{
			public float Start;
			public float Size;

			public Range(float start, float size)
			{
				Start = start;
				Size = size;
			}
		}

		private Stack mRanges = new Stack();
		private Range mCurrent = new Range(0f, 1f);
		private float mNextStart = 0f;

		public event ProgressEventHandler Progress;

		public void Push(float share)
		{
			mRanges.Push(mCurrent);
			mCurrent = new Range(mNextStart, mCurrent.Size * share);
			mNextStart = mCurrent.Start;
		}

		public void Pop()
		{
			mNextStart = mCurrent.Start + mCurrent.Size;
			mCurrent = (Range)mRanges.Pop();
		}

		/// <summary>
		/// percent is how far the current part has come.
		/// </summary>
		public void Report(string message, int percent)
		{
			int total = (int)Math.Round((mCurrent.Start + mCurrent.Size * percent / 100f) * 100f);
			if (Progress != null)
				Progress(this, new ProgressEventArgs(message, total, ProgressEventArgs.EventType.Progress));
		}
	}
}
