/*
 * Exposes the current AppUpdateState for reading only.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	using MelneDor.Common.Applications.Metadata;

	public interface IAppUpdateStateProvider
	{
		AppUpdateState AppUpdateState { get; }
	}
}
