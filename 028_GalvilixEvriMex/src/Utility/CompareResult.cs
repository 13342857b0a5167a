namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Enumeration used to specify how a ForSynch compare went. Values start with
	/// left side's information. Some options are not presented to the user for
	/// selection, but are informative.
	/// </summary>
	public enum CompareResult
	{
		/// <summary>
		/// Identical is 0, so a default CompareResult reads as Identical.
		/// </summary>
		Identical,
		LeftIsNewer,
		RightIsNewer,
		LeftIsMissing,
		RightIsMissing,
		LeftDirIsMissing,
		RightDirIsMissing,
		LeftIsDeleted,
		RightIsDeleted,
		LeftIsRenamed,
		RightIsRenamed,
		Conflict,
		LeftMarkXmlDocIsMissing,
		RightMarkXmlDocIsMissing
	}
}
