/*
 * Shows the home-page section that lists call objectives in a sortable, searchable table, with a
 * bottom app bar of actions for the selected row. The constructor loads the rows once from the
 * data view model into _sectionData, which stays the unfiltered source. Loading, searching and
 * header clicks each build a new list from it, pass it through DoSort, assign it to the list view
 * and then refresh the row count. Each column header Button maps to a Run whose text is the arrow
 * for that column, so the Runs are both the sort indicator and the stored sort state. Selecting a
 * row rebuilds the app bar supplied through SectionBottomAppBar, sets which action buttons show,
 * and opens it; each action clears the selection and navigates, after passing this widget's
 * identifier to the navigation service.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.HomePage
{
    /// <summary>
    /// Section UI for Call Objective
    /// </summary>
    public sealed partial class HPSectionCallObjectives : UserControl, IHomePageWidget
    {
        /// <summary>
        /// View model for the section; the constructor points its HomePageWidget back at this
        /// control, which AddNavigationParameter later reads for the identifier.
        /// </summary>
        private HPDataCallObjectives _hpData = null;
        /// <summary>
        /// Resolved during field initialisation, before the constructor body runs; only IsEditable
        /// uses it.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private HPZoomTileCallObjectives _hpTile = null;
        /// <summary>
        /// Maps each header button to its arrow Run. The keys decide which clicks columnClicked and
        /// DoSort accept.
        /// </summary>
        private Dictionary<Button, Run> _buttonRunObjs;
        /// <summary>
        /// The trailing space is part of the value; NewSortOrder and DoSort compare Run text to
        /// these strings exactly.
        /// </summary>
        private const string _ascendChar = "▲ ";
        private const string _decendChar = "▼ ";
        /// <summary>
        /// The full, unfiltered row set, built once at construction; searches and sorts make new
        /// lists from it and never change it, so clearing the search brings back every row.
        /// </summary>
        private List<HPSectionCallObjectivesListData> _sectionData;
        /// <summary>
        /// Backing field for SectionBottomAppBar, which is assigned from outside; while it is null,
        /// selecting a row does nothing.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.AppBar _bottomAppBar = null;

        public HPSectionCallObjectives()
        {
            _hpData = new HPDataCallObjectives();
            _hpData.HomePageWidget = this;
            _hpTile = new HPZoomTileCallObjectives();

            // Must run before SetupButtonAndRunMapping, which reads the named header buttons and
            // Runs created here.
            this.InitializeComponent();

            this.DataContext = _hpData;
            // Rows are built once here; the list view is filled later, in its Loaded handler.
            SetupSectionData();
            SetupButtonAndRunMapping();
        }

        public double MaxListHeight
        {
            get
            {
                // Example: a window 1000 high gives 600.
                return App.Window.Bounds.Height * 0.6;
            }
        }

        private void SetupSectionData()
        {
            _sectionData = new List<HPSectionCallObjectivesListData>();

            // One timestamp is shared by all rows, so each row is judged against the same moment.
            DateTime now = DateTime.Now;
            List<MCallObjective> coData = _hpData.HomePageCallObjectiveData();
            foreach (MCallObjective co in coData)
            {
                _sectionData.Add(new HPSectionCallObjectivesListData(co, now));
            }
        }

        private void columnClicked(object sender, RoutedEventArgs e)
        {
            // Ignores clicks from unmapped buttons and clicks when there are no rows, which also
            // keeps the placeholder row shown for an empty list from being sorted.
            if (!(sender is Button b) || !_buttonRunObjs.ContainsKey(b) || _sectionData.Count == 0)
            {
                return;
            }

            // Toggles this column's Run before the clear; the new direction is kept in dir, and
            // DoSort writes it back after the clear. Example: To Date showing "▼ " becomes "▲ ",
            // and a blank Name column becomes "▲ ".
            string dir = this.NewSortOrder(_buttonRunObjs[b]);
            // Blanks every arrow, including the clicked one, so only one column shows a direction
            // after DoSort.
            ClearAllColumnSortIndicator();
            // Always sorts the full _sectionData, so a header click drops any current search
            // filter.
            HPSectionCallObjectivesListView.ItemsSource = this.DoSort(b, dir, _sectionData);
            SectionRowsCountTextBlk.Text = _hpData.GetSectionRowsCountText(HPSectionCallObjectivesListView.ItemsSource);
        }

        private void SetupButtonAndRunMapping()
        {
            _buttonRunObjs = new Dictionary<Button, Run>();

            _buttonRunObjs.Add(nameBtn, nameBtnRun);
            _buttonRunObjs.Add(accountBtn, accountBtnRun);
            _buttonRunObjs.Add(locationBtn, locationBtnRun);
            _buttonRunObjs.Add(accountIdentifierBtn, accountIdentifierBtnRun);
            _buttonRunObjs.Add(recordTypeBtn, recordTypeBtnRun);
            _buttonRunObjs.Add(fromDateBtn, fromDateBtnRun);
            _buttonRunObjs.Add(toDateBtn, toDateBtnRun);
        }

        private void ClearAllColumnSortIndicator()
        {
            foreach (var buttonRunObj in _buttonRunObjs)
            {
                buttonRunObj.Value.Text = string.Empty;
            }
        }

        /// <summary>
        /// Returns and stores the next direction: blank goes to ascending, ascending goes to
        /// descending, and anything else goes to ascending. A null Run gives an empty string, which
        /// DoSort treats as descending.
        /// </summary>
        private string NewSortOrder(Run run)
        {
            if (null == run)
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(run.Text))
            {
                run.Text = _ascendChar;
            }
            else
            {
                if (run.Text == _ascendChar)
                {
                    run.Text = _decendChar;
                }
                else
                {
                    run.Text = _ascendChar;
                }
            }

            return run.Text;
        }

        private List<HPSectionCallObjectivesListData> DoSort(Button btn, string sortOrder, List<HPSectionCallObjectivesListData> inputList)
        {
            // Unmapped buttons and lists of zero or one row come back unchanged and the arrow is
            // not written, so after columnClicked's clear no column shows one.
            if (!_buttonRunObjs.ContainsKey(btn) || inputList.Count <= 1)
            {
                return inputList;
            }

            // The arrow is written here so that callers which skip NewSortOrder, such as load and
            // search, still show which column is sorted.
            _buttonRunObjs[btn].Text = sortOrder;

            List<HPSectionCallObjectivesListData> sortedList = null;
            // Any value other than the ascending arrow, including an empty string, sorts
            // descending.
            if (sortOrder == _ascendChar)
            {
                // OrderBy is stable, so rows with equal keys keep their input order.
                sortedList = inputList.OrderBy(x => CorresspondingData(x, btn)).ToList();
            }
            else
            {
                sortedList = inputList.OrderByDescending(x => CorresspondingData(x, btn)).ToList();
            }

            return sortedList;
        }

        /// <summary>
        /// Every column's key is a string, so all columns, dates included, sort by string
        /// comparison. An unknown button gives an empty key for every row, which leaves the order
        /// unchanged.
        /// </summary>
        private string CorresspondingData(HPSectionCallObjectivesListData row, Button btn)
        {
            if (btn == nameBtn)
            {
                return row.coName;
            }
            else if (btn == accountBtn)
            {
                return row.coAcct;
            }
            else if (btn == locationBtn)
            {
                return row.coLocation;
            }
            else if (btn == accountIdentifierBtn)
            {
                return row.coIdentifier;
            }
            else if (btn == recordTypeBtn)
            {
                return row.coRecordType;
            }
            else if (btn == fromDateBtn)
            {
                // Dates become year-first text so that comparing the strings follows the calendar;
                // a missing date becomes empty and sorts before any date when ascending.
                return YearMonthDate(row.CallObjective.from_date__v);
            }
            else if (btn == toDateBtn)
            {
                return YearMonthDate(row.CallObjective.to_date__v);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Zero-padded year, month and day keep each piece at a fixed width, so text order matches
        /// date order. In a custom format, "/" is the current culture's date separator.
        /// </summary>
        private string YearMonthDate(DateTime? dt)
        {
            if (!dt.HasValue)
            {
                return string.Empty;
            }

            return dt.Value.ToString("yyyy/MM/dd");
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns when the list is empty, so the placeholder row is never replaced.
            if (!(sender is TextBox) || _sectionData.Count == 0)
            {
                return;
            }

            var search = (sender as TextBox).Text ?? string.Empty;
            // Lowercased once here; SearchContains lowercases each field the same way, which makes
            // the match case-insensitive.
            search = search.ToLower();

            List<HPSectionCallObjectivesListData> searchList = new List<HPSectionCallObjectivesListData>();
            if (!string.IsNullOrEmpty(search))
            {
                // Matches on account, identifier, primary parent, name and record type, but not on
                // location. Union then drops a row matched by more than one field, so each row
                // shows once.
                var byAccountName = _sectionData.Where(x => SearchContains(x.coAcct, search)).ToList();
                var byCallObjectiveID = _sectionData.Where(x => SearchContains(x.coIdentifier, search)).ToList();
                var byPrimaryParent = _sectionData.Where(x => SearchContains(x.PrimaryParentName, search)).ToList();
                var byName = _sectionData.Where(x => SearchContains(x.coName, search)).ToList();
                var byRecordType = _sectionData.Where(x => SearchContains(x.coRecordType, search)).ToList();

                // combine lists
                searchList = byAccountName.Union(byCallObjectiveID).Union(byPrimaryParent).Union(byName).Union(byRecordType).ToList();
            }
            else
            {
                // Copies all rows, so later sorting never reorders _sectionData itself.
                searchList = _sectionData.ToList();
            }

            // Results always use the load-time order, To Date descending, whatever column the user
            // had sorted by before.
            HPSectionCallObjectivesListView.ItemsSource = this.DoSort(toDateBtn, _decendChar, searchList);
            SectionRowsCountTextBlk.Text = _hpData.GetSectionRowsCountText(HPSectionCallObjectivesListView.ItemsSource);
        }

        private bool SearchContains(string data, string searched)
        {
            // A null field counts as empty text, which contains only the empty string; callers
            // never pass an empty search, so null fields never match.
            var str = data ?? string.Empty;
            str = str.ToLower();

            return str.Contains(searched);
        }

        private void HPSectionCallObjectivesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also returns when SelectedItem becomes null, which happens after UnselectedRow sets
            // SelectedIndex to -1.
            if (_sectionData.Count == 0 || HPSectionCallObjectivesListView.SelectedItem == null || SectionBottomAppBar is null)
            {
                return;
            }

            // The content is rebuilt on every selection before OpenBottomAppBar, which looks up
            // its buttons in the grid built here.
            ConfigureBottomAppBarContent();
            OpenBottomAppBar(HPSectionCallObjectivesListView.SelectedItem);
        }

        private void HPSectionCallObjectivesListView_Loaded(object sender, RoutedEventArgs e)
        {
            // With no rows, one placeholder row built from an empty objective is shown, with
            // tapping and selection turned off. It is not added to _sectionData, so the count
            // stays zero and the other handlers keep returning early.
            if (_sectionData.Count == 0)
            {
                MCallObjective co = new MCallObjective();
                co.account__v = co.object_type__v = string.Empty; //remove references to standard account and record type (no account_name should be used as failsafe)
                HPSectionCallObjectivesListView.IsTapEnabled = false;
                HPSectionCallObjectivesListView.SelectionMode = ListViewSelectionMode.None;
                HPSectionCallObjectivesListView.ItemsSource = new List<HPSectionCallObjectivesListData>()
                {
                    new HPSectionCallObjectivesListData(co)
                };

                return;
            }

            // The first order is To Date descending, which also shows the down arrow on that
            // column.
            HPSectionCallObjectivesListView.ItemsSource = this.DoSort(toDateBtn, _decendChar, _sectionData);
            SectionRowsCountTextBlk.Text = _hpData.GetSectionRowsCountText(HPSectionCallObjectivesListView.ItemsSource);
        }

        /// <summary>
        /// Evaluates to the class name, "HPSectionCallObjectives"; AddNavigationParameter sends
        /// this value.
        /// </summary>
        public string Identifier => GetType().Name;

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
        /// A null service is ignored. The identifier comes through _hpData.HomePageWidget, which
        /// the constructor set to this control.
        /// </summary>
        public void AddNavigationParameter(INavigationService service)
        {
            if (service != null)
            {
                service.AddParameter(HomePageUtils.NavigateToHomePageSection, _hpData.HomePageWidget.Identifier);
            }
        }

        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar 
        {
            get => _bottomAppBar;
            set => _bottomAppBar = value; 
        }

        private void ConfigureBottomAppBarContent()
        {
            // Clear the content first in the case that the App Bar is re-used already
            SectionBottomAppBar.Content = null;

            // Styling
            SectionBottomAppBar.Background = Application.Current.Resources["ColorY"] as SolidColorBrush;
            SectionBottomAppBar.Style = Application.Current.Resources["TortenexBottomAppBar"] as Style;
            // SectionBottomAppBar_Closed unsubscribes itself when the bar closes. The bar starts
            // closed and collapsed here, so OpenBottomAppBar decides when it shows.
            SectionBottomAppBar.Closed += SectionBottomAppBar_Closed;
            SectionBottomAppBar.IsOpen = false;
            SectionBottomAppBar.Visibility = Visibility.Collapsed;

            // Buttons
            Grid sectionAppBarGrid = new Grid() { Margin = new Thickness(20, 0, 20, 0) };
            // Two equal star columns split the width in half: call actions on the left, view and
            // edit on the right.
            sectionAppBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50.0, GridUnitType.Star) });
            sectionAppBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50.0, GridUnitType.Star) });

            List<Button> panelButtons = new List<Button>();

            // Left Panel
            StackPanel callStackPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
            Grid.SetRow(callStackPanel, 0);
            Grid.SetColumn(callStackPanel, 0);

            Button recordCallAction = new Button();
            recordCallAction.Style = Application.Current.Resources["Record_a_CallTortenexAppBarButtonStyle"] as Style;
            // OpenBottomAppBar finds each button again by this Name, so the names must match the
            // strings it searches for.
            recordCallAction.Name = "CallButton";
            // The third argument is the label used when the catalog has no entry.
            AutomationProperties.SetName(recordCallAction, MessageManager.getMessageCatalogWithDefault("RECORD_CALL", "TABLET", "Record a Call"));
            recordCallAction.Click += CallButton_Click;
            callStackPanel.Children.Add(recordCallAction);
            panelButtons.Add(recordCallAction);

            Button viewCallAction = new Button();
            viewCallAction.Style = Application.Current.Resources["Record_a_CallTortenexAppBarButtonStyle"] as Style;
            viewCallAction.Name = "ViewCallButton";
            AutomationProperties.SetName(viewCallAction, MessageManager.getMessageCatalogWithDefault("VIEW_CALL", MessageCatalogConstants.MSG_CAT_COMMON, "View Call"));
            viewCallAction.Click += ViewCallButton_Click;
            callStackPanel.Children.Add(viewCallAction);
            panelButtons.Add(viewCallAction);

            // Right panel
            StackPanel recordAndNavigatePanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetRow(recordAndNavigatePanel, 0);
            Grid.SetColumn(recordAndNavigatePanel, 1);

            Button viewAction = new Button();
            viewAction.Style = Application.Current.Resources["ViewAppBarButtonStyle"] as Style;
            viewAction.Name = "ViewButton";
            AutomationProperties.SetName(viewAction, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW, MessageCatalogConstants.MSG_CAT_COMMON, "View"));
            viewAction.Click += ViewButton_Click;
            recordAndNavigatePanel.Children.Add(viewAction);
            panelButtons.Add(viewAction);

            Button editAction = new Button();
            editAction.Style = Application.Current.Resources["EditAppBarButtonStyle"] as Style;
            editAction.Name = "EditButton";
            AutomationProperties.SetName(editAction, MessageManager.getMessageCatalogWithDefault("Edit", MessageCatalogConstants.MSG_CAT_COMMON, "Edit"));
            editAction.Click += EditButton_Click;
            recordAndNavigatePanel.Children.Add(editAction);
            panelButtons.Add(editAction);

            // Add the panels to the grid
            sectionAppBarGrid.Children.Add(callStackPanel);
            sectionAppBarGrid.Children.Add(recordAndNavigatePanel);
            // Tag carries the button list, so OpenBottomAppBar can find the buttons without
            // walking the visual tree.
            sectionAppBarGrid.Tag = panelButtons;

            // Add buttons to the AppBar
            SectionBottomAppBar.Content = sectionAppBarGrid;
        }

        private void ViewCallButton_Click(object sender, RoutedEventArgs e)
        {
            var mco = this.GetSelectedData();
            if (mco == null)
            {
                return;
            }

            // Clearing the selection fires SelectionChanged again, which returns early because
            // SelectedItem is then null.
            this.UnselectedRow();

            if (!string.IsNullOrEmpty(mco.call2__v))
            {
                // Loads only the object type and id, which are the fields NavigateTo(SObject, …)
                // reads to build the view model; if the call record is not found, no navigation
                // happens.
                SObject call = DataServiceUtils.GetObjectFromId("call2__v", mco.call2__v, new[] { "object_type__v", "id" }, null);
                if (call != null)
                {
                    this.NavigateTo(call, eObjectState.VIEW);
                }
            }
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            var mco = this.GetSelectedData();
            if (mco == null)
            {
                return;
            }

            this.UnselectedRow();

            // The account is passed to the new call's view model and also picks the default call
            // record type.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("account__v", mco.account__v);

            string recordTypeId = CallObjectiveUtils.GetDefaultCallRecordTypeIdFromAccountId(mco.account__v);

            var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            var vmCallReport = viewModelBuilder.CreateInstance(null, "call2__v", recordTypeId, eObjectState.NEW, parameters) as VMCallReport;

            // Opens the new call report with this objective preselected and with a date from
            // AssignedObjectiveDateTime.
            vmCallReport.PreSelectedCallObjectiveId = mco.id;
            vmCallReport.PreSelectedCallObjectiveDateTime = this.AssignedObjectiveDateTime(mco);
            this.NavigateTo("call2__v", vmCallReport);
        }

        /// <summary>
        /// Returns the to-date if it has passed, else the from-date if it lies ahead, else null.
        /// Example: with now inside a window from ten days ago to ten days ahead, both tests fail
        /// and the result is null; if the to-date was yesterday, that date is returned. The to-date
        /// is checked first, so it wins when both tests hold.
        /// </summary>
        private DateTime? AssignedObjectiveDateTime(MCallObjective mco)
        {
            if (mco == null)
            {
                return null;
            }

            DateTime now = DateTime.Now;
            if (mco.to_date__v != null && now > mco.to_date__v)
            {
                return mco.to_date__v;
            }

            if (mco.from_date__v != null && mco.from_date__v > now)
            {
                return mco.from_date__v;
            }

            return null;
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            var mco = this.GetSelectedData();
            if (mco != null)
            {
                this.UnselectedRow();
                this.NavigateTo(mco, eObjectState.VIEW);
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var mco = this.GetSelectedData();
            if (mco != null)
            {
                this.UnselectedRow();
                this.NavigateTo(mco, eObjectState.EDITABLE);
            }
        }

        /// <summary>
        /// Reads the selected row from the list view instead of using its argument. Needs
        /// ConfigureBottomAppBarContent to have set Content to a Grid whose Tag holds the buttons.
        /// </summary>
        private void OpenBottomAppBar(object sender)
        {
            var hpSectionData = HPSectionCallObjectivesListView.SelectedItem as HPSectionCallObjectivesListData;
            if (hpSectionData == null || hpSectionData.CallObjective == null)
            {
                return;
            }

            // Set button visibility
            string defaultCallRecordTypeId = CallObjectiveUtils.GetDefaultCallRecordTypeIdFromAccountId(hpSectionData.CallObjective.account__v);
            bool completed = hpSectionData.CallObjective.completed_flag__v;

            var bottomGridButtons = ((SectionBottomAppBar.Content as Grid).Tag as List<Button>);

            var editButton = bottomGridButtons.Find(x => x.Name == "EditButton");
            var viewButton = bottomGridButtons.Find(x => x.Name == "ViewButton");
            var callButton = bottomGridButtons.Find(x => x.Name == "CallButton");
            var viewCallButton = bottomGridButtons.Find(x => x.Name == "ViewCallButton");

            if (viewButton != null)
            {
                // View is shown for every row that has an objective.
                viewButton.Visibility = Visibility.Visible;
            }

            if (editButton != null)
            {
                // Edit is hidden for completed objectives, or when the object's describe result
                // does not allow editing.
                editButton.Visibility = (completed || !IsEditable())
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }

            if (callButton != null)
            {
                // Record a Call needs an open objective, a default call record type for the
                // account, no linked call and no incomplete prerequisite.
                callButton.Visibility = (completed || string.IsNullOrEmpty(defaultCallRecordTypeId) || hpSectionData.CallObjective.HasAssociation || CallObjectiveUtils.CallObjectiveHasIncompletePrerequisite(hpSectionData.CallObjective))
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }

            if (viewCallButton != null)
            {
                Visibility visibility = Visibility.Collapsed;

                // View Call shows only for an open objective whose linked call can still be
                // loaded; this lookup runs on every selection.
                if (!completed && hpSectionData.CallObjective.HasAssociation)
                {
                    SObject call = DataServiceUtils.GetObjectFromId("call2__v", hpSectionData.CallObjective.call2__v, new[] { "object_type__v" }, null);
                    visibility = call != null
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }

                viewCallButton.Visibility = visibility;
            }

            // Reveal and open the bottom app bar
            SectionBottomAppBar.Visibility = Visibility.Visible;
            SectionBottomAppBar.IsOpen = true;
        }

        //not great, but effective; since the call objective wasnt really built to have local permissions...
        private bool IsEditable()
        {
            // A null describe result counts as not editable.
            var coDesc = _metadataProvider.GetDescribeObjectResult("call_objective__v", null);
            if (coDesc != null && coDesc.Editable)
            {
                return true;
            }

            return false;
        }

        private void SectionBottomAppBar_Closed(object sender, object e)
        {
            // Removes itself so the handler subscribed in ConfigureBottomAppBarContent is not
            // called on later closes; clearing the selection lets the same row be picked again to
            // reopen the bar.
            SectionBottomAppBar.Closed -= SectionBottomAppBar_Closed;
            this.UnselectedRow();
            SectionBottomAppBar.IsOpen = false;
            SectionBottomAppBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Navigate to ObjectUI
        /// </summary>
        private void NavigateTo(SObject sobj, eObjectState state)
        {
            // Add parameter to service
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            // Sends this section's identifier before navigating.
            AddNavigationParameter(navigationService);

            // Navigate with a new view model
            var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            // Builds a new view model from the record's id, object name and object_type__v, so
            // sobj must carry those fields.
            navigationService.Navigate(sobj.SObjName, viewModelBuilder.CreateInstance(sobj.id, sobj.SObjName, sobj.object_type__v, state, null));
        }


        /// <summary>
        /// Used when the caller has already built the view model, as for a new call report.
        /// </summary>
        private void NavigateTo(string sobjName, VMBase vmbase)
        {
            // Add parameter to service
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            AddNavigationParameter(navigationService);

            // Navigate with the given view model
            navigationService.Navigate(sobjName, vmbase);
        }

        /// <summary>
        /// Returns null when nothing is selected or the row has no objective.
        /// </summary>
        private MCallObjective GetSelectedData()
        {
            var hpSectionData = HPSectionCallObjectivesListView.SelectedItem as HPSectionCallObjectivesListData;
            if (hpSectionData == null || hpSectionData.CallObjective == null)
            {
                return null;
            }

            return hpSectionData.CallObjective;
        }

        private void UnselectedRow()
        {
            // -1 clears the selection; SelectionChanged then sees a null item and returns.
            HPSectionCallObjectivesListView.SelectedIndex = -1;
        }
    }
}
