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
		RightMarkXmlDocIsMissing,
		// a compare that gave no answer, and a sync mark written when a sync started on one side
		Unknown, Left_Sync_Mark_Start_Mid_Sync, Right_Sync_Mark_Start_Mid_Sync,

		// The sync providers' names, by what the sync pair does with them: copy a side's file or
		// folder to the other, delete on the other side what one side deleted, rename on one side
		// what the other renamed.
		UNKNOWN = Unknown, Conflicts = Conflict, No_Sync_Needed = Identical,
		MASTERISNEWER = LeftIsNewer, SYNC_UPDATEFROMLEFT = LeftIsNewer, SLAVEISNEWER = RightIsNewer, SYNC_UPDATEFROMRIGHT = RightIsNewer,
		ADD_JUSTNEWLEFT = RightIsMissing, ADD_JUSTNEWSLAVE = LeftIsMissing,
		JUSTNEWLEFT = RightDirIsMissing, JUSTUPDATED_LEFT = RightDirIsMissing, JUSTNEWSLAVE = LeftDirIsMissing, JUSTUPDATED_RIGHT = LeftDirIsMissing,
		DeletedLeft = LeftIsDeleted, DELETE_JUSTDELETEDLEFT = LeftIsDeleted, JUSTDELETED_RIGHT = LeftIsDeleted,
		DeletedRight = RightIsDeleted, DELETE_JUSTDELETEDSLAVE = RightIsDeleted, JUSTDELETED_LEFT = RightIsDeleted,
		RightPathIsRenamed = LeftIsRenamed, SYNC_RENAMELEFT = LeftIsRenamed, LeftPathIsRenamed = RightIsRenamed, SYNC_RENAMERIGHT = RightIsRenamed
	}
}
