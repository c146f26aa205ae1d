/*
 * Holds one record as an object name, an id and a map from field names to values, with no behavior
 * of its own.
 */
namespace MelneDor.Common.Applications.Services
{
    public class QueryCacheObj
    {
        public string ObjectName { get; set; }
        public string Id { get; set; }
        public System.Collections.Generic.Dictionary<string, object> Values { get; set; }
    }
}
