/*
 * Backs a page that lists territory projects. On each navigation it creates a new
 * VMTerritoryProject as the page's data context and sets the empty-list text from the message
 * catalog, falling back to English. On load it marks the review-by-date button as the view model's
 * current sort button. It then tags each column header button with a sort parameter naming a
 * field. Back taps go through the shared navigation service, while right-tap or holding shows the
 * navigation history.
 */
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;
using CommonServiceLocator;
using SeltaVo.Core;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utility;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Align;
using static SeltaVo.ViewModel.Align.VMTerritoryProject;

namespace SeltaVo.View.Align
{
    public sealed partial class VTerritoryProjectsList : Page
    {
        private INavigationService _navigationService;
        public VTerritoryProjectsList()
        {
            // Resolved once per page instance; GoBack depends on it.
            this._navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            this.InitializeComponent();            
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A fresh view model on every visit, so this page keeps no list or sort state from an
            // earlier navigation.
            this.DataContext = new VMTerritoryProject();
            NoRecords.Text = MessageManager.getMessageCatalogWithDefault("NO_RECORDS", MessageCatalogConstants.MSG_CAT_COMMON, "No records to display");
        }

        private void GoBack(object sender, TappedRoutedEventArgs e)
        {
            this._navigationService.GoBack();
        }

        private void ShowNavigationHistory(object sender, RightTappedRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        /// <summary>
        /// Holding gives touch input the same history popup that right-tap gives.
        /// </summary>
        private void backButton_Holding(object sender, HoldingRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup is skipped unless the view model is in place; the `is` test alone already
            // excludes null.
            if ((this.DataContext != null) && (this.DataContext is VMTerritoryProject))
            {
                (this.DataContext as VMTerritoryProject).CurrentSortButton = this.btnReviewByDateTxt;
                // Each Tag pairs a field key with the header's text block, and every column passes
                // true as the first argument.
                this.btnProjectTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "name__v", this.txtProjectTxt);
                this.btnDescriptionTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "description__aln", this.txtDescriptionTxt);
                this.btnStatusTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "state__v", this.txtStatusTxt);
                this.btnReviewByDateTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "review_date__aln", this.txtReviewByDateTxt);
                this.btnEffectiveDateTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "planned_publish_date__aln", this.txtEffectiveDateTxt);
                this.btnNumberOfTerrsTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "territory_count", this.txtNumberOfTerrsTxt);
            }
        }
    }
}
