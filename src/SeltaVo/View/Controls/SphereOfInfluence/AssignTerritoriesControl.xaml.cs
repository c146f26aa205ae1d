/*
 * Shows a dialog where the user picks one or more territories from a list and then confirms with
 * Submit or closes with Cancel. Each selection change turns Submit on only while something is
 * selected. The two button handlers record which button closed the dialog. After the dialog
 * closes, a caller reads IsSubmitClicked to tell the two apart and SelectedTerritories to get the
 * picked items.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    public sealed partial class AssignTerritoriesControl : ContentDialog
    {
        /// <summary>
        /// Each label is looked up in the message catalog by key and category, with the literal
        /// text passed as the fallback.
        /// </summary>
        public string LABEL_TITLE => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_ADD_ACCOUNT, MessageCatalogConstants.MSG_CAT_NETWORK, "Add Account");

        public string LABEL_CHOOSE => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_ASSIGN_TERRITORIES_HELP_TEXT, MessageCatalogConstants.MSG_CAT_NETWORK, "Choose territorries to assign");

        public string LABEL_CANCEL => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        public string LABEL_SUBMIT => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit");

        public AssignTerritoriesControl()
        {
            this.InitializeComponent();
              // A ContentDialog needs a XamlRoot before it can be shown, so the app-wide root is
              // attached here.
              XamlRoot = App.XamlRoot;

        }

        public IList<ITerritoryObject> SelectedTerritories
        {
            get
            {
                // A missing or empty selection yields null rather than an empty list, so callers
                // must check for null.
                if (listTerritories.SelectedItems != null && listTerritories.SelectedItems.Count > 0)
                {
                    return listTerritories.SelectedItems.Select(x => x as ITerritoryObject).ToList();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Starts false and is changed only by the two button handlers below.
        /// </summary>
        public bool IsSubmitClicked { get; private set; } = false;

        private void listTerritories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Submit stays enabled only while the list has a source and at least one selected
            // item, so clearing the selection disables it again.
            if (listTerritories.ItemsSource != null && listTerritories.SelectedItems != null && listTerritories.SelectedItems.Count > 0)
            {
                this.IsPrimaryButtonEnabled = true;
            }
            else
            {
                this.IsPrimaryButtonEnabled = false;
            }
        }

        // EXPLANATION: SecondaryButton mapped to Cancel
        private void AssignTerritoriesControl_OnSecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            this.IsSubmitClicked = false;
        }

        // EXPLANATION: PrimaryButton mapped to Submit
        private void AssignTerritoriesControl_OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
             this.IsSubmitClicked = true;
        }
    }
}
