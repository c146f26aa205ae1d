/*
 * Supplies default on/off states keyed by feature flag name.
 */
using System.Collections.Generic;

namespace MelneDor.Common.Parameters.FeatureFlagsFromFile
{
    public interface IFeatureFlagsDefaultValues
    {
        Dictionary<FeatureFlagName, bool> defaults { get; }
    }
}
