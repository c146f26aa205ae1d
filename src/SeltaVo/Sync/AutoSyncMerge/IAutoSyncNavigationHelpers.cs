/*
 * Declares page-type checks for close warnings, merge blocking and CLM pages, plus a
 * current-navigation merge check.
 */
using System;

namespace SeltaVo.Sync.AutoSyncMerge
{
    public interface IAutoSyncNavigationHelpers
    {
        bool ShowCloseWarningForPage(Type pageType);
        bool ShouldBlockMerge(Type pageType);
        bool CheckCurrentNavMergeStatus();
        bool IsClmPageType(Type pageType);
    }
}
