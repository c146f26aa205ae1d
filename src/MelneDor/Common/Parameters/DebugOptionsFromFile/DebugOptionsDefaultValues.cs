/*
 * Supplies fallback option values; each read of defaults builds a new dictionary, so a caller that
 * changes it does not affect later reads.
 */
using System.Collections.Generic;
namespace MelneDor.Common.Parameters.DebugOptionsFromFile
{
    public class DebugOptionsDefaultValues : IDebugOptionsDefaultValues
    {
        public Dictionary<OptionName, string> defaults
        {
            get
            {
                return new Dictionary<OptionName, string>
                {
                    { OptionName.FullSyncTimePeriod, "1440" },
                    { OptionName.VSessionUrl, "https://auth-app-us.example/api/v1/auth/vsession" },
                };
            }
        }
    }
}
