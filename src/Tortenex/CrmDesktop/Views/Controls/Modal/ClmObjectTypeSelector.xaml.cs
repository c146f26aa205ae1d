/*
 * Code-behind for the CLM object type selector modal, bound to ClmObjectTypeSelectorVm through an
 * empty non-generic base that the XAML class derives from.
 */
using Tortenex.CrmDesktop.ViewModels.Modals;
using Tortenex.CrmDesktop.Views.Controls;

namespace Tortenex.CrmDesktop.Views.Controls.Modal;

public class ClmObjectTypeSelectorViewBase : ViewBase<ClmObjectTypeSelectorVm>
{
}

public sealed partial class ClmObjectTypeSelectorModal : ClmObjectTypeSelectorViewBase
{
  public ClmObjectTypeSelectorModal()
  {
    this.InitializeComponent();
  }
}
