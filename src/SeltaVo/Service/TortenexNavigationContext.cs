/*
 * Holds a pair of settable filter and parameter dictionaries, both initially null.
 */
using System.Collections.Generic;

namespace SeltaVo.Service
{
    public class TortenexNavigationContext
    {
        public Dictionary<string, object> Filters { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }
}
