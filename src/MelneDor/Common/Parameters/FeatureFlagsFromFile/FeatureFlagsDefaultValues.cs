/*
 * Provides fallback flag values, with MultiProductPresentationsJSAPI on; each read of defaults
 * builds a fresh dictionary that callers can't use to alter later reads.
 */
using System.Collections.Generic;
namespace MelneDor.Common.Parameters.FeatureFlagsFromFile
{
    public class FeatureFlagsDefaultValues : IFeatureFlagsDefaultValues
    {
        public Dictionary<FeatureFlagName, bool> defaults
        {
            get
            {
                return new Dictionary<FeatureFlagName, bool>
                {
                    { FeatureFlagName.MultiProductPresentationsJSAPI, true }
                };
            }
        }
    }
}
