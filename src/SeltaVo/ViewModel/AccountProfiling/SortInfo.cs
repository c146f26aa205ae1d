/*
 * Sort key for profiling rows: an attribute, where null means sort by name, and a direction.
 */
namespace SeltaVo.ViewModel.AccountProfiling;

public readonly record struct SortInfo(SeltaVo.Model.AccountProfiling.MProfilingAttribute Attribute, bool IsAscending);
