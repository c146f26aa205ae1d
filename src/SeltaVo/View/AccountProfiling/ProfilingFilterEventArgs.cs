/*
 * Event data that carries the set of picklist entries checked in a profiling filter.
 */
using System;
using System.Collections.Generic;
using SeltaVo.ViewModel.AccountProfiling;

namespace SeltaVo.View.AccountProfiling;

public class ProfilingFilterEventArgs : EventArgs
{
    public required HashSet<VMProfilingPicklistEntry> EntriesChecked { get; init; }
}
