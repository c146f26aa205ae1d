/*
 * Orders presentation slides by a chosen column, optionally descending. Equal keys are then
 * ordered by slide name ascending whatever the direction, which keeps sorts on coarse columns such
 * as type or status stable by name.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;

namespace Tortenex.CrmDesktop.ViewModels.Features;

public class PresentationSlideComparer : IComparer<PresentationSlide>
{
    public bool IsSortDescending { get; set; }

    /// <summary>
    /// The initializer is always replaced, since the only constructor assigns SortColumn.
    /// </summary>
    public PresentationSlideColumn SortColumn { get; } = PresentationSlideColumn.SlideName;

    public PresentationSlideComparer(PresentationSlideColumn sortColumn, bool isSortDescending = false)
    {
        SortColumn = sortColumn;
        IsSortDescending = isSortDescending;
    }

    public int Compare(PresentationSlide? item1, PresentationSlide? item2)
    {
        int compareVal = 0;

        if (item1 != null && item2 != null)
        {
            switch (SortColumn)
            {
                case PresentationSlideColumn.SlideName:
                    // string.CompareTo is culture-sensitive, and a missing name compares as an
                    // empty string, which sorts first.
                    compareVal = (item1?.SlideName ?? string.Empty).CompareTo(item2?.SlideName ?? string.Empty);
                    break;

                case PresentationSlideColumn.MediaName:
                    compareVal = (item1?.Presentation?.Name ?? string.Empty).CompareTo(item2?.Presentation?.Name ?? string.Empty);
                    break;

                case PresentationSlideColumn.SlideType:
                    // Enum values are compared by their names as text, so the order is
                    // alphabetical rather than by numeric value.
                    compareVal = ((item1?.MediaType.ToString() ?? string.Empty).CompareTo(item2?.MediaType.ToString() ?? string.Empty));
                    break;

                case PresentationSlideColumn.Product:
                    compareVal = (item1?.Presentation?.ProductName ?? string.Empty).CompareTo(item2?.Presentation?.ProductName ?? string.Empty);
                    break;

                case PresentationSlideColumn.DownloadStatus:
                    compareVal = ((item1?.PresentationStatus.ToString() ?? string.Empty).CompareTo(item2?.PresentationStatus.ToString() ?? string.Empty));
                    break;

                case PresentationSlideColumn.LastOpened:
                    // A missing LastOpened counts as DateTime.MinValue, so never-opened slides
                    // come first in ascending order.
                    compareVal = ((item1.LastOpened ?? DateTime.MinValue).CompareTo(item2.LastOpened ?? DateTime.MinValue));
                    break;
            }
        }
        else
        {
            // A null item1 yields 1 and a null item2 alone yields -1, so nulls sort last
            // ascending; two nulls also yield 1.
            compareVal = item1 == null ? 1 : -1;
        }

        // Negation also flips the null rule, so nulls move to the front when descending.
        compareVal = IsSortDescending ? -1 * compareVal : compareVal;
        // The slide-name tie-break runs after negation, so it stays ascending even in a descending
        // sort.
        if (compareVal == 0)
        {
            compareVal = (item1?.SlideName ?? string.Empty).CompareTo(item2?.SlideName ?? string.Empty);
        }

        return compareVal;
    }


    /// <summary>
    /// Returns an independent comparer with the same column and direction, so later changes to
    /// IsSortDescending on one do not affect the other.
    /// </summary>
    internal PresentationSlideComparer Clone()
    {
        return new PresentationSlideComparer(SortColumn, IsSortDescending);
    }
}
