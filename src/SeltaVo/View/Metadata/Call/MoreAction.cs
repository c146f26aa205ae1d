/*
 * Plain data holder for one extra action; CommandParameters starts as an empty dictionary.
 */
using System.Collections.Generic;

namespace SeltaVo.View.Metadata.Call
{
    class MoreAction
    {
        internal string ObjectName;
        internal string Label;
        internal string CommandProperty;
        internal Dictionary<string, object> CommandParameters = new Dictionary<string, object>();
    }
}
