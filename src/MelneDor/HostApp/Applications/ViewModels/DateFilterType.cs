/*
 * Kinds of date filter: none (All), a range, before, after, or one specific date.
 */
using Tortenex.CrmDesktop.ViewModels.Interfaces;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public enum DateFilterType
    {
        All,
        IsInTheRange,
        IsBefore,
        IsAfter,
        IsSpecificDate
    }
}
