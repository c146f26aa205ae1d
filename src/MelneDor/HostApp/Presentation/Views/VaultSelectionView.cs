/*
 * Shows the vault list after login: on activation it takes its VaultSelectionVM from DataContext,
 * binds the spinner to IsBusy, binds the list's items and enabled state to Vaults and IsEnabled,
 * and wires the back button to GoBackCommand, releasing all of these on deactivation.
 */
using System.Reactive.Disposables;
using Microsoft.UI.Xaml;
using ReactiveUI;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace MelneDor.HostApp.Presentation.Views;

public partial class VaultSelectionView : VaultSelectionViewBase
{
    public VaultSelectionView()
    {
        InitializeComponent();

        this.WhenActivated(
            disposable =>
            {
                // The cast throws if DataContext holds anything other than a VaultSelectionVM when
                // the view activates.
                ViewModel = (VaultSelectionVM)DataContext;

                this.OneWayBind(ViewModel, viewModel => viewModel.IsBusy, view => view.BusySpinner.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsEnabled, view => view.VaultItemsControl.IsEnabled)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.Vaults, view => view.VaultItemsControl.ItemsSource)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.GoBackCommand, view => view.BackButton)
                    .DisposeWith(disposable);
            });
    }
}
