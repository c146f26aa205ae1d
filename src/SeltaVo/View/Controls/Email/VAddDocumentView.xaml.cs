/*
 * Provides a picker for adding email fragments, with a selection limit, a favorite toggle and a
 * way to close. The list's own selection and each summary's Selected and SelectedOrder flags are
 * kept in step in both directions: selection and checkbox events write the flags, and
 * RestoreSelection rebuilds the list selection from the flags after filtering. The
 * _isInternalChange flag marks changes the code makes itself, so the selection handler ignores
 * them. Cancel, add or a picked fragment all end in OnSearchCompleted, which raises
 * SearchCompleted and closes the hosting popup if there is one.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class VAddDocumentView : UserControl
    {
        /// <summary>
        /// Shared view model; its MaxSelection, counters and FragmentDisplay list drive every
        /// handler below.
        /// </summary>
        private SeltaVo.ViewModel.Email.VMAddFragments _vm;
        /// <summary>
        /// Set only by the sizing constructor; stays null when the view fills the window, so
        /// OnSearchCompleted then only raises the event.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Primitives.Popup _popup;
        /// <summary>
        /// True while code changes ShowTemplateList.SelectedItems, so
        /// ShowTemplateList_SelectionChanged returns at once instead of assigning new orders or
        /// checking the limit again.
        /// </summary>
        private bool _isInternalChange = false;
        public event EventHandler<EventArgs> SearchCompleted;
        /// <summary>
        /// Sizes the view to the whole app window and keeps no popup to close.
        /// </summary>
        public VAddDocumentView(SeltaVo.ViewModel.Email.VMAddFragments vm)
        {
            this.InitializeComponent();
            this.Width = App.Window.Bounds.Width;
            this.Height = App.Window.Bounds.Height;
            _vm = vm;
            this.DataContext = vm;
        }

        /// <summary>
        /// Takes an explicit size and the popup that hosts the view, so finishing a search also
        /// closes it.
        /// </summary>
        public VAddDocumentView(SeltaVo.ViewModel.Email.VMAddFragments vm, double height, double width, Popup popup)
        {
            this.InitializeComponent();
            this.Width = width;
            this.Height = height;
            _vm = vm;
            this.DataContext = vm;
            _popup = popup;
        }
        private void OnSearchCompleted()
        {
            // Listeners are told before the popup closes.
            SearchCompleted?.Invoke(this, EventArgs.Empty);
            if (_popup != null)
                _popup.IsOpen = false;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _vm.CancelSelection();
            OnSearchCompleted();
        }

        private void AddSelected_Click(object sender, RoutedEventArgs e)
        {
            _vm.AttachFragmentCommand.Execute(null);
            OnSearchCompleted();
        }

        private void TopNode_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus in the search box as soon as the view's top element loads.
            this.ctrlSearch.Focus(FocusState.Programmatic);
        }

        private void Fragments_FragmentSelected(object sender, EventArgs e)
        {
            OnSearchCompleted();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A filter choice changes FragmentDisplay, and the view model then raises
            // FiltersApplied, which restores the list selection.
            _vm.ApplyFilters();
        }

        private void ShowTemplateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns for changes made by this view's own code, which set the flag around their
            // edits.
            if (_isInternalChange) return;

            var listView = (ListView)sender;
            var current  = listView.SelectedItems.Cast<SeltaVo.ViewModel.Email.EmailFragmentSummary>().ToList();

            // Enforce max — check BEFORE assigning — block visually by toggling back
            if (_vm.MaxSelection > 0 && current.Count > _vm.MaxSelection)
            {
                // The removals below raise this event again; the flag makes those calls return at
                // once.
                _isInternalChange = true;
                foreach (var added in e.AddedItems.Cast<SeltaVo.ViewModel.Email.EmailFragmentSummary>())
                {
                    // Remove without triggering recursion by temporarily flagging
                    listView.SelectedItems.Remove(added);
                    added.Selected = false;
                    added.SelectedOrder = -1;
                }
                _vm.UpdateSelectedCount();
                _isInternalChange = false;
                ShowLimitMessage();
                return; // don't fall through to assign order
            }

            // Under the limit, each added item gets the next order number from the view model, and
            // each removed item loses its order.
            _isInternalChange = true;
            foreach (var added in e.AddedItems.Cast<SeltaVo.ViewModel.Email.EmailFragmentSummary>())
            {
                added.Selected = true;
                added.SelectedOrder = _vm.GetNewSelectedIndex();
            }
            foreach (var removed in e.RemovedItems.Cast<SeltaVo.ViewModel.Email.EmailFragmentSummary>())
            {
                // Items that left the list because of a filter are not in FragmentDisplay, so they
                // keep Selected and SelectedOrder and come back when RestoreSelection runs.
                if (_vm.FragmentDisplay.Contains(removed))
                {
                    removed.Selected = false;
                    removed.SelectedOrder = -1;
                }
            }
            _vm.UpdateSelectedCount();
            _isInternalChange = false;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var summary = (SeltaVo.ViewModel.Email.EmailFragmentSummary)checkBox.DataContext;

            // The summary's flag, not the checkbox state, decides whether this click selects or
            // deselects.
            if (summary.Selected)
            {
                // Deselect
                ShowTemplateList.SelectedItems.Remove(summary);
                summary.Selected = false;
                summary.SelectedOrder = -1;
                _vm.UpdateSelectedCount();
            }
            else
            {
                // Check limit
                if (_vm.MaxSelection > 0 && ShowTemplateList.SelectedItems.Count >= _vm.MaxSelection)
                {
                    // Revert checkbox state — it was already toggled on by the control
                    checkBox.IsChecked = false;
                    _vm.UpdateSelectedCount();
                    ShowLimitMessage();
                    return;
                }

                ShowTemplateList.SelectedItems.Add(summary);
                summary.Selected = true;
                summary.SelectedOrder = _vm.GetNewSelectedIndex();
                _vm.UpdateSelectedCount();
            }
        }

        private void ShowLimitMessage()
        {
            // Shows a dialog built from the view model's limit title and error text.
            if (_vm != null)
            {
                var message = new TortenexMessageOK(_vm.FragmentsLimitTitle, _vm.FragmentsLimitError);
                message.Show();
            }
        }

        private void FavoriteStar_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks that do not come from an element bound to a fragment summary.
            if (sender is not FrameworkElement fe || fe.DataContext is not SeltaVo.ViewModel.Email.EmailFragmentSummary fragment)
                return;

            // The view model returns false when the toggle is refused, and the alert then reports
            // the favorite limit.
            bool success = _vm.ToggleFavorite(fragment);
            if (!success)
            {
                // show a user-facing alert
                ShowFavoriteLimitAlert();
            }
        }

        private void ShowFavoriteLimitAlert()
        {
            // Header and body come from the message catalog, with English default text if there is
            // no catalog entry.
            string header = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                SeltaVo.Settings.MessageCatalogConstants.MSG_APPROVEDEMAIL_FAVORITE_LIMIT_REACHED_HEADER,
                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                "Favorite Limit Reached");
            string body = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                SeltaVo.Settings.MessageCatalogConstants.MSG_APPROVEDEMAIL_FAVORITE_LIMIT_REACHED_FRAGMENT,
                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                "You have reached the favorite limit for documents.");
            new TortenexMessageOK(header, body).Show();
        }

        // Restore selections after filter change
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Syncs the list with the flags on first load, then listens for later filter runs.
            RestoreSelection();
            _vm.FiltersApplied += OnFiltersApplied;
            // The Unloaded handler removes itself as well as the FiltersApplied handler, so each
            // later Loaded adds both just once.
            this.Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _vm.FiltersApplied -= OnFiltersApplied;
            this.Unloaded -= UserControl_Unloaded;
        }

        private void OnFiltersApplied(object sender, EventArgs e)
        {
            RestoreSelection();
        }

        private void RestoreSelection()
        {
            // Clearing and refilling raise SelectionChanged; the flag keeps those events from
            // changing orders or the count.
            _isInternalChange = true;
            ShowTemplateList.SelectedItems.Clear();
            foreach (var item in _vm.FragmentDisplay)
            {
                if (item.Selected)
                    ShowTemplateList.SelectedItems.Add(item);
            }
            _isInternalChange = false;
        }

    }
}
