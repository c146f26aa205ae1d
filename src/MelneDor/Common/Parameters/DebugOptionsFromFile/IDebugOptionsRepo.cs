/*
 * Names the debug options, and declares a store that returns all option values as strings keyed by
 * name and sets one option at a time.
 */
using System.Collections.Generic;

namespace MelneDor.Common.Parameters.DebugOptionsFromFile
{
    public enum OptionName
    {
        FullSyncTimePeriod,
        VSessionUrl,
        AuthorizationDomain,
        WaitSecondsBeforeHpcrDataSync,
        RemoteClmInactivityTimeout,
    }

    public interface IDebugOptionsRepo
    {
        Dictionary<OptionName, string> GetOptions();

        void SetOption(OptionName name, string value);
    }
}
