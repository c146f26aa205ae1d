/*
 * Collects key/value pairs and renders them as a URL-encoded query string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Tortenex.CrmDesktop.Common.Features;

public class QueryParamBuilder
{
    private readonly Dictionary<string, string> _fields = [];

    public static QueryParamBuilder New => new();

    public void Add(string key, string value)
    {
        // Null keys or values are skipped. A repeated key throws from Dictionary.Add.
        if (key != null && value != null)
        {
            _fields.Add(key, value);
        }
    }

    public string Build()
    {
        // With no fields this returns just "?". For example, a=1 and b="x y" give ?a=1&b=x+y.
        return "?" + string.Join("&", _fields.Select(pair => $"{HttpUtility.UrlEncode(pair.Key)}={HttpUtility.UrlEncode(pair.Value)}"));
    }

    public bool IsEmpty => _fields.Count == 0;
}
