/*
 * Generic ReactiveUI view base: WhenActivated runs Activated on each activation, and disposables
 * added to it are released on deactivation.
 */
using System.Reactive.Disposables;

using ReactiveUI;

using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.Views.Controls;

public abstract class ViewBase<T> : ReactiveUserControl<T>
  where T : class, IActivatableViewModel, IViewModel
{
  public ViewBase()
  {
    this.WhenActivated(Activated);
  }

  protected virtual void Activated(CompositeDisposable disposable)
  { }
}
