/*
 * One page of query results: its records, total size, done flag and the URL of the next page.
 */
using System.Collections.Generic;

namespace MelneDor.Common.Applications.Interfaces.Models
{
    public class QueryResult<T>
    {
        public string NextRecordsUrl { get; set; }
        public int TotalSize { get; set; }
        public bool Done { get; set; }
        public List<T> Records { get; set; }
    }
}
