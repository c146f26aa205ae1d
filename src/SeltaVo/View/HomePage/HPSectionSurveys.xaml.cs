/*
 * Shows the surveys section of the home page: a list bound to an HPDataSurveys instance, with live
 * search, column sorting, a two-step account-then-survey lookup for starting a new survey, and a
 * bottom app bar for opening a selected survey target. Header texts come from object and field
 * metadata at construction. Starting a survey chains two lookups: the chosen account is stored in
 * the static HPDataSurveys.selectedLookupAccount, which the static survey handler later reads to
 * build the new target. Selecting a row rebuilds the host-supplied bottom app bar and then opens
 * it, and its buttons navigate to SurveyTargetExecutionPage after recording this section as the
 * return target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Microsoft.Xaml.Interactivity;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPSectionSurveys : UserControl, IHomePageWidget
    {
        // Cached refs
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        /// <summary>
        /// Sort direction for _columnSelected; starts false, but the first click on any column sets
        /// it to true, so an initial sort is always ascending.
        /// </summary>
        private bool _isAscend;
        
        /// <summary>
        /// View model for the list; also exposed as RelatedVM and holds a back-reference to this
        /// control through HomePageWidget.
        /// </summary>
        private HPDataSurveys _hpData;
        /// <summary>
        /// Zoomed-out tile returned by TileUI; created once and reused.
        /// </summary>
        private HPZoomTileSurveys _hpTile;
        /// <summary>
        /// Tag of the last clicked column button; the empty start value means the first click never
        /// counts as a repeat click.
        /// </summary>
        private string _columnSelected = "";

        /// <summary>
        /// List that last raised a selection change, kept so the app bar's Closed and button Click
        /// handlers can read or clear its selection later.
        /// </summary>
        object _sender;
        /// <summary>
        /// Backing field for SectionBottomAppBar; it stays null until the host assigns a bar, and
        /// while null, row selections are ignored.
        /// </summary>
        Microsoft.UI.Xaml.Controls.AppBar _bottomAppBarx;

        public HPSectionSurveys()
        {
            // The back-reference is set before anything else so AddNavigationParameter can reach
            // Identifier through _hpData.HomePageWidget.
            _hpData = new HPDataSurveys();
            _hpData.HomePageWidget = this;
            _hpTile = new HPZoomTileSurveys();

            // InitList must run after InitializeComponent, because the named text blocks and
            // newButton it writes to are only created there.
            this.InitializeComponent();
            InitList();
        }

        private void InitList()
        {
            // DataContext is set after InitializeComponent, which is when the list's
            // ListData binding resolves against _hpData.
            this.DataContext = _hpData;

            // Each lookup below replaces a header text only when metadata is found; on null the
            // text defined in the markup is kept.
            VaultObject.DescribeObjectResult describeAccount = _metadataProvider.GetDescribeObjectResult("account__v");
            if (describeAccount != null)
            {
                accountBtnText.Text = describeAccount.Label;
            }

            VaultObject.DescribeObjectResult describeUser = _metadataProvider.GetDescribeObjectResult("user__sys");
            if (describeUser != null)
            {
                userBtnText.Text = describeUser.Label;
            }

            VaultObject.Field locationField = _metadataProvider.GetObjectField("location__v", "medical_event__v", true);
            if (locationField != null)
            {
                locationBtnText.Text = locationField.Label;
            }

            VaultObject.Field accountIdentifierField = _metadataProvider.GetObjectField("account_identifier__v", "account__v", true);
            if (accountIdentifierField != null)
            {
                accountIdentifierBtnText.Text = accountIdentifierField.Label;
            }

            VaultObject.Field userIdentifierField = _metadataProvider.GetObjectField("user_identifier__v", "user__sys", true);
            if (userIdentifierField != null)
            {
                userIdentifierBtnText.Text = userIdentifierField.Label;
            }

            VaultObject.DescribeObjectResult describeSurveyTarget = _metadataProvider.GetDescribeObjectResult("survey_target__v");
            if (describeSurveyTarget != null)
            {
                surveyTargetBtnText.Text = describeSurveyTarget.Label;
            }

            VaultObject.DescribeObjectResult describeObjectType = _metadataProvider.GetDescribeObjectResult("object_type__v");
            if (describeObjectType != null)
            {
                recordTypeBtnText.Text = describeObjectType.Label;
            }

            VaultObject.Field endDateField = _metadataProvider.GetObjectField("end_date__v", "survey_target__v", true);
            if (endDateField != null)
            {
                endDateBtnText.Text = endDateField.Label;
            }

            // Gives the icon-style New button an accessible name from the message catalog, with
            // "New" as the fallback.
            AutomationProperties.SetName(newButton, MessageManager.getMessageCatalogWithDefault("NEW", MessageCatalogConstants.MSG_CAT_COMMON, "New"));
        }

        /// <summary>
        /// Starts the new-survey flow by opening an account lookup; its SearchCompleted event leads
        /// on to the survey lookup.
        /// </summary>
        private void newButton_Tapped(object sender, RoutedEventArgs e)
        {
            VaultObject.DescribeObjectResult describeAccount = _metadataProvider.GetDescribeObjectResult("account__v");
            // Fallback title, used when no metadata describes account__v.
            string pluralLabel = "Accounts";
            if (describeAccount != null)
            {
                pluralLabel = describeAccount.LabelPlural;
            }

            Lookup accountLookup = new Lookup(pluralLabel, "account__v", false);
            accountLookup.SearchCompleted += accountLookup_SearchCompleted;
            accountLookup.VMLinkLabel = new VMLinkLabel("account__v");
            accountLookup.open();
        }

        /// <summary>
        /// Second step of the flow: on an account pick, remembers it and opens a survey lookup; an
        /// empty selection or an item that is not a GenericObjectSummary ends the flow silently.
        /// </summary>
        private void accountLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                GenericObjectSummary selectedRecord = e.AddedItems[0] as GenericObjectSummary;
                if (selectedRecord != null)
                {
                    // Stored statically because surveyLookup_SearchCompleted is static and has no
                    // other path back to the chosen account.
                    HPDataSurveys.selectedLookupAccount = selectedRecord;

                    VaultObject.DescribeObjectResult describeSurvey = _metadataProvider.GetDescribeObjectResult("survey__v");
                    string pluralLabel = "Surveys";
                    if (describeSurvey != null)
                    {
                        pluralLabel = describeSurvey.LabelPlural;
                    }

                    Lookup surveyLookup = new Lookup(pluralLabel, "survey__v", false);
                    surveyLookup.SearchCompleted += surveyLookup_SearchCompleted;
                    surveyLookup.BackButtonPressed += surveyLookup_BackButtonPressed;
                    // The selected account's Id is passed into the survey lookup's VMLinkLabel,
                    // tying the survey search to that account.
                    surveyLookup.VMLinkLabel = new VMLinkLabel("survey__v", selectedRecord.Id, null);
                    surveyLookup.open();
                }
            }
        }

        /// <summary>
        /// Back from the survey step reopens the account step, with the same title and handler as
        /// newButton_Tapped, so the user can pick a different account.
        /// </summary>
        private void surveyLookup_BackButtonPressed(object sender, RoutedEventArgs e)
        {
            VaultObject.DescribeObjectResult describeAccount = _metadataProvider.GetDescribeObjectResult("account__v");
            string pluralLabel = "Accounts";
            if (describeAccount != null)
            {
                pluralLabel = describeAccount.LabelPlural;
            }

            Lookup accountLookup = new Lookup(pluralLabel, "account__v", false);
            accountLookup.SearchCompleted += accountLookup_SearchCompleted;
            accountLookup.VMLinkLabel = new VMLinkLabel("account__v");
            accountLookup.open();
        }

        /// <summary>
        /// Final step: ElementAtOrDefault returns null on an empty selection, so nothing happens
        /// then; otherwise a new survey target is created from the survey Id plus the stored
        /// account's Name and Id, and the execution page opens with it.
        /// </summary>
        public static void surveyLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            GenericObjectSummary selectedRecord = e.AddedItems.ElementAtOrDefault(0) as GenericObjectSummary;
            if (selectedRecord != null)
            {
                MSurveyTarget surveyTarget = SurveyUtils.CreateNewSurveyTarget(selectedRecord.Id, HPDataSurveys.selectedLookupAccount.Name, HPDataSurveys.selectedLookupAccount.Id);
                ServiceLocator.Current.GetInstance<INavigationService>().Navigate("SurveyTargetExecutionPage", surveyTarget);
            }
        }

        /// <summary>
        /// The app bar content is rebuilt before opening, because OpenBottomAppBar reads the button
        /// list from the content's Tag.
        /// </summary>
        private void surveyTargetListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SectionBottomAppBar == null)
            {
                return;
            }

            _sender = sender;

            ConfigureBottomAppBarContent();
            OpenBottomAppBar(sender);
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trimmed so leading or trailing spaces do not change the filter; the search is rerun
            // on every text change.
            string searchText = searchTextBox.Text.Trim();
            _hpData.SearchText(searchText);
        }
        
        private void columnClicked(object sender, RoutedEventArgs e)
        {
            Button clickedButton = sender as Button;
            if (clickedButton == null)
            {
                return;
            }

            // Compares the new Tag with the previous column before _columnSelected is overwritten.
            bool sameColumn = clickedButton.Tag.Equals(_columnSelected);
            
            _columnSelected = clickedButton.Tag as string;
            
            // Example: clicking "name" twice sorts ascending and then descending; clicking "date"
            // after that resets the order to ascending.
            if (sameColumn)
            {
                _isAscend = !_isAscend;
            }
            else
            {
                _isAscend = true;
            }

            _hpData.SortList( _columnSelected, _isAscend);
        }

        #region IHomePageWidget Members
        public string Identifier
        {
            get
            {
                // Runtime type name, so this is "HPSectionSurveys"; AddNavigationParameter sends
                // it to identify this section.
                return GetType().Name;
            }
        }

        public IHomePageVM RelatedVM
        {
            get
            {
                return _hpData;
            }
        }

        public UserControl TileUI
        {
            get
            {
                return _hpTile;
            }
        }

        public UserControl SectionUI
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Records this section's identifier under HomePageUtils.NavigateToHomePageSection before a
        /// navigation; a null service is skipped.
        /// </summary>
        public void AddNavigationParameter(INavigationService service)
        {
            if (service != null)
            {
                service.AddParameter(HomePageUtils.NavigateToHomePageSection, _hpData.HomePageWidget.Identifier);
            }
        }
        #endregion

        #region BottomAppBar Members

        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
        {
            get { return _bottomAppBarx; }
            set { _bottomAppBarx = value; }
        }
        #endregion

        /// <summary>
        /// Opens the bar only when the sender is a TortenexListView whose selected item is a
        /// SectionData; any other selection leaves it collapsed, as ConfigureBottomAppBarContent
        /// left it.
        /// </summary>
        private void OpenBottomAppBar(object sender)
        {
            if (sender is TortenexListView)
            {
                var selectedData = (sender as TortenexListView).SelectedItem;

                if (selectedData is HPDataSurveys.SectionData)
                {
                    HPDataSurveys.SectionData selectedSectionData = selectedData as HPDataSurveys.SectionData;
                    // The button list comes from the Grid's Tag set in
                    // ConfigureBottomAppBarContent, so a lookup by Name finds them without walking
                    // the visual tree.
                    List<Button> appBarButtons = (((SectionBottomAppBar.Content as Grid).Tag) as List<Button>);

                    Button _editBtn = appBarButtons.Find(x => x.Name == "EditButton");
                    Button _viewBtn = appBarButtons.Find(x => x.Name == "ViewButton");

                    // In edit mode only Edit shows; otherwise both buttons keep the visibility
                    // they were created with.
                    if (selectedSectionData.SurveyTargetData.isEditMode)
                    {
                        if (_editBtn != null)
                            _editBtn.Visibility = Visibility.Visible;
                        if (_viewBtn != null)
                            _viewBtn.Visibility = Visibility.Collapsed;
                    }

                    SectionBottomAppBar.Visibility = Visibility.Visible;
                    SectionBottomAppBar.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Resets the host's bar to closed and collapsed, applies the theme brush and style, then
        /// builds a two-column grid with the buttons right-aligned in the right column.
        /// </summary>
        private void ConfigureBottomAppBarContent()
        {
            SectionBottomAppBar.Content = null;
            SectionBottomAppBar.Background = Application.Current.Resources["ColorY"] as SolidColorBrush;
            SectionBottomAppBar.Style = Application.Current.Resources["TortenexBottomAppBar"] as Style;
            // Closed and LostFocus handlers are added here; each handler removes its own
            // subscription when it runs.
            SectionBottomAppBar.Closed += new EventHandler<object>(bottomAppBar_Closed);
            SectionBottomAppBar.LostFocus += new RoutedEventHandler(_bottomAppBar_LostFocus);
            SectionBottomAppBar.IsOpen = false;
            SectionBottomAppBar.Visibility = Visibility.Collapsed;

            Grid appBarMasterGrid = new Grid() { Margin = new Thickness(20, 0, 20, 0) };
            // Two equal star widths split the bar in half; only the right half holds content.
            appBarMasterGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });
            appBarMasterGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });

            // Appbar columns
            StackPanel spButtons = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetRow(spButtons, 0);
            Grid.SetColumn(spButtons, 1);
            List<Button> buttons = new List<Button>();

            Button editBtn = new Button();
            editBtn.Style = Application.Current.Resources["EditAppBarButtonStyle"] as Style;
            editBtn.Name = "EditButton";
            editBtn.Click += new RoutedEventHandler(appBarButton_Click);
            AutomationProperties.SetName(editBtn, MessageManager.getMessageCatalogWithDefault("Edit", MessageCatalogConstants.MSG_CAT_COMMON, "Edit"));
            spButtons.Children.Add(editBtn);
            buttons.Add(editBtn);

            Button viewBtn = new Button();
            viewBtn.Style = Application.Current.Resources["ViewAppBarButtonStyle"] as Style;
            viewBtn.Name = "ViewButton";
            viewBtn.Click += new RoutedEventHandler(appBarButton_Click);
            spButtons.Children.Add(viewBtn);
            buttons.Add(viewBtn);

            appBarMasterGrid.Children.Add(spButtons);

            // The Tag carries the buttons so OpenBottomAppBar can change their visibility after
            // this method returns.
            appBarMasterGrid.Tag = buttons;

            SectionBottomAppBar.Content = appBarMasterGrid;
        }

        /// <summary>
        /// Hides the bar when it loses focus, without touching the list selection.
        /// </summary>
        private void _bottomAppBar_LostFocus(object sender, RoutedEventArgs e)
        {
            SectionBottomAppBar.LostFocus -= new RoutedEventHandler(_bottomAppBar_LostFocus);
            SectionBottomAppBar.IsOpen = false;
            SectionBottomAppBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On close, clears the list selection with SelectedIndex -1, so a later click on the same
        /// row counts as a new selection and reopens the bar.
        /// </summary>
        private void bottomAppBar_Closed(object sender, object e)
        {
            SectionBottomAppBar.Closed -= new EventHandler<object>(bottomAppBar_Closed);
            if (_sender is TortenexListView)
            {
                (_sender as TortenexListView).SelectedIndex = -1;
            }

            SectionBottomAppBar.IsOpen = false;
            SectionBottomAppBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Edit and View share this handler; each reopens the selected row's SurveyTargetData,
        /// checking again that the stored list still holds a SectionData.
        /// </summary>
        private void appBarButton_Click(object sender, RoutedEventArgs e)
        {
            if ((_sender is TortenexListView) &&
                ((_sender as TortenexListView).SelectedItem is HPDataSurveys.SectionData))
            {
                var navigator = ServiceLocator.Current.GetInstance<INavigationService>();
                // Records this section before navigating, so returning from
                // SurveyTargetExecutionPage can bring back this home page section.
                AddNavigationParameter(navigator);
                navigator.Navigate("SurveyTargetExecutionPage", ((_sender as TortenexListView).SelectedItem as HPDataSurveys.SectionData).SurveyTargetData);
            }
        }
    }
}
