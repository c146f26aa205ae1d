/*
 * Decides from a Squirrel UpdateInfo whether a newer release can be applied and whether it must
 * be, given the minimum required and current versions. Both flags are computed once in the
 * constructor, and only UpdateTime can change later.
 */
namespace MelneDor.Common.Applications.Models
{
    using System;
    using System.Linq;
    using CommonServiceLocator;
    using Squirrel;
    using MelneDor.Common.Applications.Interfaces;
    using MelneDor.Common.Applications.Resources;
    using MelneDor.Common.Applications.Utils;
    using MelneDor.Common.Wrappers;

    public class AppUpdateInfo : IAppUpdateInfo
    {
        public Version MinimumRequiredVersion { get; }
        public bool IsUpdateRequired { get; }
        public bool IsUpdateAvailable { get; }
        public UpdateInfo UpdateInfo { get; }
        public DateTime? UpdateTime { get; set; }


        public AppUpdateInfo(UpdateInfo updateInfo, Version minimumRequiredVersion, Version currentVersion)
        {
            UpdateInfo = updateInfo.ThrowIfNull();
            MinimumRequiredVersion = minimumRequiredVersion.ThrowIfNull();

            // Available only when ReleasesToApply is non-null and non-empty and its highest
            // version is above currentVersion; e.g. releases 1.3 and 1.5 against current 1.2 give
            // true.
            IsUpdateAvailable = UpdateInfo.ReleasesToApply?.Any() == true &&
                                UpdateInfo.ReleasesToApply.OrderBy(x => x.Version).Last().Version.Version >
                                currentVersion;
            // Required also needs an available update: minimum 1.4 with current 1.2 counts as
            // required only if a newer release exists.
            IsUpdateRequired = IsUpdateAvailable && MinimumRequiredVersion > currentVersion;
        }
    }
}
