/*
 * Group positions; None is 0 and so the default value.
 */
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.ViewModel;

public enum SubPresSlideGrouping
{
    None,
    FirstInGroup,
    MiddleOfGroup,
    LastInGroup
}
