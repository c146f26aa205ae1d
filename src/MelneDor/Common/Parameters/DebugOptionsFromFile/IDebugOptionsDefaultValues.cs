/*
 * Supplies default string values keyed by debug option name.
 */
using System.Collections.Generic;

namespace MelneDor.Common.Parameters.DebugOptionsFromFile
{
    public interface IDebugOptionsDefaultValues
    {
        Dictionary<OptionName, string> defaults { get; }
    }
}
