namespace MelneDor.Common.Applications.Interfaces
{
	#region NAMESPACES

	#endregion

	/// <summary>
	/// The paths through the validation function.
	/// </summary>
	public enum AttachmentFieldValidationResult
	{
		/// <summary>
		/// Only NoErrors means the attachment passed validation.
		/// </summary>
		NoErrors,
		OverMaxSize,
		WrongFileType,
		MissingData,
		Exception,
	}
}
