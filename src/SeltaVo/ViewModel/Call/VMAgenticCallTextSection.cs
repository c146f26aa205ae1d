using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel.Call;

public class VMAgenticCallTextSection : VMAgenticCallSection
{
    public VMAgenticCallTextSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall) : base(AgenticCallSectionType.CallText, true, title, callReport, parentAgenticCall)
    {
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        // Show the Call Text section if there is a value in the Call Notes field
        IsVisible = !string.IsNullOrEmpty(CallReport.Call?.call_notes__v);
    }
}
