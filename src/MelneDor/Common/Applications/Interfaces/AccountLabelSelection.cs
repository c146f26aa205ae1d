namespace MelneDor.Common.Applications.Interfaces
{
	#region NAMESPACES

	#endregion

	/// <summary>
	/// A value representing which label is currently displayed.
	/// </summary>
	public enum AccountLabelSelection
	{
		Account,
		Attendee,
		Location,
	}
}
