namespace Galvilix.EvriMex
{
	/// <summary>
	/// Outcome of checking a new plan against its destination.
	/// </summary>
	public enum ValidateResult
	{
		/// <summary>
		/// The Plan Already exists at this destination
		/// by the same name.
		/// Please pick a different destination type
		/// to backup
		/// </summary>
		PlanAlreadyExistAtDestination,
		/// <summary>
		/// The backup plan is already exists at the destination, but is Removed. Reactivate the plan.
		/// </summary>
		ReactivatePlanAtDestination,
		/// <summary>
		/// Success
		/// </summary>
		Success,
		/// <summary>
		/// Failure
		/// </summary>
		Failure
	};
}
