/*
 * Code-behind for the MS365 sign-in control: on activation it takes its view model from
 * DataContext and shows BusySpinner only while IsBusy is true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace MelneDor.HostApp.Presentation.Views;

public partial class MS365SignInView : MS365SignInViewBase
{
    public MS365SignInView()
    {
        this.InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // The view model comes from DataContext, so this cast throws if another type was set
            // there.
            this.ViewModel = (MS365SignInVM)this.DataContext;

            this.OneWayBind(this.ViewModel, vm => vm.IsBusy, v => v.BusySpinner.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);            
        });
    }
}
