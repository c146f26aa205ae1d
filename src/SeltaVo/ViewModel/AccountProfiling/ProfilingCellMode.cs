/*
 * Modes for an account profiling cell: read-only, text, popup, boolean or picklist.
 */
namespace SeltaVo.ViewModel.AccountProfiling;

public enum ProfilingCellMode
{
    ReadOnly,
    Text,
    Popup,
    Boolean,
    Picklist
}
