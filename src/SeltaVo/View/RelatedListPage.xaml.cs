/*
 * Shows one related list of a parent record as a full page, with row actions in a bottom app bar
 * and a semantic zoom that jumps to rows by first letter. OnNavigatedTo reads the list name and
 * the "Newable" flag from the parent view model's Parameters, finds the matching related list in
 * the parent's page layout and builds a TortenexRelatedList, whose data context becomes the page's
 * DataContext. BuildPage then places the list's header and ListView inside itemGridView and wires
 * selection, load and scroll handlers; OnNavigatedFrom unhooks them, cleans up the related list
 * and drops the input pane subscription. Selecting rows fills the app bar panels, opens the bar,
 * shrinks the list by the bar height and scrolls so the selected row is not hidden behind the bar.
 * The top and bottom scroll indicators follow the list's vertical offset and shift with the outer
 * grid's horizontal offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.WinUI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Infrastructure;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.HomePage;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.HomePage;
using Windows.Foundation;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.System;
using Windows.UI.ViewManagement;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using ListView = Microsoft.UI.Xaml.Controls.ListView;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View
{
    public sealed partial class RelatedListPage : Page
    {
        /// <summary>
        /// Bottom app bar height in pixels: it is the padding added when the bar opens, the default
        /// amount the list shrinks by, and the band at the bottom of the window treated as covered.
        /// </summary>
        private const double _bottomAppBarHeight = 75;
        private INavigationService _navigationService;
        /// <summary>
        /// Built in OnNavigatedTo; it stays null when the layout or the named related list is not
        /// found, and then the page shows only a "not exist" title.
        /// </summary>
        private TortenexRelatedList _relatedList;

        /// <summary>
        /// Scroll state for the current selection: PrepareScrollInfo fills it, then
        /// ScrollToShowItem and BottomAppBar_Opened read it.
        /// </summary>
        private class ScollInfoForSelectedItem
        {
            /// <summary>
            /// Static, so one value is shared by every instance of this page for the rest of the
            /// app's life.
            /// </summary>
            private static double? _orginialListViewHeight;
            internal bool AppBarOpened;
            internal double ScrollUpPixels;
            /// <summary>
            /// Pixels taken off the list height when the bar opens; the app bar height by default,
            /// 20 more when the last row is selected.
            /// </summary>
            internal double LessHeighPixelsInListView;

            /// <summary>
            /// Set when the selected row is one of the last two; ScrollToShowItem then scrolls to
            /// the very end instead of by ScrollUpPixels.
            /// </summary>
            internal bool ScrollToEnd;
            private const double _blackBorderPixelsForLastItem = 20;

            internal ScollInfoForSelectedItem(double defaultLessHeightPixels, bool appbarOpened)
            {
                LessHeighPixelsInListView = defaultLessHeightPixels;
                AppBarOpened = appbarOpened;
            }

            /// <summary>
            /// Adds the 20 pixel border, e.g. 75 becomes 95.
            /// </summary>
            internal double AddBorderHeight(double data)
            {
                return data + _blackBorderPixelsForLastItem;
            }

            /// <summary>
            /// Reads 0 until first set, and the setter keeps only the first value assigned, so
            /// later assignments are ignored and the list always shrinks from, and is restored to,
            /// that first recorded height.
            /// </summary>
            internal static double OrginialListViewHeight
            {
                get
                {
                    if (_orginialListViewHeight == null)
                        return 0;
                    return (double)_orginialListViewHeight;
                }
                set
                {
                    if (_orginialListViewHeight == null)
                        _orginialListViewHeight = value;
                }

            }
        }

        /// <summary>
        /// The ListView's inner ScrollViewer, found in listView_Loaded; all scroll indicator logic
        /// reads its offsets.
        /// </summary>
        private ScrollViewer _listViewScroll;
        /// <summary>
        /// The outer grid view's ScrollViewer; only its horizontal offset is used, to place the
        /// indicators.
        /// </summary>
        private ScrollViewer _gridViewScroll;
        /// <summary>
        /// Vertical offset when the list loaded, treated as "at the top" by showScrollIndicator.
        /// </summary>
        private double _topScroll;
        private bool _isNewable;
        private ListView _listView;
        private FrameworkElement _header;
        /// <summary>
        /// Letter last picked in the zoomed-out grid; used when zooming back in to find the row to
        /// scroll to.
        /// </summary>
        private string _lastSemanticZoomParam;
        /// <summary>
        /// Turns raw field values into display text so zoom letters match what the list shows.
        /// </summary>
        private ValueToViewOnRelatedListEdit _converter = new ValueToViewOnRelatedListEdit();
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        /// <summary>
        /// Null until the first selection with items; replaced on every such selection.
        /// </summary>
        private ScollInfoForSelectedItem _selItemScollInfo = null;

        public RelatedListPage()
        {
            _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
            this.InitializeComponent();

        }
        /// <summary>
        /// On back navigation it returns before anything is rebuilt or resubscribed, so the page
        /// keeps whatever it had.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Don't refresh the page when user just navigates back
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }
            // A parameter that is not a VMBase skips straight to the "not exist" path below.
            VMBase parentVM = (e.Parameter as VMBase);
            if (parentVM != null)
            {
                string rlname = null;
                if (parentVM.Parameters.ContainsKey("RelatedListName"))
                {
                    rlname = parentVM.Parameters["RelatedListName"] as string;
                }
                if (parentVM.Parameters.ContainsKey("Newable"))
                {
                    // Direct cast, so the "Newable" parameter must hold a bool.
                    this._isNewable = (bool)parentVM.Parameters["Newable"];
                }
                // Layout for the parent's object, record type and view state; null means there is
                // no layout to take the related list from.
                DescribePageConfigBase res = DescribePageBuilder.CreatePageConfig(parentVM.SObjectName, parentVM.RecordTypeId, parentVM.VMState);

                //Check to see that we have the page layout
                if (res == null)
                {
                    return;
                }

                // Matched by Name; without a RelatedListName parameter rlname is null and only a
                // config with a null name would match.
                DescribeRelatedListConfig relatedListConfig = res.VRelatedLists.FirstOrDefault(x => x.Name == rlname);
                if (relatedListConfig != null)
                {
                    _relatedList = TortenexRelatedList.CreateInstance(relatedListConfig, parentVM, null);
                }
            }
            // Any missing piece leaves the page with only a localized "Object doesn't exist" title
            // and nothing else built.
            if (_relatedList == null || parentVM == null || parentVM.Model == null)
            {
                pageTitle.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_OBJECT_NOT_EXIST, MessageCatalogConstants.MSG_CAT_TABLET, "Object doesn't exist");
                return;
            }

            // Set before BuildPage so bindings and the handlers that cast DataContext to
            // VMRelatedList see the list's view model.
            DataContext = _relatedList.DataContext;

            await BuildPage();


            // Subscribed after the page is built; OnNavigatedFrom removes both handlers again.
            SetupInputPane();
        }

        private void SetupInputPane()
        {
            InputPaneInterop.GetForWindow(App.WindowHandle).Showing += VerticalSectionPage_Showing;
            InputPaneInterop.GetForWindow(App.WindowHandle).Hiding += VerticalSectionPage_Hiding;
        }
        private void UnscribeInputPane()
        {
            InputPaneInterop.GetForWindow(App.WindowHandle).Showing -= VerticalSectionPage_Showing;
            InputPaneInterop.GetForWindow(App.WindowHandle).Hiding -= VerticalSectionPage_Hiding;
        }


        /// <summary>
        /// Both input pane handlers only set EnsuredFocusedElementInView to false, leaving to the
        /// system the job of keeping the focused element clear of the on-screen keyboard.
        /// </summary>
        private void VerticalSectionPage_Hiding(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            args.EnsuredFocusedElementInView = false;
        }

        private void VerticalSectionPage_Showing(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            args.EnsuredFocusedElementInView = false;
        }

        /// <summary>
        /// Undoes the wiring done in buildPageBody and listView_Loaded, cleans up the related list
        /// and clears DataContext before leaving.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (_listViewScroll != null)
            {
                _listViewScroll.ViewChanged -= listViewScroll_ViewChanged;
            }

            if (_header != null)
            {
                _header.SizeChanged -= Header_SizeChanged;
            }

            if (_listView != null)
            {
                _listView.Loaded -= listView_Loaded;
                _listView.SelectionChanged -= listView_SelectionChanged;
            }

            if (_relatedList != null)
            {
                _relatedList.Cleanup();
            }

            semanticZoom.ViewChangeStarted -= semanticZoom_ViewChangeStarted;
            semanticZoom.ViewChangeCompleted -= semanticZoom_ViewChangeCompleted;
            DataContext = null;
            // Must unscribe, otherwise causing application to crash, especially when the app is hiberrated and awaken, and then it goes to next related list
            // The crash is because the input pane of the window is in a invalid state
            UnscribeInputPane();
        }

        /// <summary>
        /// Order matters: the New button and top bar buttons are set first, then buildPageBody
        /// creates the list and its handlers, then the history flyout.
        /// </summary>
        public async System.Threading.Tasks.Task BuildPage()
        {
            // Accessible name comes from the message catalog, falling back to "New".
            AutomationProperties.SetName(this.newButton, MessageManager.getMessageCatalogWithDefault("NEW", "Common", "New"));


            if (this._isNewable)
            {
                this.newButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.newButton.Visibility = Visibility.Collapsed;
            }

            // Buttons are appended to the container, once per forward navigation.
            foreach (Button btn in _relatedList.GetTopActionBarButtons())
            {
                topBarButtonContainer.Children.Add(btn);
            }


            await buildPageBody();
            buildNavigationHistoryFlyout();
        }

        /// <summary>
        /// Also the callback handed to SetDynamicRowCountText: non-blank text is shown as given,
        /// while null, empty or whitespace falls back to the list's RowCountText.
        /// </summary>
        private void UpdateRowCountText(string cntText)
        {
            if (!string.IsNullOrWhiteSpace(cntText))
            {
                rowCount.Text = cntText;
                return;
            }

            if (_relatedList != null)
            {
                // Get the full count text according to list view type
                rowCount.Text = _relatedList.RowCountText;
            }
        }

        /// <summary>
        /// Expects buildFullRelatedList to return a StackPanel with the header first and a ListView
        /// second; a different panel type yields null and nothing is shown, and other child layouts
        /// are shown but leave _listView and _header unset.
        /// </summary>
        private async System.Threading.Tasks.Task buildPageBody()
        {
            pageTitle.Text = _relatedList.DescribeControl.Title;

            Microsoft.UI.Xaml.Controls.Panel panel = _relatedList.buildFullRelatedList(true) as Microsoft.UI.Xaml.Controls.StackPanel;
            // itemGridView holds the panel as its one item, so it is emptied first.
            itemGridView.Items.Clear();
            if (panel != null)
            {

                if (panel.Children.Count >= 2 && panel.Children[1] is ListView)
                {
                    _header = panel.Children[0] as FrameworkElement;
                    _header.SizeChanged += Header_SizeChanged;

                    _listView = panel.Children[1] as ListView;
                    // Extended mode allows several rows to be selected at once; the app bar stays
                    // open while any row is selected.
                    _listView.SelectionMode = ListViewSelectionMode.Extended;
                    _listView.IsSwipeEnabled = false;
                    _listView.Loaded += listView_Loaded;
                    _listView.SelectionChanged += listView_SelectionChanged;
                }

                // List View in C&DP: Add margins between grid buttons and prevent first row from scrolling over them
                panel.Margin = new Thickness(0, 20, 0, 0);
                itemGridView.Items.Add(panel);
                // setup dynamic row text after the initial row count
                UpdateRowCountText(string.Empty);
                _relatedList.SetDynamicRowCountText(this.UpdateRowCountText);
            }

        }

        /// <summary>
        /// The header height sets the top indicator's vertical margin, so a size change repositions
        /// it.
        /// </summary>
        private void Header_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            showScrollIndicator();
        }

        /// <summary>
        /// Relies on the ListView template's first visual child being a Border that wraps the
        /// ScrollViewer.
        /// </summary>
        private void listView_Loaded(object sender, RoutedEventArgs e)
        {
            Border listBorder = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(sender as ListView, 0) as Border;
            _listViewScroll = listBorder.Child as ScrollViewer;

            _listViewScroll.IsHorizontalRailEnabled = true;
            _listViewScroll.IsVerticalRailEnabled = true;

            _listViewScroll.ViewChanged += listViewScroll_ViewChanged;

            // The offset at load time becomes the reference for "at the top".
            _topScroll = _listViewScroll.VerticalOffset;
            showScrollIndicator();
        }

        private void listViewScroll_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            showScrollIndicator();
        }

        /// <summary>
        /// Same template walk for the grid view; its ViewChanged uses a lambda so horizontal
        /// scrolling keeps the indicators aligned.
        /// </summary>
        private void itemGridView_Loaded(object sender, RoutedEventArgs e)
        {
            Border gridBorder = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(sender as GridView, 0) as Border;
            _gridViewScroll = gridBorder.Child as ScrollViewer;
            _gridViewScroll.IsHorizontalRailEnabled = true;
            _gridViewScroll.IsVerticalRailEnabled = true;
            _gridViewScroll.ViewChanged += (object s, ScrollViewerViewChangedEventArgs args) =>
            {
                showScrollIndicator();
            };

            showScrollIndicator();
        }

        /// <summary>
        /// Records the list height (kept only the first time), rebuilds both app bar panels from
        /// the selected row, then opens or closes the bar depending on whether any row is selected.
        /// </summary>
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // [L][SFE][iPad] Closing the multi-select App Bar by deselecting the last item
            // causes problems in the list
            ScollInfoForSelectedItem.OrginialListViewHeight = _listView.Height;
            RightPanel.Children.Clear();
            LeftPanel.Children.Clear();
            if (_listView == null)
            {
                return;
            }
            // Action buttons are built for SelectedItem only, even when several rows are selected.
            SObject selItem = _listView.SelectedItem as SObject;
            if (selItem != null)
            {
                List<ButtonBase> buttons = _relatedList.BuildActionButtons(selItem);
                foreach (ButtonBase btn in buttons)
                {
                    RightPanel.Children.Add(btn);
                }

                List<ButtonBase> leftPanelButtons = _relatedList.BuildCustomLeftPanelButtons(selItem);
                if (leftPanelButtons.Count > 0)
                {
                    foreach (ButtonBase btn in leftPanelButtons)
                    {
                        LeftPanel.Children.Add(btn);
                    }
                }
            }
            // With any selection, scroll info is computed before opening the bar, the bar opens if
            // needed, then the list scrolls; with none, the bar closes.
            if (_listView.SelectedItems.Count > 0)
            {

                // IsOpen is read before OpenBottomAppBar, so AppBarOpened is true only when an
                // earlier selection had already opened the bar.
                PrepareScrollInfo(BottomAppBar.IsOpen);
                if (!BottomAppBar.IsOpen)
                {
                    OpenBottomAppBar();
                }

                ScrollToShowItem();
            }
            else
            {
                CloseBottomAppBar();
            }
        }

        /// <summary>
        /// Sticky keeps the bar from closing on light dismiss, so it stays up while rows remain
        /// selected.
        /// </summary>
        private void OpenBottomAppBar()
        {
            if (BottomAppBar != null)
            {
                if (!BottomAppBar.IsOpen)
                {
                    this.BottomAppBar.Visibility = Visibility.Visible;
                    BottomAppBar.IsSticky = true;
                    BottomAppBar.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Mirror of OpenBottomAppBar: unsticks, closes, then collapses the bar.
        /// </summary>
        private void CloseBottomAppBar()
        {
            if (BottomAppBar != null)
            {
                if (BottomAppBar.IsOpen)
                {
                    BottomAppBar.IsSticky = false;
                    BottomAppBar.IsOpen = false;
                    this.BottomAppBar.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void buildNavigationHistoryFlyout()
        {
        }

        private void ShowNavigationHistory(object sender, RightTappedRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void backButton_Holding(object sender, HoldingRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void GoBack(object sender, TappedRoutedEventArgs e)
        {
            this._navigationService.GoBack();
        }

        /// <summary>
        /// Chooses what "New" does by the related object: survey respondent lookup, attendee
        /// management, or a record type selector flyout.
        /// </summary>
        private async void Add_Clicked(object sender, TappedRoutedEventArgs e)
        {
            VMRelatedList vm = this.DataContext as VMRelatedList;
            // Create A Survey Respondent (Target) from the Create Survey Response button on HCP details page.
            if (vm.SObjectName == "survey_target__v")
            {
                // This branch requires the parent context to be a VMAccountDetail whose model is
                // an MAccount.
                MAccount account = (vm.BaseDataContext as VMAccountDetail).Model as MAccount;

                // Only the account id and formatted name are filled; the account is kept in a
                // static field on HPDataSurveys and marked as a person.
                HPDataSurveys.selectedLookupAccount = new GenericObjectSummary(account.id,
                        account.formatted_name__v, null, // Image
                        null, // Formatted Address
                        null, // Tier 1
                        null, // Tier 2
                        null, // Tier 3
                        null, // Tier 4
                        null, // Tier 5
                        null, // Tier 6
                        null); // Tier 7
                // Can create a respondent only for a Person
                HPDataSurveys.selectedLookupAccount.IsPerson = true;

                // The lookup title is the plural label of survey__v, or null when no describe
                // result exists.
                Lookup surveyLookup = new Lookup(_metadataProvider.GetDescribeObjectResult("survey__v", null)?.LabelPlural, "survey__v", false);
                surveyLookup.SearchCompleted += HPSectionSurveys.surveyLookup_SearchCompleted;

                surveyLookup.VMLinkLabel = new VMLinkLabel("survey__v", HPDataSurveys.selectedLookupAccount.Id, null, null);

                surveyLookup.open();
            }
            else if (vm.SObjectName == "event_attendee__v")
            {
                // Passes the parent medical event to the selector, which opens the attendee
                // management page.
                new SeltaVo.ViewModel.EM.Event.ManageAttendeePageSelector(vm.BaseDataContext.Model as SeltaVo.Model.MMedicalEvent, null).GoToManageAttendeePage();
            }
            else
            {
                // RL Button Options for Account Address from HCO - Closing Flyout on tap
            	TortenexFlyout flyout = new TortenexFlyout() { IsOpen = false, Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom, PlacementTarget = sender as FrameworkElement };

                // The flyout is placed below the tapped element and handed to RecordTypeSelector
                // together with the related list's AddNewArgs.
                flyout.Content = new RecordTypeSelector(flyout, this._relatedList.AddNewArgs());
            }
        }

        /// <summary>
        /// Builds creation arguments for a child record: SObjName always, and when the parent's
        /// describe has a child relationship to this object, that relationship's field set to the
        /// parent id plus a References map from the outbound relationship name to the parent model.
        /// </summary>
        private Dictionary<string, object> AddArgsConnected()
        {
            Dictionary<string, object> args = new Dictionary<string, object>();

            VMRelatedList relatedlist = this.DataContext as VMRelatedList;

            string refName = relatedlist.SObjectName;
            args["SObjName"] = relatedlist.SObjectName;
            DescribeObjectResult def = _metadataProvider.GetDescribeObjectResult(relatedlist.SObjectName, null);
            DescribeObjectResult pdef = _metadataProvider.GetDescribeObjectResult(relatedlist.BaseDataContext.SObjectName, null);
            // Only the first child relationship pointing at this object is used, even if there are
            // several.
            ChildRelationship found = pdef.ChildRelationships.FirstOrDefault(x => x.ChildObject == refName);
            if (found != null)
            {
                Field fd = def.Fields.FirstOrDefault(x => x.Name == found.Field);

                if (fd != null)
                {
                    args[fd.Name] = relatedlist.BaseDataContext.Model.id;

                    Dictionary<string, SObject> r = new Dictionary<string, SObject>();
                    r.Add(fd.RelationshipOutboundName, relatedlist.BaseDataContext.Model);
                    args["References"] = r;
                }
            }
            return args;
        }

        /// <summary>
        /// No-op unless DataContext is a VMRelatedList; ProgressRingOFF is its counterpart.
        /// </summary>
        private void ProgressRingON()
        {
            VMRelatedList vm = this.DataContext as VMRelatedList;
            if (vm != null)
            {
                vm.Downloading = true;
            }

        }
        private void ProgressRingOFF()
        {
            VMRelatedList vm = this.DataContext as VMRelatedList;
            if (vm != null)
            {
                vm.Downloading = false;
            }
        }

        /// <summary>
        /// Runs for both directions: zooming out sorts the list and fills the grid with distinct
        /// first letters of the sort column, while zooming in scrolls to the first row whose letter
        /// matches the last pick.
        /// </summary>
        private void semanticZoom_ViewChangeStarted(object sender, SemanticZoomViewChangedEventArgs e)
        {
            RelatedlistSortCmdParam param = _relatedList.CurrentSortColumn;
            // The current sort column is resolved to a zoomable field, falling back to the first
            // field that is neither a reference nor a picklist.
            DescribeFieldConfig df = getZoomableField(param.SortFieldName);

            Field fld = df.DefnField;
            // Reference columns take their letter from the referenced record's name__v instead of
            // the raw field value.
            bool isRefColumn = !string.IsNullOrEmpty(fld.ReferenceTo) && fld.RelationshipOutboundName != null;
            if (e.IsSourceZoomedInView == true)
            {
                // Zoomed control state
                rowCount.Visibility = Visibility.Collapsed;
                zoomColumn.Visibility = Visibility.Visible;
                zoomColumn.Text = "(" + df.Label + ")";

                _relatedList.Sort(param);
                // An empty list gives an empty letter grid.
                if (_relatedList.SourceColl.Count == 0)
                {
                    semanticZoomOutGrid.ItemsSource = new List<string>();
                    return;
                }
                if (isRefColumn)
                {
                    // Example: names "beta", "Alpha", "bravo" and null map to "B", "A", "B", "";
                    // Distinct gives B, A, ""; the empty one is dropped; ordering gives A, B.
                    semanticZoomOutGrid.ItemsSource = _relatedList.SourceColl.Select(d => getZoomValue(d.References[fld.RelationshipOutboundName].name__v)).Distinct().Where(d => !string.IsNullOrEmpty(d)).OrderBy(d => d).ToList();
                }
                else
                {
                    String param2 = _relatedList.DescribeControl.ObjectName + "." + fld.Name;
                    // Non-reference values go through the converter with "Object.field" as
                    // parameter, so letters follow the displayed text.
                    semanticZoomOutGrid.ItemsSource = _relatedList.SourceColl.Select(d => getZoomValue(this._converter.Convert(d.GetValue(fld.Name), typeof(string), param2, ""))).Distinct().Where(d => !string.IsNullOrEmpty(d)).OrderBy(d => d).ToList();
                }
            }
            else
            {
                // Zoomed out control state
                rowCount.Visibility = Visibility.Visible;
                zoomColumn.Visibility = Visibility.Collapsed;

                // Null until a letter is picked; zooming in then only restores the row count.
                if (_lastSemanticZoomParam != null)
                {
                    SObject selItem;

                    if (isRefColumn)
                    {
                        // Uses the same letter derivation as when the grid was filled, so a picked
                        // letter maps back to the first row that produced it.
                        selItem = _relatedList.SourceColl.Where(d => getZoomValue(d.References[fld.RelationshipOutboundName].name__v).Equals(_lastSemanticZoomParam)).First();
                    }
                    else
                    {
                        string param2 = _relatedList.DescribeControl.ObjectName + "." + fld.Name;
                        selItem = _relatedList.SourceColl.Where(d => getZoomValue(this._converter.Convert(d.GetValue(fld.Name), typeof(string), param2, "")).Equals(_lastSemanticZoomParam)).First();
                    }
                    if (selItem != null)
                    {
                        // Leading puts the matched row at the top of the view.
                        _listView.ScrollIntoView(selItem, ScrollIntoViewAlignment.Leading);
                    }
                }

            }

        }
        private void semanticZoom_ViewChangeCompleted(object sender, SemanticZoomViewChangedEventArgs e)
        {

        }

        /// <summary>
        /// Ignores deselection and non-string items; a pick stores the letter and toggles back to
        /// the zoomed-in view, which raises ViewChangeStarted.
        /// </summary>
        private void semanticZoomOutGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;

            _lastSemanticZoomParam = e.AddedItems[0] as string;
            if (_lastSemanticZoomParam == null)
                return;

            semanticZoom.ToggleActiveView();
        }

        /// <summary>
        /// field1 is the first page field whose control is not a reference or picklist; it is
        /// returned, with the sort indicator reset to it, when no column is sorted or the sorted
        /// column is a reference or picklist; an eligible sorted column is returned as is; an
        /// unmatched name also yields field1.
        /// </summary>
        private DescribeFieldConfig getZoomableField(String sortedColumn)
        {
            DescribeFieldConfig field1 = null;
            foreach (DescribeFieldConfig fld in _relatedList.DescribeControl.PageFields)
            {
                // Stops at the first eligible field.
                if (field1 != null)
                    break;

                switch (fld.CtrlType)
                {
                    case global::Metadata.ControlType.ReferenceView:
                    case global::Metadata.ControlType.ReferenceEdit:
                    case global::Metadata.ControlType.Picklist:
                    case global::Metadata.ControlType.PicklistView:
                        break;
                    default:
                        field1 = fld;
                        break;
                }
            }

            // Default initial sorted column as field1.
            if (string.IsNullOrEmpty(sortedColumn))
            {
                this._relatedList.clearSortIndicator();
                this._relatedList.setSortIndicator(field1.DefnField.Name, true);
                return field1;

            }
            else
            {
                foreach (DescribeFieldConfig fld in _relatedList.DescribeControl.PageFields)
                {
                    if (fld.DefnField.Name.Equals(sortedColumn))
                    {
                        switch (fld.CtrlType)
                        {
                            case global::Metadata.ControlType.ReferenceView:
                            case global::Metadata.ControlType.ReferenceEdit:
                            case global::Metadata.ControlType.Picklist:
                            case global::Metadata.ControlType.PicklistView:
                                {
                                    // reset the semantic zoom
                                    this._relatedList.clearSortIndicator();
                                    this._relatedList.setSortIndicator(field1.DefnField.Name, true);
                                    return field1;
                                }
                            default:
                                return fld;
                        }
                    }
                }
            }

            return field1;
        }

        /// <summary>
        /// Uppercased first character, or "" for null or empty input, e.g. "smith" becomes "S".
        /// </summary>
        public static string getZoomValue(object value)
        {
            if (value == null)
                return "";
            String retVal = value.ToString().ToUpper();
            if (!string.IsNullOrEmpty(retVal))
                return retVal.Substring(0, 1);
            else
                return "";
        }

        /// <summary>
        /// Always replaces the previous scroll info with defaults; the focused element's rectangle
        /// stands for the selected row's bounds.
        /// </summary>
        private void PrepareScrollInfo(bool appbarOpened)
        {
            _selItemScollInfo = new ScollInfoForSelectedItem(_bottomAppBarHeight, appbarOpened);
            if (_listView.SelectedItem == null || _listView.SelectedIndex < 0)
            {
                return;
            }

            double ScrollUpPixels = 0;
            Rect selectedItemBound = ViewUtils.GetElementRect(Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement() as FrameworkElement);

            // A covered row scrolls up by the covered amount; one of the last two scrolls to the
            // end; the last row also gets the 20 pixel border added to both the scroll and the
            // shrink.
            if (ItemCoveredByBottomAppBar(selectedItemBound, out ScrollUpPixels))
            {
                _selItemScollInfo.ScrollUpPixels = ScrollUpPixels;

                if (IsAmongLastTwoItems())
                {
                    _selItemScollInfo.ScrollToEnd = true;
                }
                if (IsLastItem())
                {
                    _selItemScollInfo.ScrollUpPixels = _selItemScollInfo.AddBorderHeight(ScrollUpPixels);
                    _selItemScollInfo.LessHeighPixelsInListView = _selItemScollInfo.AddBorderHeight(_bottomAppBarHeight);
                }
            }
        }
        /// <summary>
        /// Only acts while the bar is visible; adds bottom padding and shrinks the list from the
        /// first recorded height, e.g. 600 minus 95 for the last row gives 505, so repeated opens
        /// never shrink it twice.
        /// </summary>
        private void BottomAppBar_Opened(object sender, object e)
        {
            if (((FrameworkElement)sender).Visibility.Equals(Visibility.Visible))
            {
                bottomPadding.Height = _bottomAppBarHeight;
                double lessHeighPixelsInListView = _selItemScollInfo == null ? _bottomAppBarHeight : _selItemScollInfo.LessHeighPixelsInListView;
                ScollInfoForSelectedItem.OrginialListViewHeight = _listView.Height;
                _listView.Height = ScollInfoForSelectedItem.OrginialListViewHeight - lessHeighPixelsInListView;
            }
        }
        /// <summary>
        /// Removes the padding and restores the recorded height once a height has been recorded.
        /// </summary>
        private void BottomAppBar_Closed(object sender, object e)
        {
            if (((FrameworkElement)sender).Visibility.Equals(Visibility.Visible))
            {
                bottomPadding.Height = 0;
                if (ScollInfoForSelectedItem.OrginialListViewHeight > 0)
                {
                    _listView.Height = ScollInfoForSelectedItem.OrginialListViewHeight;
                }
            }
        }

        /// <summary>
        /// Runs its work through ThreadingUtil.ForceOnUI and does nothing until the list's
        /// ScrollViewer is known.
        /// </summary>
        private void showScrollIndicator()
        {
     
          ThreadingUtil.ForceOnUI(() =>
          {
              if (_listViewScroll == null) { return; }
            // Within 0.1 pixel of the load-time offset counts as at the top, which hides the top
            // indicator.
            if (Math.Abs(_listViewScroll.VerticalOffset - _topScroll) <= 0.1)
            {
                topScrollIndicator.Visibility = Visibility.Collapsed;
            }
            else
            {
                topScrollIndicator.Visibility = Visibility.Visible;
            }

            // Within 0.1 pixel of ScrollableHeight counts as at the bottom, which hides the bottom
            // indicator.
            if (Math.Abs(_listViewScroll.VerticalOffset - _listViewScroll.ScrollableHeight) <= 0.1)
            {
                bottomScrollIndicator.Visibility = Visibility.Collapsed;
            }
            else
            {
                bottomScrollIndicator.Visibility = Visibility.Visible;
            }

            Rect headerRect = ViewUtils.GetElementRect(_header);

            // Both indicators sit 105 pixels in, minus the grid's horizontal scroll; the top one
            // sits 20 pixels below the header.
            topScrollIndicator.Margin = new Thickness((105 - _gridViewScroll.HorizontalOffset), headerRect.Height + 20, 0, 0);

            bottomScrollIndicator.Margin = new Thickness((105 - _gridViewScroll.HorizontalOffset), 0, 0, 0);
        });
    }

    /// <summary>
    /// Visible height is the window height minus the bar; a row is covered when its bottom plus 15
    /// reaches that line, e.g. window 800 gives 725, and a bottom of 720 gives 10, so covered;
    /// exactly 0 also counts.
    /// </summary>
    private bool ItemCoveredByBottomAppBar(Rect itemRect, out double howMuchCovered)
        {
            double visibleRectDistance = App.Window.Bounds.Height - _bottomAppBarHeight;

            howMuchCovered = itemRect.Bottom + 15 - visibleRectDistance;

            bool retVal = howMuchCovered >= 0;

            return retVal;
        }

        /// <summary>
        /// Does nothing until PrepareScrollInfo has run for a selection.
        /// </summary>
        private void ScrollToShowItem()
        {
            if (_selItemScollInfo == null)
                return;

            if (_selItemScollInfo.ScrollToEnd)
            {
                if (_selItemScollInfo.AppBarOpened)
                {
                    // [L][SFE][iPad] Closing the multi-select App Bar by deselecting the last item
                    // causes problems in the list
                    _listView.Height = ScollInfoForSelectedItem.OrginialListViewHeight - _selItemScollInfo.LessHeighPixelsInListView;
                }
                // Forces layout so ScrollableHeight reflects the new list height before scrolling
                // to the end.
                _listViewScroll.UpdateLayout();
                _listViewScroll.ChangeView(null, _listViewScroll.ScrollableHeight, null);
            }
            else
            {
                if (_selItemScollInfo.ScrollUpPixels > 0)
                {
                    // Otherwise scrolls down from the current offset by the covered amount.
                    double scrollToHeight = _listViewScroll.VerticalOffset + _selItemScollInfo.ScrollUpPixels;
                    _listViewScroll.ChangeView(null, scrollToHeight, null);
                }
            }
        }

        /// <summary>
        /// With 10 items, indices 8 and 9 qualify; IsLastItem below accepts only 9.
        /// </summary>
        private bool IsAmongLastTwoItems()
        {
            return _listView.SelectedIndex >= 0 && _listView.SelectedIndex >= _listView.Items.Count - 2;
        }

        private bool IsLastItem()
        {
            return _listView.SelectedIndex >= 0 && _listView.SelectedIndex >= _listView.Items.Count - 1;
        }

        /// <summary>
        /// Resizing the zoomed-out grid asks the related list to recheck its size.
        /// </summary>
        private void semanticZoomOutGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_relatedList != null)
            {
                _relatedList.CheckRLSize();
            }
        }
    }
}
