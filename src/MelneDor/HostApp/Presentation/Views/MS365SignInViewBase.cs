/*
 * Non-generic base fixing the ReactiveUserControl view model type to MS365SignInVM for the sign-in
 * view.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace MelneDor.HostApp.Presentation.Views
{
    public abstract class MS365SignInViewBase : ReactiveUserControl<MS365SignInVM>
    {
        protected MS365SignInViewBase() { }
    }
}
