/*
 * Code-behind for a view that picks parent accounts and territories. Activated wires the save and
 * cancel commands and binds the labels. Each list and its label collapse when the view model's
 * matching collection is empty. Selection changes in either list are copied into the view model.
 */
using System.Linq;
using System.Reactive.Disposables;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Model;
using SeltaVo.ViewModel.Network;

namespace SeltaVo.View.NetworkIntegration
{
    public class VAccountParentSelectorViewBase : 
        Tortenex.CrmDesktop.Views.Controls.ViewBase<VMAccountParentSelector>
    {}
    public sealed partial class VAccountParentSelectorView : VAccountParentSelectorViewBase
    {
        public VAccountParentSelectorView()
        {
            InitializeComponent();
            // Handlers are attached once in the constructor and read ViewModel when they fire, not
            // when they are attached.
            Accounts.SelectionChanged += (_, _) => UpdateSelectedAccounts();
            Territories.SelectionChanged += (_, _) => UpdateSelectedTerritories();
        }

        protected override void Activated(CompositeDisposable disposable)
        {
          base.Activated(disposable);
          SaveCancel.PositiveCmd = ViewModel.PositiveCmd;
          SaveCancel.NegativeCmd = ViewModel.NegativeCmd;
          
          // Each binding is registered with the disposable passed to Activated, which ties its
          // lifetime to that activation.
          this.BindDispose(disposable, ViewModel, vm => vm.TitleLabel, v => v.Title.Text);
          this.OneWayBindDispose(disposable, ViewModel, vm => vm.ParentLabel, v => v.ParentLabel.Text);
          this.OneWayBindDispose(disposable, ViewModel, vm => vm.TerritoryLabel, v => v.TerritoryLabel.Text);
          this.OneWayBindDispose(disposable, ViewModel, vm => vm.Accounts.Count, v => v.ParentLabel.Visibility, c => c > 0 ? Visibility.Visible : Visibility.Collapsed);
          this.OneWayBindDispose(disposable, ViewModel, vm => vm.Accounts.Count, v => v.Accounts.Visibility, c => c > 0 ? Visibility.Visible : Visibility.Collapsed);
          this.OneWayBindDispose(disposable, ViewModel, vm => vm.Territories.Count, v => v.TerritoryLabel.Visibility, c => c > 0 ? Visibility.Visible : Visibility.Collapsed);
          this.OneWayBindDispose(disposable, ViewModel, vm => vm.Territories.Count, v => v.Territories.Visibility, c => c > 0 ? Visibility.Visible : Visibility.Collapsed);
        }

        private void UpdateSelectedAccounts()
        {
            // The view model list is cleared and refilled from SelectedItems on every change, so
            // it mirrors the control's full selection instead of accumulating added and removed
            // items.
            ViewModel.SelectedAccounts.Clear();
            ViewModel.SelectedAccounts.AddRange(Accounts.SelectedItems.Cast<MNetworkAccountParent>());
        }
        private void UpdateSelectedTerritories()
        {
            ViewModel.SelectedTerritories.Clear();
            ViewModel.SelectedTerritories.AddRange(Territories.SelectedItems.Cast<SeltaVo.Model.ITerritoryObject>());
        }
    }
}
