/*
 * Four result codes for turning a field value into an object model.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	#region NAMESPACES
	#endregion

	public enum FieldValueToObjectModelStatus
	{
		Success,
		NoOp,
		IncorrectParameters,
		ConversionFailure
	}

}
