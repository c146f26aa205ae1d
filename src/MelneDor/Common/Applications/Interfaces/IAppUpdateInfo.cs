/*
 * Read-only view of an update check, with Squirrel's update info and a settable update time.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	#region NAMESPACES

	using System;
	using NLog;
	using Squirrel;
	#endregion

	public interface IAppUpdateInfo
	{
		Version MinimumRequiredVersion { get; }
		bool IsUpdateRequired { get; }

		UpdateInfo UpdateInfo { get; }

		bool IsUpdateAvailable { get; }

		DateTime? UpdateTime { get; set; }
	}
}
