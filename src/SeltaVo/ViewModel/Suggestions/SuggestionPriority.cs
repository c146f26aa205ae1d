/*
 * Two priorities; Normal is the default value, zero.
 */
namespace SeltaVo.ViewModel.Suggestions
{
    public enum SuggestionPriority
    {
        Normal,
        Urgent,
    }
}
