/*
 * Remembers a page's sort column and direction; defaults are no column and ascending.
 */
namespace SeltaVo.ViewModel
{
    public class PageStateCache
    {
        public string SortColumn { get; set; } = string.Empty;
        public bool SortAscending { get; set; } = true;
    }
}
