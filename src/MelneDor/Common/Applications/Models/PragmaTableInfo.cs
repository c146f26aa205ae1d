/*
 * Data shape with a single lowercase name property and nothing else.
 */
namespace MelneDor.Common.Applications.Models
{
    public class PragmaTableInfo
    {
        public string name { get; set; }
    }
}
