/*
 * A full-window account lookup control that shows a view model's account list and narrows it as
 * the user types. The constructor takes the view model, sizes the control to the app window, picks
 * a row template based on ShowIdentifier and starts with InitialAccounts. Each text change either
 * restores the initial list or runs the view model's search and then shows its Accounts, unless a
 * newer change has happened meanwhile. Tapping a row hands the account to the view model and
 * raises SearchCompleted, while tapping the background raises SearchCancelled.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.View.EM;
using WinRT;

namespace SeltaVo.View.Controls
{
    [WinRT.GeneratedBindableCustomProperty()]
    public sealed partial class TortenexAccountsLookup
      : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Every search goes through this one instance, created in the constructor before anything
        /// else.
        /// </summary>
        private SynchronizedAsync _synchronizedAsync;

        /// <summary>
        /// Counts text changes, so a search that finishes after a later change is not shown.
        /// </summary>
        private int _searchGeneration;

        /// <summary>
        /// Raised only after a tapped account has been passed to the view model's SelectAccount.
        /// </summary>
        public event EventHandler<EventArgs>? SearchCompleted;
        private void OnSearchCompleted()
        {
            if (SearchCompleted != null)
                SearchCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the background is tapped; no account is selected on this path.
        /// </summary>
        public event EventHandler<EventArgs>? SearchCancelled;
        private void OnCancelled()
        {
            if (SearchCancelled != null)
                SearchCancelled(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same object as DataContext, set once in the constructor; searches read InitialAccounts
        /// and Accounts from it.
        /// </summary>
        private VMAccountsLookup _vm;

        public TortenexAccountsLookup(VMAccountsLookup vm)
        {
            _synchronizedAsync = new SynchronizedAsync();

            InitializeComponent();

            DataContext = _vm = vm;

            // Size is taken from the window bounds once, at construction; nothing in this control
            // updates it later.
            Width = App.Window.Bounds.Width;
            Height = App.Window.Bounds.Height;

            // Without the identifier, the third header column is collapsed to zero width and rows
            // use AccountTemplate2; otherwise rows use AccountTemplate1.
            if (!vm.ShowIdentifier)
            {
                HeaderGrid.ColumnDefinitions[2].Width = new GridLength(0);
                AcctSearchResult.ItemTemplate = this.Resources["AccountTemplate2"] as DataTemplate;
            }
            else
            {
                AcctSearchResult.ItemTemplate = this.Resources["AccountTemplate1"] as DataTemplate;
            }
            AcctSearchResult.ItemsSource = (this.DataContext as VMAccountsLookup)!.InitialAccounts;
            updateHeaderName();
        }


        private void Account_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Taps come from the row Grid of the item template; senders that are not a Grid, or
            // rows whose DataContext is not a VMAccountLookup, are ignored.
            var grid = sender as Grid;
            if (grid == null)
                return;

            var acct = grid.DataContext as VMAccountLookup;
            if (acct == null)
                return;

            _vm.SelectAccount(acct);
            OnSearchCompleted();
        }

        private async void Search_TextChanged(object sender, System.EventArgs e)
        {
            // Numbered before any await, and early returns count too: type "ab" (1) then "abc"
            // (2), and when search 1 finishes it sees 1 != 2 and is dropped.
            var generation = ++_searchGeneration;
            // With advanced search the text is used as typed; otherwise it is trimmed, so "  "
            // counts as empty and restores the initial list.
            string searchString = TortenexSettings.IsAdvancedSearchEnabled
                ? (sender as SearchCtrl)!.SearchText
                : (sender as SearchCtrl)!.SearchText.Trim();
            if (searchString.Length == 0)
            {
                AcctSearchResult.ItemsSource = (this.DataContext as VMAccountsLookup)!.InitialAccounts;
                updateHeaderName();
                return;
            }

            var cjk = AppConst.CjkRegex.IsMatch(searchString);

            // A single non-CJK character such as "a" just shows the initial list, while one CJK
            // character already searches.
            if (searchString.Length < 2 && !cjk)
            {
                AcctSearchResult!.ItemsSource = _vm.InitialAccounts;
                updateHeaderName();
                return;
            }

            // The results are read from _vm.Accounts after the await, not from this call's return
            // value.
            await _synchronizedAsync.Execute(() => _vm.SearchAccounts(searchString, cjk));
            if (generation != _searchGeneration)
                return;

            AcctSearchResult!.ItemsSource = _vm.Accounts;
            updateHeaderName();
        }

        /// <summary>
        /// With HeaderName "Accounts" and 12 rows shown this reads "Accounts (12)"; whatever
        /// ItemsSource holds must be an ICollection&lt;VMAccountLookup&gt;.
        /// </summary>
        private void updateHeaderName() => HeaderName.Header = _vm.HeaderName + " (" + (AcctSearchResult!.ItemsSource as ICollection<VMAccountLookup>)!.Count.ToString() + ")";

        private void BackGround_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e) => OnCancelled();

        /// <summary>
        /// Puts keyboard focus in the search box once the rows load, so typing can start at once.
        /// </summary>
        private void Rows_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ctrlSearch.Focus(FocusState.Programmatic);
    }
}
