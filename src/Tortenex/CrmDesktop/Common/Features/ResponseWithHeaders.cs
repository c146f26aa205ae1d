/*
 * Pairs a response body with its headers, each header name mapping to its values.
 */
using System.Collections.Generic;

namespace Tortenex.CrmDesktop.Common.Features;

public class ResponseWithHeaders
{
    public string response;
    public Dictionary<string, IEnumerable<string>> Headers;
}
