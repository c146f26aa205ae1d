/*
 * Code-behind for an account-picker view built on ViewBase<SelectAccountsVM>. On activation it
 * binds the account list and title to the view model and gives the SaveCancel control its save and
 * cancel commands.
 */
using DynamicData.Binding;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.ViewModel.MyAccounts;
using System.Reactive.Disposables;
using System.Linq.Expressions;

namespace SeltaVo.View.Controls.MyAccounts
{
    public sealed partial class SelectAccountsView
    {
        public SelectAccountsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Bindings are tied to the disposable passed in and released with it; the commands are
        /// assigned once rather than bound, so later changes to them are not picked up.
        /// </summary>
        protected override void Activated(CompositeDisposable disposable)
        {
            base.Activated(disposable);

            this.OneWayBindDispose(disposable, this.ViewModel, vm => vm.AccountDetails, v => v.AccountDetails.ItemsSource);
            this.OneWayBindDispose(disposable, this.ViewModel, vm => vm.SelectAccountsLabel, v => v.Title.Text);

            this.SaveCancel.PositiveCmd = ViewModel.PositiveCmd;
            this.SaveCancel.NegativeCmd = ViewModel.NegativeCmd;
        }
    }

    public class SelectAccountsViewBase : ViewBase<SelectAccountsVM>
    {
    }
}
