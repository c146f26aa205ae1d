/*
 * Code-behind for editing account lists. On activation it binds the view model's AccountLists
 * one-way to the list's ItemsSource, passing the activation's disposable, and gives the
 * save/cancel commands to SaveCancel.
 */
using Microsoft.UI.Xaml.Controls;
using System.Reactive.Disposables;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.ViewModel.MyAccounts;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls.MyAccounts
{
    public sealed partial class EditAccountListView : EditAccountListViewBase
    {
        public EditAccountListView()
        {
            InitializeComponent();
        }
        protected override void Activated(CompositeDisposable disposable)
        {
            base.Activated(disposable);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.AccountLists, v => v.AccountLists.ItemsSource);
            SaveCancel.PositiveCmd = ViewModel.PositiveCmd;
            SaveCancel.NegativeCmd = ViewModel.NegativeCmd;
        }
    }
    /// <summary>
    /// Non-generic base that fixes ViewBase's type argument to EditAccountListVM, so the partial
    /// view class can derive from it.
    /// </summary>
    public class EditAccountListViewBase : Tortenex.CrmDesktop.Views.Controls.ViewBase<EditAccountListVM>
    {
    }
}
