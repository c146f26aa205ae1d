/*
 * Pairs a suggestion id with a suggestion page type.
 */
namespace SeltaVo.Utils
{
    public class LauchSuggestionInfo
    {
        public string SuggestionId { get; set; }
        public SuggestionPageType SuggestionPageType { get; set; }
    }
}
