/*
 * Data holder pairing an Id with two string index values; no logic or validation.
 */
namespace MelneDor.Common.Applications.Models
{
    public class  EnhancedSearchIndex
    {
        public string Id { get; set; }

        public string PresentationSearchDataIndex { get; set; }

        public string KeyMessagesSearchDataIndex { get; set; }
    }
}
