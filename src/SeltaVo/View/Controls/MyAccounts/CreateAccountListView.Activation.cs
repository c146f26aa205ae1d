/*
 * Code-behind for the account-list creation control. After the base activation runs, it gives the
 * view model's positive and negative commands to the SaveCancel control.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Reactive.Disposables;
using Windows.UI;
using WinRT;

namespace SeltaVo.View.Controls.MyAccounts
{
    public sealed partial class CreateAccountListView : CreateAccountListViewBase
    {
        public CreateAccountListView()
        {
            InitializeComponent();
        }
        protected override void Activated(CompositeDisposable disposable)
        {
            base.Activated(disposable);
            SaveCancel.PositiveCmd = ViewModel.PositiveCmd;
            SaveCancel.NegativeCmd = ViewModel.NegativeCmd;
        }
    }
}
