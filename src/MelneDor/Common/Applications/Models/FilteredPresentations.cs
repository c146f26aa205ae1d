/*
 * Holds only a settable string Id, with no logic.
 */
namespace MelneDor.Common.Applications.Models
{
    public class FilteredPresentations
    {
        public string Id { get; set; }
    }
}
