/*
 * Code-behind for a spinner modal bound to SpinnerModalVM; each time the view activates, it makes
 * the root grid transparent if the view model asks for that.
 */
using System.Reactive.Disposables;

using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

using Tortenex.CrmDesktop.ViewModels.Modals;
using Tortenex.CrmDesktop.Views.Controls;

namespace Tortenex.CrmDesktop.Views.Controls.Modal;

public class SpinnerModalViewBase : ViewBase<SpinnerModalVM>
{
}

public sealed partial class SpinnerModal : SpinnerModalViewBase
{
  public SpinnerModal()
  {
    InitializeComponent();
  }

  protected override void Activated(CompositeDisposable disposable)
  {
    base.Activated(disposable);

    // This is checked only on activation, so a later change to TransparentBackground has no
    // effect, and a null view model keeps the XAML background.
    if (ViewModel?.TransparentBackground == true)
    {
      RootGrid.Background = new SolidColorBrush(Colors.Transparent);
    }
  }
}
