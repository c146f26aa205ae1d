using System.Collections.Generic;

namespace MelneDor.Common.Parameters.FeatureFlagsFromFile
{
    // Get feature name and flag state (isEnabled)
    // Mapping get from json file in appData directory
    public interface IFeatureFlagRepo
    {
        /// <summary>
        /// Flag states read from the JSON file in the app data directory.
        /// </summary>
        Dictionary<FeatureFlagName, bool> GetFeatureFlags();
    }
}
