/*
 * Comparison operators a filter expression can use: equality and inequality, four ordering tests,
 * containment and its negation, and prefix match.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Repository.Core;
using SeltaVo.Resources;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Align;

public enum FilterExpressionType
{
    Equal,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    Contains,
    NotContains,
    StartsWith
}
