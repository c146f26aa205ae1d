// Stand-in for Squirrel (the Squirrel / Clowd.Squirrel updater, not served): UpdateInfo, the result of an update check.
namespace Squirrel
{
    public class UpdateInfo
    {
        protected UpdateInfo(ReleaseEntry currentlyInstalledVersion, IEnumerable<ReleaseEntry> releasesToApply, string packageDirectory)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            ReleasesToApply = releasesToApply.OrderBy(x => x.Version).ToList();
            PackageDirectory = packageDirectory;
            FutureReleaseEntry = ReleasesToApply.Count > 0 ? ReleasesToApply[ReleasesToApply.Count - 1] : currentlyInstalledVersion;
        }

        /// <summary>The installed release, or null when unknown.</summary>
        public ReleaseEntry CurrentlyInstalledVersion { get; }

        /// <summary>The newest release after the update (the installed one when there is nothing to apply).</summary>
        public ReleaseEntry FutureReleaseEntry { get; }

        /// <summary>The available releases newer than the installed one, oldest first.</summary>
        public List<ReleaseEntry> ReleasesToApply { get; }

        /// <summary>Where the release packages are kept.</summary>
        public string PackageDirectory { get; }

        public static UpdateInfo Create(ReleaseEntry currentVersion, IEnumerable<ReleaseEntry> availableReleases, string packageDirectory)
        {
            IEnumerable<ReleaseEntry> newer = (availableReleases ?? Enumerable.Empty<ReleaseEntry>())
                .Where(x => currentVersion == null || x.Version > currentVersion.Version);
            return new UpdateInfo(currentVersion, newer, packageDirectory);
        }
    }
}
