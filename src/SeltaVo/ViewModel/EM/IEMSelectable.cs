/*
 * Selection contracts: an item with a settable selected flag and a read-only flag for whether
 * selection is enabled, and a named record filter that can be reset.
 */
namespace SeltaVo.ViewModel.EM;

public interface IEMSelectable
{
    bool IsSelected { get; set; }

    bool IsSelectionEnabled { get; }
}

public interface IEMRecordFilter
{
    string Name { get; }

    bool IsEnabled { get; }

    bool IsSelected { get; set; }

    void Reset();
}
