/*
 * Pairs a modal's code-behind with a view base typed to the VMDoneSelectionModal view model.
 */
using ClmPlayer.ViewModel;

namespace ClmPlayer.View.Controls;

public class DoneSelectionModalViewBase : Tortenex.CrmDesktop.Views.Controls.ViewBase<VMDoneSelectionModal>
{
}

public sealed partial class DoneSelectionModal
{
    public DoneSelectionModal()
    {
        InitializeComponent();
    }
}
