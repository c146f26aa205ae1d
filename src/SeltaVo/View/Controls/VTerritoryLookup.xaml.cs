/*
 * Shows a list of territories and reports the user's choice to its host through the Submitted,
 * Cancelled and Back events. The constructor sets localized button captions and the title, with
 * English fallbacks. The view model is read from DataContext when the grid loads, so that load
 * must happen before Submit is tapped. Submit copies the names of the selected list items into the
 * view model's SelectedTerritories and then raises Submitted, so handlers can read the names
 * there.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using System;

namespace SeltaVo.View.Controls
{
    public sealed partial class VTerritoryLookup : UserControl
    {
        /// <summary>
        /// Null until Grid_Loaded runs, and also null if DataContext is not a VMTerritorySelector.
        /// </summary>
        VMTerritorySelector vm;
        public event EventHandler<EventArgs> Submitted;
        private void OnSubmitted()
        {
            if (Submitted != null) Submitted(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Cancelled;
        private void OnCancelled()
        {
            if (Cancelled != null) Cancelled(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Back;
        private void OnBack()
        {
            if (Back != null) Back(this, EventArgs.Empty);
        }

        public VTerritoryLookup()
        {
            this.InitializeComponent();
            appBarCancel.Content = MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            appBarBack.Content = MessageManager.getMessageCatalogWithDefault("BACK", MessageCatalogConstants.MSG_CAT_COMMON, "Back");
            appBarSubmit.Content = MessageManager.getMessageCatalogWithDefault("SUBMIT", MessageCatalogConstants.MSG_CAT_COMMON, "Submit");
            title.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_ASSIGN_TERRITORIES_HELP_TEXT, MessageCatalogConstants.MSG_CAT_NETWORK, "Choose Territories to Assign");
        }

        private void SubmitButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Clearing first makes the list hold only the current selection, not names kept from
            // an earlier submit.
            vm.SelectedTerritories.Clear();
            foreach (var t in SearchResult.SelectedItems)
            {
                // The as cast gives null for an item that is not an ITerritoryObject, and reading
                // Name on it would then throw.
                vm.SelectedTerritories.Add((t as ITerritoryObject).Name);
            }
            OnSubmitted();
        }

        private void CancelButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            OnCancelled();
        }

        private void BackButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            OnBack();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            vm = this.DataContext as VMTerritorySelector;
        }

        private void SearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Submit is enabled only while at least one item is selected.
            if (SearchResult.SelectedItems.Count > 0)
            {
                appBarSubmit.IsEnabled = true;
            }
            else
            {
                appBarSubmit.IsEnabled = false;
            }
        }
    }
}
