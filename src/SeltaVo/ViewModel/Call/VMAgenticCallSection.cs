/*
 * Base for the sections of an agentic call view: holds the section type, title, call report and
 * parent call, and a visibility flag that subclasses set in their Refresh overrides. Refresh does
 * nothing here; IsChildCall reads through to the parent on each access.
 */
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel.Call;

public class VMAgenticCallSection : TortenexObservableObject
{
    public AgenticCallSectionType SectionType { get; }
    public string Title { get; }
    public VMCallReport CallReport { get; }
    public VMAgenticCall ParentAgenticCall { get; }
    public bool IsChildCall => ParentAgenticCall.IsChildCall;

    /// <summary>
    /// Visible by default until a subclass's Refresh decides otherwise.
    /// </summary>
    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        protected set => SetProperty(ref _isVisible, value);
    }

    /// <summary>
    /// Fixed at construction: the header section passes false, the content sections pass true.
    /// </summary>
    private bool _isContent;
    public bool IsContent
    {
        get => _isContent;
        private set => SetProperty(ref _isContent, value);
    }

    public VMAgenticCallSection(AgenticCallSectionType sectionType, bool isContent, string title, VMCallReport callReport, VMAgenticCall parentAgenticCall)
    {
        Title = title;
        SectionType = sectionType;
        CallReport = callReport;
        ParentAgenticCall = parentAgenticCall;
        this.IsContent = isContent;
    }

    public virtual void Refresh()
    {
    }
    /// <summary>
    /// Lets code in the same assembly set visibility directly; a later Refresh may overwrite it.
    /// </summary>
    internal void SetVisible(bool value)
    {
        IsVisible = value;
    }
}
