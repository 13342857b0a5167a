namespace Galvilix.Utility
{
	/// <summary>
	/// Reads the pause index a scheduled plan keeps (Instance/PauseIndex): the schedule page stores
	/// the hour of a daily backup as 1 to 24 (00:00 to 23:00), the plan's pause menu lists the hours
	/// from its position 2 on.
	/// </summary>
	public class ScheduleHelper
	{
		public enum ScheduleType
		{
			None,
			DailyAtHour
		}

		private ScheduleHelper()
		{
		}

		public static ScheduleType GetType(int index)
		{
			return (index >= 1 && index <= 24) ? ScheduleType.DailyAtHour : ScheduleType.None;
		}

		/// <summary>
		/// The pause menu position of a daily hour: 1 (00:00) is position 2.
		/// </summary>
		public static int GetHourIndex(int index)
		{
			return index + 1;
		}
	}
}
