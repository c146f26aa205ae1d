/*
 * Container that shows a classic view or a table view of accounts and sends scroll-position save
 * and restore to whichever one the VMAccounts in DataContext marks as active. It also maps the
 * select-all checkbox's three states to view-model calls. Each of those handlers does nothing
 * while SelectAllCodeChange is true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.MyAccounts
{
    public sealed partial class ViewAccountsCtrl
    {
        public ViewAccountsCtrl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns 0 without a VMAccounts DataContext; otherwise it reads the classic view when its
        /// tab is checked and the table view in every other case.
        /// </summary>
        public double GetLastScrollPosition()
        {
            double lastScrollPosition = 0;
            var vmAccounts = this.DataContext as VMAccounts;
            if (vmAccounts != null)
            {
                if (vmAccounts.IsClassicTabChecked)
                {
                    lastScrollPosition = this.ClassicView.GetLastScrollPosition();
                }
                else
                {
                    lastScrollPosition = this.TableView.GetLastScrollPosition();
                }
            }
            return lastScrollPosition;
        }

        public void SetLastScrollPosition(double verticalOffset)
        {
            var vmAccounts = this.DataContext as VMAccounts;
            if (vmAccounts != null)
            {
                if (vmAccounts.IsClassicTabChecked)
                {
                    this.ClassicView.SetLastScrollPosition(verticalOffset);
                }
                else
                {
                    this.TableView.SetLastScrollPosition(verticalOffset);
                }
            }
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is VMAccounts vmAccountsList && !vmAccountsList.SelectAllCodeChange)
            {
                vmAccountsList.SelectAllAccountsInSearch();
            }
        }

        /// <summary>
        /// Unchecking deselects nothing here; it only sets CurrentSelectAllState to true, while
        /// clearing the selection is done by the indeterminate handler below.
        /// </summary>
        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is VMAccounts vmAccountsList && !vmAccountsList.SelectAllCodeChange)
            {
                vmAccountsList.CurrentSelectAllState = true;
            }
        }

        private void ToggleButton_OnIndeterminate(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is VMAccounts vmAccountsList && !vmAccountsList.SelectAllCodeChange)
            {
                vmAccountsList.DeselectAllAccountsInSearch();
            }
        }
    }
}
