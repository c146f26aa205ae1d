/*
 * Plain holder of five string properties describing one index query result, with no behavior.
 */
namespace MelneDor.Common.Applications.Services.Utils
{
    public class IndexQueryResult
    {
        public string seq { get; set; }
        public string name { get; set; }
        public string unique { get; set; }
        public string origin { get; set; }
        public string partial { get; set; }
    }
}
