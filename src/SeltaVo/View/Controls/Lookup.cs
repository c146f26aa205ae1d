/*
 * Builds and runs a modal popup where the user searches a reference table and picks one record,
 * for example an account, contract or survey. The first open, and the first open after
 * ReferenceTableName changes, runs InitLookup to build the view: a title and search row, a row of
 * sortable column headers, and a list view bound to VMLinkLabel.Results that shares its row with a
 * no-results message. The headers depend on the table and on the type of VMLinkLabel.VM. Typing,
 * header clicks and the contract template dropdown all call VMLinkLabel.filter with the search
 * text, the sort direction and the index of the sort header in _columnHeaders. After a search or
 * template change, checkCount swaps the list for the message when nothing matches. The result goes
 * out through SearchCompleted, and VMLinkLabel, ShowClearButton and any BackButtonPressed handler
 * must be set before the first open, because InitLookup reads them while building.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel;
using SeltaVo.Utils;
using SeltaVo.Controls;
using SeltaVo.Settings;
using SeltaVo.ViewModel.CoachingReports;
using SeltaVo.ViewModel.MedicalInsights;
using SeltaVo.Model;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Windows.Foundation;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// Keeps one popup and its controls for reuse across opens. The view is built once, and later
    /// opens only reattach sort handlers and reset the selection, until the reference table
    /// changes.
    /// </summary>
    public class Lookup
    {
        /// <summary>
        /// Resolved from the service locator when the instance is created. Field and object
        /// metadata from it decide templates, column sets and header labels.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// One sort direction is shared by all headers, and only the header in _currentSortHeader
        /// shows it as an arrow. Some column builders set it to false so that the first filter
        /// sorts descending.
        /// </summary>
        private bool _isAscend = true;
        private string _referenceTableName;
        private string _searchText = "";
        /// <summary>
        /// Light dismiss is off, so a tap outside does not close the popup. It closes only through
        /// a pick, Clear, Cancel, Back or Close(), and every close runs Cleanup through the Closed
        /// handler.
        /// </summary>
        private Popup _searchPopup = new Popup { IsLightDismissEnabled = false, XamlRoot = App.XamlRoot };
        /// <summary>
        /// Ordered list of headers. Position 0 is always the name column, and each builder inserts
        /// the rest at 1, 2 and so on in grid-column order, so a header's index here is the column
        /// index passed to VMLinkLabel.filter.
        /// </summary>
        private List<TortenexSunriseHeader> _columnHeaders = new List<TortenexSunriseHeader>();
        private VMLinkLabel _VMLinkLabel;
        private string _title = string.Empty;
        /// <summary>
        /// One list view is reused on every rebuild. SetupDataTemplates chooses its item template
        /// per table, and that template has to lay out the same columns as the header row.
        /// </summary>
        private TortenexListView _accountListView = new TortenexListView
        {
            ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
            ItemContainerTransitions = new TransitionCollection()
        };
        /// <summary>
        /// Root of the dialog content. Row 0 holds _topOverlayGrid and row 1 holds the optional
        /// button bar.
        /// </summary>
        private Grid _mainPanel = new Grid { Style = Application.Current.Resources["ContentDialogRootGridStyle"] as Style, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        //Controls for the top part of the lookup
        private Grid _topOverlayGrid = new Grid { Style = Application.Current.Resources["GridContentDialogTopOverlayStyle"] as Style, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Padding = new Thickness(0) };

        private SeltaVo.View.Controls.NoSearchResultControl _noResults = new SeltaVo.View.Controls.NoSearchResultControl { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
        /// <summary>
        /// Hosts _noResults in the same overlay row as the list; checkCount makes one of the two
        /// visible and collapses the other.
        /// </summary>
        private Grid _noResultsGrid = new Grid();
        /// <summary>
        /// Created in BuildTitleSearchPanel, so it is null until the first build. open(string) and
        /// the Opened handler check for that.
        /// </summary>
        private SearchCtrl _searchBox;
        private const int TITLE_PANEL_HEIGHT = 44;
        private const int SEARCH_PANEL_HEIGHT = 48;
        public const int POPUP_HEIGHT = 728;
        public const int POPUP_WIDTH = 976;
        private const int OUTER_HORIZONTAL_MARGIN = 48;
        private const int OUTER_VERTICAL_MARGIN = 40;
        private const int TABLE_HEADER_HEIGHT = 38;
        /// <summary>
        /// Header whose arrow marks the active sort. It starts as the name header from
        /// BuildTableHeader and changes on a header click or in
        /// BuildColumnsForAdvCoachingReportSurveys.
        /// </summary>
        private TortenexSunriseHeader _currentSortHeader;
        /// <summary>
        /// False until InitLookup finishes, and false again after the reference table changes.
        /// open() uses it to decide whether to build the view.
        /// </summary>
        private bool _initiated;
        /// <summary>
        /// Raised on a pick, on Cancel and on Clear. Handlers tell these apart by the AddedItems of
        /// the args: the list's own selection, an empty list, or one blank summary.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SearchCompleted;
        /// <summary>
        /// A handler here changes the layout of survey lookups: a Back button appears next to the
        /// title and the Cancel button is left out.
        /// </summary>
        public event EventHandler<RoutedEventArgs> BackButtonPressed;
        private string _subtitle;
        private bool _contractTemplateSelector; // Added to show the selector at the top of modal when the Contract Template Selector Modal needs to appear
        /// <summary>
        /// Changing the table throws away the built state. Assigning the same value only rewrites
        /// the field.
        /// </summary>
        internal string ReferenceTableName
        {
            get { return _referenceTableName; }
            set 
            {
                //Check if we are changing the underlying datasource
                if (_referenceTableName != value)
                {
                    //Mark um unitialized (next open will trigger a rebuild
                    _initiated = false;

                    //Massive hack!
                    //Cleanup the VMLinkLabel
                    //require this (usually in the Close()) to trigger the profile to return
                    //to the previous object. Setting it to null, makes sure it doesn't do this so the
                    //profile remains the same as the new one
                    if (_VMLinkLabel != null)
                    {
                        _VMLinkLabel.Cleanup();
                        _VMLinkLabel = null;
                    }
                }

                _referenceTableName = value; 
            }
        }
        /// <summary>
        /// Supplies Results for the list binding and the filter calls, and through VM it decides
        /// which templates and columns are used. It must be assigned before the first open.
        /// </summary>
        public VMLinkLabel VMLinkLabel
        {
            get { return _VMLinkLabel; }
            set { _VMLinkLabel = value; }
        }
        private bool _showClearButton;
        /// <summary>
        /// Read only while the button bar is built, so a change after the first open takes effect
        /// only after a rebuild.
        /// </summary>
        public bool ShowClearButton
        {
            get { return _showClearButton; }
            set { _showClearButton = value; }
        }



        // Constructor without subtitle
        public Lookup(string title, string referenceTableName, bool ContractTemplateSelector = false)
        {
            // Nothing is built here; the first open() builds the view. With this overload
            // _subtitle stays null.
            _referenceTableName = referenceTableName;
            _title = title;
            _contractTemplateSelector = ContractTemplateSelector;
        }

        // Constructor with subtitle
        public Lookup(string title, string subtitle, string referenceTableName, bool ContractTemplateSelector = false)
        {
            // Same as the shorter overload, plus a subtitle line under the title when the subtitle
            // has content.
            _referenceTableName = referenceTableName;
            _title = title;
            _subtitle = subtitle;
            _contractTemplateSelector = ContractTemplateSelector;
        }

        /// <summary>
        /// Builds the whole popup in a fixed order: templates, title and search row, header row,
        /// list and message row, button bar, then the modal wrapper, the list binding and a first
        /// filter. The filter has to come last because it reads the headers and _currentSortHeader
        /// that BuildTableHeader sets up.
        /// </summary>
        protected void InitLookup()
        {
            //Hook up to the popup's close event so data cleanup can happen
            _searchPopup.Closed += _searchPopup_Closed;
            // Opened only moves focus into the search box; Closed removes the sort-header handlers
            // through Cleanup.
            _searchPopup.Opened += _searchPopup_Opened;

            // Clearing the children lets a rebuild for a new table start from an empty panel.
            _mainPanel.Children.Clear();

            //Setup _mainPanel container
            _mainPanel.RowDefinitions.Clear();
            // Row 0 takes the remaining height for the title, headers and list, and row 1 sizes
            // itself to the button bar.
            _mainPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _mainPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
           
            _topOverlayGrid.Children.Clear();
            
            // Overlay rows: 0 holds the title and search (auto height), 1 the column headers (auto
            // height), and 2 the list or the no-results message, which fills the rest.
            _topOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
            _topOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
            _topOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_topOverlayGrid, 0);
            _mainPanel.Children.Add(_topOverlayGrid);

            //Add all the data templates to the main panel so they only get built once
            SetupDataTemplates();

            //Controls the the Title and Search box
            BuildTitleSearchPanel();

            //DIsplays the column headers (Name | Column | etc.)
            BuildTableHeader();

            //Show the horizontal list of records
            Grid.SetRow(_accountListView, 2);
            // The list and the no-results grid share row 2; checkCount collapses one and shows the
            // other.
            Grid.SetRow(_noResultsGrid, 2);

            _topOverlayGrid.Children.Add(_accountListView);
            _topOverlayGrid.Children.Add(_noResultsGrid);

            _noResultsGrid.Children.Clear();
            _noResultsGrid.Children.Add(_noResults);


            //If the lookup has explicitly been designated "clearable", show a "Clear" button to reset the lookup value
            BuildBottomPanel();

            // The modal background is sized to the window bounds at build time, and _mainPanel
            // goes into its row 1, column 1.
            ModalBackgroundGrid mbGrid = new ModalBackgroundGrid { Height = App.Window.Bounds.Height, Width = App.Window.Bounds.Width };
            Grid.SetColumn(_mainPanel, 1); 
            Grid.SetRow(_mainPanel, 1);
            (_mainPanel.Parent as Panel)?.Children.Remove(_mainPanel);
            // A XAML element can have only one parent, so on a rebuild the panel is first detached
            // from the earlier background grid and then added to the new one.
            mbGrid.Children.Add(_mainPanel);
            // The whole modal, background included, becomes the popup's only child.
            _searchPopup.Child = mbGrid;

            // The list reads Results from VMLinkLabel one way, so it follows whatever filter puts
            // into Results without more code here.
            _accountListView.DataContext = _VMLinkLabel;
            _accountListView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = new PropertyPath("Results"), Mode = BindingMode.OneWay });
            // Removing the handler before adding it keeps one subscription when InitLookup runs
            // again for a new table.
            _accountListView.SelectionChanged -= accountListView_SelectionChanged;
            _accountListView.SelectionChanged += accountListView_SelectionChanged;

            //We would prefer this be in the constructor, but this LinkLabel doesn't appear to fire it's Refresh method (which peforms VM async loading) from the constructor
            _initiated = true;
            
            //Clear out any search text
            filterSearchResults(_searchText, true);
        }       

        private void _searchPopup_Opened(object sender, object e)
        {
            // Focus the search bar when popup opens   
            if (_searchBox != null)
                _searchBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Chooses the row template so that its cells line up with the header columns built for the
        /// same case in BuildTableHeader. The same metadata and VM-type checks appear there and
        /// must stay in step with these.
        /// </summary>
        private void SetupDataTemplates()
        {
            switch (_referenceTableName)
            {
                case "account__v":
                    // The identifier column is shown only when metadata has an
                    // account_identifier__v field on account__v. BuildColumnsForAccounts makes the
                    // same check to build four columns instead of three.
                    bool showIdentifier = _metadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null;
                    _accountListView.ItemTemplate = showIdentifier ? Application.Current.Resources["AccountLookupDataTemplate"] as DataTemplate : Application.Current.Resources["AccountLookupDataTemplateNoIdentifier"] as DataTemplate;
                    break;
                case "contract__v":
                    // The selector variant needs its own template to match the Name | Description
                    // | Type header row.
                    _accountListView.ItemTemplate = _contractTemplateSelector? Application.Current.Resources["ContractTemplateSelectorDataTemplate"] as DataTemplate : Application.Current.Resources["ContractLookupDataTemplate"] as DataTemplate;
                    break;
                case "survey__v":
                    // VMLinkLabel.VM is read here, so VMLinkLabel must not be null when a survey,
                    // publication or clinical trial lookup is built.
                    if (VMLinkLabel.VM != null && VMLinkLabel.VM is VMAdvCoachingReportsPage)
                    {
                        _accountListView.ItemTemplate = Application.Current.Resources["AdvCoachingReportsSurveyLookupDataTemplate"] as DataTemplate;
                    }
                    else
                    {
                        _accountListView.ItemTemplate = Application.Current.Resources["SurveyLookupDataTemplate"] as DataTemplate;
                    }
                    break;
                case "call_objective__v":
                    _accountListView.ItemTemplate = Application.Current.Resources["CallObjectiveLookupDataTemplate"] as DataTemplate;
                    break;
                case "publication__v":
                    // Publications and clinical trials get their own templates only when the VM is
                    // a medical insight. In any other VM they fall back to the generic one-column
                    // template.
                    _accountListView.ItemTemplate = VMLinkLabel.VM != null && VMLinkLabel.VM is VMMedicalInsight ? Application.Current.Resources["PublicationLookupDataTemplate"] as DataTemplate : Application.Current.Resources["GenericLookupDataTemplate"] as DataTemplate;
                    break;
                case "clinical_trial__v":
                    _accountListView.ItemTemplate = VMLinkLabel.VM != null && VMLinkLabel.VM is VMMedicalInsight ? Application.Current.Resources["ClinicalTrialLookupDataTemplate"] as DataTemplate : Application.Current.Resources["GenericLookupDataTemplate"] as DataTemplate;
                    break;
                default:
                    _accountListView.ItemTemplate = Application.Current.Resources["GenericLookupDataTemplate"] as DataTemplate;
                    break;
            }
        }

        private void _searchPopup_Closed(object sender, object e)
        {
            Cleanup();
        }

        /// <summary>
        /// Runs on every popup close and detaches SortHeader_Click from each header. open()
        /// attaches it again before the popup is next shown.
        /// </summary>
        private void Cleanup()
        {
            //Release any event handlers
            foreach (TortenexSunriseHeader colHeader in _columnHeaders)
                colHeader.HeaderClick -= SortHeader_Click;
        }

        /// <summary>
        /// Any selection in the list counts as the pick: the list view's args are passed on
        /// unchanged and the popup closes. open() clears SelectedItem with this handler detached,
        /// so that reset does not raise SearchCompleted.
        /// </summary>
        private void accountListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SearchCompleted?.Invoke(this, e);
            _searchPopup.IsOpen = false;
        }

        /// <summary>
        /// Builds the button bar in a grid of two star columns with an 8 px gap. If neither button
        /// is created, no bar is added and row 1 of _mainPanel stays empty at auto height.
        /// </summary>
        private void BuildBottomPanel()
        {
            Grid bottomPanel = new Grid{ Height = 80, HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(24) };
            bottomPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Left
            bottomPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) }); // Spacing
            bottomPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Right

            Button clearBtn = null;

            if (ShowClearButton)
            {
                // The localized text is used both as the caption and as the automation name, and
                // "Clear" is the fallback when the catalog has no entry.
                string clear = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLEAR, MessageCatalogConstants.MSG_CAT_COMMON, "Clear");
                clearBtn = new Button { Content = clear, HorizontalAlignment = HorizontalAlignment.Stretch , VerticalAlignment = VerticalAlignment.Stretch };
                AutomationProperties.SetName(clearBtn, clear);
                AutomationProperties.SetItemType(clearBtn, "TortenexTextButton");
                // Clear reports a blank record through ClearSelection and then closes the popup.
                clearBtn.Click += (s, e) =>
                {
                    ClearSelection();
                    _searchPopup.IsOpen = false;
                };
                
                // With Clear alone it takes the right column. The Cancel branch below moves it to
                // the left when Cancel is also shown.
                Grid.SetColumn(clearBtn, 2);
                bottomPanel.Children.Add(clearBtn);
            }

            // Cancel is shown for every table except a survey lookup that has a BackButtonPressed
            // handler, where the Back button takes its place. The handler has to be subscribed
            // before InitLookup for this check to see it.
            if(_referenceTableName != "survey__v" 
                || BackButtonPressed == null)
            {
                string canel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
                Button cancelBtn = new Button { Content = canel, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
                AutomationProperties.SetName(cancelBtn, canel);
                AutomationProperties.SetItemType(cancelBtn, "TortenexTextButton");
                cancelBtn.Click += (s, e) =>
                {
                    // Cancel reports args with no removed and no added items, so handlers can tell
                    // it apart from a pick or a Clear.
                    SearchCompleted?.Invoke(this, new SelectionChangedEventArgs(new List<object>(), new List<object>()));
                    _searchPopup.IsOpen = false;
                };

                if (clearBtn != null)
                {
                    Grid.SetColumn(clearBtn, 0);
                }

                Grid.SetColumn(cancelBtn, 2);

                bottomPanel.Children.Add(cancelBtn);
            }

            // The bar exists only if at least one button was added; for a survey lookup with a
            // Back handler and no Clear button it is left out.
            if (bottomPanel.Children.Count > 0)
            {
                Grid.SetRow(bottomPanel, 1);
                _mainPanel.Children.Add(bottomPanel);
            }
        }

        /// <summary>
        /// Builds row 0 of the overlay: the title, with an optional subtitle and Back button, above
        /// a 56 px search row. It is virtual, so a derived lookup can replace this row.
        /// </summary>
        protected virtual void BuildTitleSearchPanel()
        {
            Grid titleSearchPanel = new Grid { Margin = new Thickness(24,24,24,16) };
            titleSearchPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Title
            titleSearchPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56, GridUnitType.Pixel) }); // Search Bar Row

            //Title Panel
            StackPanel titlePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            // The title is kept to one line and cut at a word with an ellipsis when it is too
            // long.
            TextBlock titleTextBlock = new TextBlock {TextTrimming = TextTrimming.WordEllipsis, Style = Application.Current.Resources["FlyoutTitle"] as Style, MaxLines = 1, Text = _title };
            titlePanel.Children.Add(titleTextBlock);

            if (_subtitle.IsSomething(true))
            {
                TextBlock subtitleTextBlock = new TextBlock {TextTrimming = TextTrimming.WordEllipsis, Style = Application.Current.Resources["SecondaryFillCaptionTextBlockStyle"] as Style, Text = _subtitle};
                titlePanel.Children.Add(subtitleTextBlock);
            }

            //We are going to wrap the title in a Stack panel to support asking for a Back button to display
            StackPanel titleStack = new StackPanel() { Orientation = Orientation.Horizontal };

            //Display the Back Button if this is a Survey
            if(_referenceTableName == "survey__v" 
                && BackButtonPressed != null)
            {
                // Shown under the same condition that removes the Cancel button in
                // BuildBottomPanel, so a survey lookup leaves only through Back, a pick or Clear.
                DSButton backButton = new DSButton { DSButtonType = DSButtonType.Icon, DSIconType = DSIconType.Back, DSButtonStyle = DSButtonStyle.Borderless, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
                // Unlike Cleanup's header handlers, this subscription is never removed; it lives
                // as long as the button does.
                backButton.Click += backButton_Click;
                titleStack.Children.Add(backButton);
            }

            titleStack.Children.Add(titlePanel);

            //Title on top of things
            titleSearchPanel.Children.Add(titleStack);


            //Search Panel
            Grid searchBoxContainer = new Grid { HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 16, 0, 0) };
            // One column holds the search box alone. The contract template selector adds a second
            // column so that the dropdown sits left of the search box.
            searchBoxContainer.ColumnDefinitions.Add(new ColumnDefinition { });

            if (_contractTemplateSelector)
            {
                searchBoxContainer.ColumnDefinitions.Add(new ColumnDefinition { });
            }
            //Add a dropdown only when it's for the contract
            if (_contractTemplateSelector)
            {
                // Each item's Tag must match a case in
                // ContractTemplateSelectorCB_SelectionChanged; Content is only the localized text
                // shown to the user.
                var comboBox = new ComboBox
                {
                    Style = Application.Current.Resources["TortenexComboBox"] as Style ,
                    Width=380.0,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                comboBox.SelectionChanged += ContractTemplateSelectorCB_SelectionChanged;
                // Loaded selects the first item, which raises SelectionChanged and applies the All
                // filter as the dropdown first appears.
                comboBox.Loaded += ContractTemplateSelectorCB_Loaded;
                comboBox.Items.Add(new ComboBoxItem
                {
                    Content = MessageManager.getMessageCatalogWithDefault("ALL_TEMPLATES_FILTER", MessageCatalogConstants.MSG_CAT_CONTRACTS, "All"),
                    Tag = "All"
                });

                comboBox.Items.Add(new ComboBoxItem { 
                Content = MessageManager.getMessageCatalogWithDefault("PRODUCT_BOUND_TEMPLATES_FILTER", MessageCatalogConstants.MSG_CAT_CONTRACTS, "Product Bound"),
                Tag = "Product Bound"
                });

                comboBox.Items.Add(new ComboBoxItem 
                { 
                    Content = MessageManager.getMessageCatalogWithDefault("ACCOUNT_SPECIFIC_TEMPLATES_FILTER", MessageCatalogConstants.MSG_CAT_CONTRACTS, "Account Specific Template"),
                    Tag = "Account Specific Template"
                });
                searchBoxContainer.Children.Add(comboBox);
                Grid.SetColumn(comboBox, 0);
            }
            // Next to the dropdown the box is aligned right in its column; without the dropdown it
            // is centered.
            _searchBox = new SearchCtrl
            {
                WaterMark = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search"),
                Width = 400, 
                VerticalAlignment = VerticalAlignment.Center, 
                HorizontalAlignment = _contractTemplateSelector? HorizontalAlignment.Right : HorizontalAlignment.Center
            };
            // Carries search text from an earlier open or from open(string) into the new box, so
            // the field matches the filter InitLookup is about to run.
            if (!String.IsNullOrEmpty(_searchText))
            {
                _searchBox.SearchText = _searchText;
            }
            // Every text change refilters at once through SearchBox_HubSearchTextChanged.
            _searchBox.HubSearchTextChanged += SearchBox_HubSearchTextChanged;
            searchBoxContainer.Children.Add(_searchBox);

            if (_contractTemplateSelector)
            {
                Grid.SetColumn(_searchBox, 1);
            }
            else
            {
               Grid.SetColumn(_searchBox, 0);
            }

            Grid.SetRow(searchBoxContainer, 1);

            titleSearchPanel.Children.Add(searchBoxContainer);

            Grid.SetRow(titleSearchPanel, 0);
            _topOverlayGrid.Children.Add(titleSearchPanel);
        }


        private void ContractTemplateSelectorCB_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SelectedItem = (sender as ComboBox).Items[0];
        }
        /// <summary>
        /// Maps the chosen item's Tag to a template type, reconfigures VMLinkLabel for it, then
        /// reruns the current search so the list reflects both. An unknown Tag skips the
        /// reconfiguration but still refilters.
        /// </summary>
        private void ContractTemplateSelectorCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch ((((sender as ComboBox).SelectedItem as ComboBoxItem).Tag).ToString())
            {
                case "All":
                    _VMLinkLabel.InitContractTemplateSelector(ContractTemplateType.All);
                    break;
                case "Product Bound":
                    _VMLinkLabel.InitContractTemplateSelector(ContractTemplateType.ProductBound);
                    break;
                case "Account Specific Template":
                    _VMLinkLabel.InitContractTemplateSelector(ContractTemplateType.AccountSpecificTemplate);
                    break;
                default:
                    break;
            }
            filterSearchResults(_searchText);
        }

		/// <summary>
		/// Raises BackButtonPressed with the button as sender, then closes the popup without
		/// raising SearchCompleted.
		/// </summary>
		private void backButton_Click(object sender, RoutedEventArgs e)
        {
            BackButtonPressed?.Invoke(sender, e);
            _searchPopup.IsOpen = false;
        }

        private void SearchBox_HubSearchTextChanged(object sender, EventArgs e)
        {
            // Senders that are not a SearchCtrl are ignored.
            SearchCtrl searchCtrl = sender as SearchCtrl;
            if(searchCtrl != null)
            {
                filterSearchResults(searchCtrl.SearchText);
            }
        }

        /// <summary>
        /// Stores the text so later sorts and reopens reuse it, filters by the header at
        /// _columnHeaders.IndexOf(_currentSortHeader), redraws that header's arrow, and switches
        /// between the list and the message. Within this class useDefaultSort is true only in
        /// InitLookup's first call.
        /// </summary>
        public void filterSearchResults(string searchText, bool useDefaultSort = false)
        {
            _searchText = searchText;

            // For example, on an account lookup with the identifier column, after the Address
            // header has been clicked once, this passes ascending and index 3.
            _VMLinkLabel.filter(_searchText, _isAscend, _columnHeaders.IndexOf(_currentSortHeader), useDefaultSort);
            // The sort might have changed so we need to
            // update the header to indicate the changed sort.
            UpdateSortHeader(_currentSortHeader);

            //Display the "No Results  Found" accordingly
            checkCount();
        }

        /// <summary>
        /// This panel represents the column headers (Name, Category, etc.) in the lookup. 
        /// </summary>
        private void BuildTableHeader()
        {
            // The header row is a border with lines only on top and bottom, TABLE_HEADER_HEIGHT
            // pixels tall, wrapping a grid whose columns the per-table builders define.
            Border headerBorder = new Border
            {
                Width = _mainPanel.Width,
                Height = TABLE_HEADER_HEIGHT,
                BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.DsActionableFillStrong), 
                BorderThickness = new Thickness(0, 1, 0, 1) // Thin border on top and bottom
            };

            Grid columnsGrid = new Grid();
            headerBorder.Child = columnsGrid; 

            // The first column always shows the object's own label from metadata; when the
            // describe result is missing the label is null.
            string label = _metadataProvider.GetDescribeObjectResult(_referenceTableName)?.Label;
            _currentSortHeader = buildNewSortHeader(label);
            // Inserted at position 0 so it stays the name column at index 0, while the builders
            // below insert at 1 and higher.
            _columnHeaders.Insert(0, _currentSortHeader);

            // The arrow shows here because _currentSortHeader was just set to this header; its
            // direction follows _isAscend.
            UpdateSortHeader(_currentSortHeader);
            columnsGrid.Children.Add(_currentSortHeader);

            // Based on what we are displaying, build the other columns listed on the right of the object's name
            switch (_referenceTableName)
            {
                case "account__v":
                    BuildColumnsForAccounts(columnsGrid);
                    break;
                case "contract__v":
                    if(_contractTemplateSelector)
                    {
                        BuildColumnsForContractTemplateSelector(columnsGrid);
                    }else{
                        BuildColumnsForContractLookup(columnsGrid);
                    }
                    break;
                case "survey__v":
                    // Same VM-type check as in SetupDataTemplates, so the header row and the row
                    // template follow the same branch.
                    if (VMLinkLabel.VM != null && VMLinkLabel.VM is VMAdvCoachingReportsPage)
                    {
                        BuildColumnsForAdvCoachingReportSurveys(columnsGrid);
                    }
                    else
                    {
                        BuildColumnsForSurvey(columnsGrid);
                    }
                    break;
                case "call_objective__v":
                    BuildColumnsForCallObjectives(columnsGrid);
                    break;
                case "publication__v":
                    if (VMLinkLabel.VM != null && VMLinkLabel.VM is VMMedicalInsight)
                    {
                        BuildColumnsForMedicalInsightPublications(columnsGrid);
                    }
                    else
                    {
                        BuildASimpleColumn(columnsGrid);
                    }
                    break;
                case "clinical_trial__v":
                    if (VMLinkLabel.VM != null && VMLinkLabel.VM is VMMedicalInsight)
                    {
                        BuildColumnsForMedicalInsightClinicalTrials(columnsGrid);
                    }
                    else
                    {
                        BuildASimpleColumn(columnsGrid);
                    }
                    break;
                default:
                    BuildASimpleColumn(columnsGrid);
                    break;
            }
            // Row 1 of the overlay, between the search row and the list.
            Grid.SetRow(headerBorder, 1);
            _topOverlayGrid.Children.Add(headerBorder);
        }

        // It has to have 4 columns, we'll assign tehm conditionally since some tenants don't have AccountIdentifier
        private void BuildColumnsForAccounts(Grid columns)
        {
            // Null when metadata has no account_identifier__v field for account__v. That decides
            // between four and three columns and matches the template choice in
            // SetupDataTemplates.
            global::Metadata.SeltaVo.Metadata.VaultObject.Field accountIdField = _metadataProvider.GetObjectField("account_identifier__v", "account__v", true);
            ColumnDefinition column1Def = new ColumnDefinition();
            ColumnDefinition column2Def = new ColumnDefinition();
            ColumnDefinition column3Def = new ColumnDefinition();
            ColumnDefinition column4Def = new ColumnDefinition();

            if (accountIdField != null)
            {
                // 123 ID Account Column + Icon Account Column
                column1Def.Width = new GridLength(24.72, GridUnitType.Star);
                // The star weights add up to 100, so they read as percentages of the header width:
                // 24.72 + 24.72 + 24.72 + 25.84 = 100.
                column2Def.Width = new GridLength(24.72, GridUnitType.Star);
                column3Def.Width = new GridLength(24.72, GridUnitType.Star);
                column4Def.Width = new GridLength(25.84, GridUnitType.Star);

                // Order should be the same as item template
                columns.ColumnDefinitions.Add(column1Def);
                columns.ColumnDefinitions.Add(column2Def);
                columns.ColumnDefinitions.Add(column3Def);
                columns.ColumnDefinitions.Add(column4Def);
            }
            else
            {
                // Three weights that also add up to 100: 36.26 + 31.87 + 31.87.
                column1Def.Width = new GridLength(36.26, GridUnitType.Star);
                column2Def.Width = new GridLength(31.87, GridUnitType.Star);
                column3Def.Width = new GridLength(31.87, GridUnitType.Star);
                // Order should be the same as item template
                columns.ColumnDefinitions.Add(column1Def);
                columns.ColumnDefinitions.Add(column2Def);
                columns.ColumnDefinitions.Add(column3Def);
            }

            // Location/Status Column
            string locationLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_LOCATION, MessageCatalogConstants.MSG_CAT_CALENDAR, "Location");
            // Location always sits in column 1, right after the name. Its grid column and its list
            // position are set to the same value so that the sort index matches what is shown.
            TortenexSunriseHeader locationColumnHeader = buildNewSortHeader(locationLabel);
            _columnHeaders.Insert(1, locationColumnHeader);
            UpdateSortHeader(locationColumnHeader);
            Grid.SetColumn(locationColumnHeader, 1);
            columns.Children.Add(locationColumnHeader);

            // With the identifier the order is Name 0, Location 1, ID 2, Address 3; without it,
            // Name 0, Location 1, Address 2.
            if (accountIdField != null)
            {
                // 123 ID Column
                string idLabel = accountIdField?.Label ?? "";
                // The ID header shows the metadata label of the identifier field itself.
                TortenexSunriseHeader accountIdColumnHeader = buildNewSortHeader(idLabel);
                _columnHeaders.Insert(2, accountIdColumnHeader);
                UpdateSortHeader(accountIdColumnHeader);
                Grid.SetColumn(accountIdColumnHeader, 2);
                columns.Children.Add(accountIdColumnHeader);

                // Address/Type
                string addressLabel = MessageManager.getMessageCatalogWithDefault("TITLE_ADDRESS", MessageCatalogConstants.MSG_CAT_Blackberry, "Address");
                TortenexSunriseHeader addressColumnHeader = buildNewSortHeader(addressLabel);
                _columnHeaders.Insert(3, addressColumnHeader);
                UpdateSortHeader(addressColumnHeader);
                Grid.SetColumn(addressColumnHeader, 3);
                columns.Children.Add(addressColumnHeader);
            }
            else
            {
                // Just the one "Address" Column
                string addressLabel = MessageManager.getMessageCatalogWithDefault("TITLE_ADDRESS", MessageCatalogConstants.MSG_CAT_Blackberry, "Address");
                TortenexSunriseHeader addressColumnHeader = buildNewSortHeader(addressLabel);
                _columnHeaders.Insert(2, addressColumnHeader);
                UpdateSortHeader(addressColumnHeader);
                Grid.SetColumn(addressColumnHeader, 2);
                columns.Children.Add(addressColumnHeader);
            }
        }

        //With hubs, we determined it would be good to build just a single Name column for these modals
        private void BuildASimpleColumn(Grid columns)
        {
            // A single star column holds only the name header, so the name header is the only one
            // that can be sorted.
            columns.ColumnDefinitions.Add(new ColumnDefinition { });
        }

        private void BuildColumnsForCallObjectives(Grid columns)
        {
            // Name | Account
            ColumnDefinition column1Def = new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) };
            // Two equal halves: the object-name header at index 0 and the Name_vod__c field label
            // at index 1. A missing field definition gives an empty label.
            ColumnDefinition column2Def = new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) };

            columns.ColumnDefinitions.Add(column1Def);
            columns.ColumnDefinitions.Add(column2Def);

            // Override serverside field label
            global::Metadata.SeltaVo.Metadata.VaultObject.Field nameLabelOverride = _metadataProvider.GetFieldDefn("call_objective__v", "Name_vod__c", true);
            string nameLabel = nameLabelOverride == null ? "" : nameLabelOverride.Label;
            TortenexSunriseHeader nameColumnHeader = buildNewSortHeader(nameLabel);
            _columnHeaders.Insert(1, nameColumnHeader);
            UpdateSortHeader(nameColumnHeader);
            Grid.SetColumn(nameColumnHeader, 1);
            columns.Children.Add(nameColumnHeader);
        }

        /// <summary>
        /// Name | Start Date | End Date with weights 45.45 + 27.27 + 27.27 (about 100). Unlike the
        /// other builders, this one makes Start Date the first sort, descending.
        /// </summary>
        private void BuildColumnsForAdvCoachingReportSurveys(Grid columns)
        {
            // Name | Start Date | End Date
            ColumnDefinition column1Def = new ColumnDefinition { Width = new GridLength(45.45, GridUnitType.Star) };
            ColumnDefinition column2Def = new ColumnDefinition { Width = new GridLength(27.27, GridUnitType.Star) };
            ColumnDefinition column3Def = new ColumnDefinition { Width = new GridLength(27.27, GridUnitType.Star) };

            columns.ColumnDefinitions.Add(column1Def);
            columns.ColumnDefinitions.Add(column2Def);
            columns.ColumnDefinitions.Add(column3Def);

            // Clears the up arrow that the name header got in BuildTableHeader before the current
            // sort moves to Start Date.
            ResetCurrentSortHeader();
            global::Metadata.SeltaVo.Metadata.VaultObject.Field startDateLabelOverride = _metadataProvider.GetFieldDefn("survey__v", "start_date__v", true);
            string startDateLabel = startDateLabelOverride == null ? "" : startDateLabelOverride.Label;
            TortenexSunriseHeader startColumnHeader = buildNewSortHeader(startDateLabel);
            _columnHeaders.Insert(1, startColumnHeader);
            _currentSortHeader = startColumnHeader;
            // With _isAscend false, the update below shows only the down arrow on Start Date, and
            // InitLookup's first filter passes index 1, descending.
            _isAscend = false;
            UpdateSortHeader(startColumnHeader);
            Grid.SetColumn(startColumnHeader, 1);
            columns.Children.Add(startColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field endDateLabelOverride = _metadataProvider.GetFieldDefn("survey__v", "end_date__v", true);
            string endDateLabel = endDateLabelOverride == null ? "" : endDateLabelOverride.Label;
            TortenexSunriseHeader endColumnHeader = buildNewSortHeader(endDateLabel);
            _columnHeaders.Insert(2, endColumnHeader);
            UpdateSortHeader(endColumnHeader);
            Grid.SetColumn(endColumnHeader, 2);
            columns.Children.Add(endColumnHeader);
        }
        // Name | Start | End | Product | Type
        private void BuildColumnsForSurvey(Grid columns)
        {
            // Name | Start | End | Product | Type with weights 23.48 + 14.78 + 14.78 + 21.74 +
            // 25.22 = 100; the headers are inserted at 1 to 4 to match their columns.
            ColumnDefinition column1Def = new ColumnDefinition { Width = new GridLength(23.48, GridUnitType.Star) };
            ColumnDefinition column2Def = new ColumnDefinition { Width = new GridLength(14.78, GridUnitType.Star) };
            ColumnDefinition column3Def = new ColumnDefinition { Width = new GridLength(14.78, GridUnitType.Star) };
            ColumnDefinition column4Def = new ColumnDefinition { Width = new GridLength(21.74, GridUnitType.Star) };
            ColumnDefinition column5Def = new ColumnDefinition { Width = new GridLength(25.22, GridUnitType.Star) };

            columns.ColumnDefinitions.Add(column1Def);
            columns.ColumnDefinitions.Add(column2Def);
            columns.ColumnDefinitions.Add(column3Def);
            columns.ColumnDefinitions.Add(column4Def);
            columns.ColumnDefinitions.Add(column5Def);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field startDateLabelOverride = _metadataProvider.GetFieldDefn("survey__v", "start_date__v", true);
            string startDateLabel = startDateLabelOverride == null ? "" : startDateLabelOverride.Label;
            TortenexSunriseHeader startColumnHeader = buildNewSortHeader(startDateLabel);
            _columnHeaders.Insert(1, startColumnHeader);
            UpdateSortHeader(startColumnHeader);
            Grid.SetColumn(startColumnHeader, 1);
            columns.Children.Add(startColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field endDateLabelOverride = _metadataProvider.GetFieldDefn("survey__v", "end_date__v", true);
            string endDateLabel = endDateLabelOverride == null ? "" : endDateLabelOverride.Label;
            TortenexSunriseHeader endColumnHeader = buildNewSortHeader(endDateLabel);
            _columnHeaders.Insert(2, endColumnHeader);
            UpdateSortHeader(endColumnHeader);
            Grid.SetColumn(endColumnHeader, 2);
            columns.Children.Add(endColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field productLabelOverride = _metadataProvider.GetFieldDefn("survey__v", "product__v", true);
            string productLabel = productLabelOverride == null ? "" : productLabelOverride.Label;
            TortenexSunriseHeader productColumnHeader = buildNewSortHeader(productLabel);
            _columnHeaders.Insert(3, productColumnHeader);
            UpdateSortHeader(productColumnHeader);
            Grid.SetColumn(productColumnHeader, 3);
            columns.Children.Add(productColumnHeader);

            // The ?. and ?? turn a missing field definition into an empty label, with the same
            // result as the explicit null checks above.
            string objectTypeLabel = _metadataProvider.GetFieldDefn("survey__v", "object_type__v", true)?.Label ?? string.Empty;
            TortenexSunriseHeader objectTypeColumnHeader = buildNewSortHeader(objectTypeLabel);
            _columnHeaders.Insert(4, objectTypeColumnHeader);
            UpdateSortHeader(objectTypeColumnHeader);
            Grid.SetColumn(objectTypeColumnHeader, 4);
            columns.Children.Add(objectTypeColumnHeader);
        }

        /// <summary>
        /// Name | Description | Type in three equal columns. The Type label comes from describing
        /// the object_type__v object, not from a contract field.
        /// </summary>
        private void BuildColumnsForContractTemplateSelector(Grid columns)
        {
            //Name | Description | Type
            ColumnDefinition column1Def = new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) };
            ColumnDefinition column2Def = new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) };
            ColumnDefinition column3Def = new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) };

            columns.ColumnDefinitions.Add(column1Def);
            columns.ColumnDefinitions.Add(column2Def);
            columns.ColumnDefinitions.Add(column3Def);

            // The one label variable is reused for both headers; a missing definition gives an
            // empty label each time.
            string label = "";
            global::Metadata.SeltaVo.Metadata.VaultObject.Field descriptionLabelOverride = _metadataProvider.GetFieldDefn("contract__v", "description__v", true);
            label = descriptionLabelOverride == null ? "" : descriptionLabelOverride.Label;
            TortenexSunriseHeader descriptionColumnHeader = buildNewSortHeader(label);
            _columnHeaders.Insert(1, descriptionColumnHeader);
            UpdateSortHeader(descriptionColumnHeader);
            Grid.SetColumn(descriptionColumnHeader, 1);
            columns.Children.Add(descriptionColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult typeSchema = _metadataProvider.GetDescribeObjectResult("object_type__v");
            label = typeSchema == null ? "" : typeSchema.Label;
            TortenexSunriseHeader contractTypeColumnHeader = buildNewSortHeader(label);
            _columnHeaders.Insert(2, contractTypeColumnHeader);
            UpdateSortHeader(contractTypeColumnHeader);
            Grid.SetColumn(contractTypeColumnHeader, 2);
            columns.Children.Add(contractTypeColumnHeader);
        }

        /// <summary>
        /// Every header starts with SortHeader_Click attached and its label copied into Tag.
        /// Cleanup detaches the click on close and open() attaches it again.
        /// </summary>
        private TortenexSunriseHeader buildNewSortHeader(string headerLabel)
        {
            return new TortenexSunriseHeader
            {
                Wrap = false,
                Header = headerLabel,
                HeaderClick = SortHeader_Click,
                Tag = headerLabel
            };
        }

        /// <summary>
        /// Contract Name | Start | End | Status with weights 28.41 + 23.86 × 3 (about 100); the
        /// headers at indices 1 to 3 follow their columns.
        /// </summary>
        private void BuildColumnsForContractLookup(Grid columns)
        {
            // Contract Name | Start | End | Status
            ColumnDefinition column1Def = new ColumnDefinition { Width = new GridLength(28.41, GridUnitType.Star) };
            ColumnDefinition column2Def = new ColumnDefinition { Width = new GridLength(23.86, GridUnitType.Star) };
            ColumnDefinition column3Def = new ColumnDefinition { Width = new GridLength(23.86, GridUnitType.Star) };
            ColumnDefinition column4Def = new ColumnDefinition { Width = new GridLength(23.86, GridUnitType.Star) };

            columns.ColumnDefinitions.Add(column1Def);
            columns.ColumnDefinitions.Add(column2Def);
            columns.ColumnDefinitions.Add(column3Def);
            columns.ColumnDefinitions.Add(column4Def);

            string label = "";
            global::Metadata.SeltaVo.Metadata.VaultObject.Field startDateLabelOverride = _metadataProvider.GetFieldDefn("contract__v", "start_date__v", true);
            label = startDateLabelOverride == null ? "" : startDateLabelOverride.Label;
            TortenexSunriseHeader startColumnHeader = buildNewSortHeader(label);
            _columnHeaders.Insert(1, startColumnHeader);
            UpdateSortHeader(startColumnHeader);
            Grid.SetColumn(startColumnHeader, 1);
            columns.Children.Add(startColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field endDateLabelOverride = _metadataProvider.GetFieldDefn("contract__v", "end_date__v", true);
            label = endDateLabelOverride == null ? "" : endDateLabelOverride.Label;
            TortenexSunriseHeader endColumnHeader = buildNewSortHeader(label);
            _columnHeaders.Insert(2, endColumnHeader);
            UpdateSortHeader(endColumnHeader);
            Grid.SetColumn(endColumnHeader, 2);
            columns.Children.Add(endColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field statusLabelOverride = _metadataProvider.GetFieldDefn("contract__v", "contract_status__v", true);
            label = statusLabelOverride == null ? "" : statusLabelOverride.Label;
            TortenexSunriseHeader statusColumnHeader = buildNewSortHeader(label);
            _columnHeaders.Insert(3, statusColumnHeader);
            UpdateSortHeader(statusColumnHeader);
            Grid.SetColumn(statusColumnHeader, 3);
            columns.Children.Add(statusColumnHeader);
        }

        /// <summary>
        /// Four equal columns: the name, then the title, account and date field labels at indices 1
        /// to 3.
        /// </summary>
        private void BuildColumnsForMedicalInsightPublications(Grid columns)
        {
            ColumnDefinition column1Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };
            ColumnDefinition column2Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };
            ColumnDefinition column3Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };
            ColumnDefinition column4Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };

            columns.ColumnDefinitions.Add(column1Def);
            columns.ColumnDefinitions.Add(column2Def);
            columns.ColumnDefinitions.Add(column3Def);
            columns.ColumnDefinitions.Add(column4Def);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field titleLabelOverride = _metadataProvider.GetFieldDefn("publication__v", "title__v", true);
            string titleLabel = titleLabelOverride == null ? "" : titleLabelOverride.Label;
            TortenexSunriseHeader titleColumnHeader = buildNewSortHeader(titleLabel);
            _columnHeaders.Insert(1, titleColumnHeader);
            // Setting _isAscend does not move the current sort: _currentSortHeader stays the name
            // header. BuildTableHeader has already drawn an up arrow on Name. InitLookup's filter
            // then passes index 0 descending, and its UpdateSortHeader flips that arrow to down.
            _isAscend = false;
            UpdateSortHeader(titleColumnHeader);
            Grid.SetColumn(titleColumnHeader, 1);
            columns.Children.Add(titleColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field titleLabelOverride2 = _metadataProvider.GetFieldDefn("publication__v", "account__v", true);
            string titleLabel2 = titleLabelOverride2 == null ? "" : titleLabelOverride2.Label;
            TortenexSunriseHeader titleColumnHeader2 = buildNewSortHeader(titleLabel2);
            _columnHeaders.Insert(2, titleColumnHeader2);
            _isAscend = false;
            UpdateSortHeader(titleColumnHeader2);
            Grid.SetColumn(titleColumnHeader2, 2);
            columns.Children.Add(titleColumnHeader2);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field accountLabelOverride = _metadataProvider.GetFieldDefn("publication__v", "date__v", true);
            string accountLabel = accountLabelOverride == null ? "" : accountLabelOverride.Label;
            TortenexSunriseHeader accountColumnHeader = buildNewSortHeader(accountLabel);
            _columnHeaders.Insert(3, accountColumnHeader);
            _isAscend = false;
            UpdateSortHeader(accountColumnHeader);
            Grid.SetColumn(accountColumnHeader, 3);
            columns.Children.Add(accountColumnHeader);
        }

        /// <summary>
        /// Same layout as the publication builder, with the description, account and phase field
        /// labels and the same descending start on the name column.
        /// </summary>
        private void BuildColumnsForMedicalInsightClinicalTrials(Grid columns)
        {
            ColumnDefinition column1Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };
            ColumnDefinition column2Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };
            ColumnDefinition column3Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };
            ColumnDefinition column4Def = new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) };

            columns.ColumnDefinitions.Add(column1Def);
            columns.ColumnDefinitions.Add(column2Def);
            columns.ColumnDefinitions.Add(column3Def);
            columns.ColumnDefinitions.Add(column4Def);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field titleLabelOverride = _metadataProvider.GetFieldDefn("clinical_trial__v", "description__v", true);
            string titleLabel = titleLabelOverride == null ? "" : titleLabelOverride.Label;
            TortenexSunriseHeader titleColumnHeader = buildNewSortHeader(titleLabel);
            _columnHeaders.Insert(1, titleColumnHeader);
            _isAscend = false;
            UpdateSortHeader(titleColumnHeader);
            Grid.SetColumn(titleColumnHeader, 1);
            columns.Children.Add(titleColumnHeader);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field titleLabelOverride2 = _metadataProvider.GetFieldDefn("clinical_trial__v", "account__v", true);
            string titleLabel2 = titleLabelOverride2 == null ? "" : titleLabelOverride2.Label;
            TortenexSunriseHeader titleColumnHeader2 = buildNewSortHeader(titleLabel2);
            _columnHeaders.Insert(2, titleColumnHeader2);
            _isAscend = false;
            UpdateSortHeader(titleColumnHeader2);
            Grid.SetColumn(titleColumnHeader2, 2);
            columns.Children.Add(titleColumnHeader2);

            global::Metadata.SeltaVo.Metadata.VaultObject.Field accountLabelOverride = _metadataProvider.GetFieldDefn("clinical_trial__v", "phase__v", true);
            string accountLabel = accountLabelOverride == null ? "" : accountLabelOverride.Label;
            TortenexSunriseHeader accountColumnHeader = buildNewSortHeader(accountLabel);
            _columnHeaders.Insert(3, accountColumnHeader);
            _isAscend = false;
            UpdateSortHeader(accountColumnHeader);
            Grid.SetColumn(accountColumnHeader, 3);
            columns.Children.Add(accountColumnHeader);
        }

        /// <summary>
        /// Handles a click on any header. Clicking the active header flips the direction, and a
        /// different header starts ascending. For example, clicking Start gives ascending, clicking
        /// it again gives descending, and then clicking Name gives ascending on index 0.
        /// </summary>
        private void SortHeader_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the button inside the header, so the header is its parent; if the
            // parent is not a header the click is ignored.
            TortenexSunriseHeader columnHeader = (sender as Button).Parent as TortenexSunriseHeader;
            if (columnHeader == null)
            {
                return;
            }

            // The old header's arrows are cleared first, because the UpdateSortHeader below
            // redraws only the header that was clicked.
            ResetCurrentSortHeader();
            // If the last selected column is the same as the current
            // just toggle the sort
            if (_currentSortHeader != columnHeader)
            {
                _isAscend = true;
            }
            else
            {
                _isAscend = !_isAscend;
            }

            _currentSortHeader = columnHeader;

            // Reuses the stored search text and never asks for the default sort. Unlike
            // filterSearchResults, this path does not rerun checkCount.
            _VMLinkLabel.filter(_searchText, _isAscend, _columnHeaders.IndexOf(_currentSortHeader), false);
            UpdateSortHeader(columnHeader);
        }

        /// <summary>
        /// Needs _currentSortHeader to be set; BuildTableHeader sets it before any of the callers
        /// run.
        /// </summary>
        private void ResetCurrentSortHeader()
        {
            _currentSortHeader.ShowSortUp = false;
            _currentSortHeader.ShowSortDown = false;
        }

        // Updates to the current sort order
        private void UpdateSortHeader(TortenexSunriseHeader columnHeader)
        {
            // Only the active header shows an arrow, up for ascending and down for descending;
            // every other header is cleared.
            if (_currentSortHeader == columnHeader)
            {
                columnHeader.ShowSortUp = _isAscend;
                columnHeader.ShowSortDown = !_isAscend;
            }
            else
            {
                columnHeader.ShowSortUp = false;
                columnHeader.ShowSortDown = false;
            }
        }

        /// <summary>
        /// Switches between the list and the message based on the current Results count. The header
        /// row is found by walking up from the first header to its columns grid and then to the
        /// border, and that border is what gets collapsed or shown.
        /// </summary>
        private void checkCount()
        {
            if (_VMLinkLabel.Results.Count == 0)
            {
                //Hide the header
                if (_columnHeaders.Count > 0 && _columnHeaders[0].Parent != null)
                {
                    FrameworkElement fe = _columnHeaders[0].Parent as FrameworkElement;
                    if (fe?.Parent != null)
                    {
                        FrameworkElement fe2 = fe.Parent as FrameworkElement;
                        if(fe2 != null)
                        {
                            fe2.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                //Show the no search results text
                if (string.IsNullOrEmpty(_searchText))
                {
                    // With empty search text, an empty result means there is nothing to list at
                    // all, so the general no-records text is used.
                    _noResults.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_RECORDS, MessageCatalogConstants.MSG_CAT_TABLET, "No records to display");
                }
                else
                {
                    string noSearchResultTemplate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_SEARCH_RESULTS, MessageCatalogConstants.MSG_CAT_COMMON, "No results for \"{0}\"");
                    // The catalog template gets the search text at {0}. With the default template
                    // and the text abc the message reads No results for "abc".
                    _noResults.Text = string.Format(noSearchResultTemplate, _searchText);
                }


                _noResultsGrid.Visibility = Visibility.Visible;

                // The list is collapsed so that only the message is visible in the shared row.
                _accountListView.Visibility = Visibility.Collapsed;
            }
            else
            {
                //Show the header
                if (_columnHeaders.Count > 0 && _columnHeaders[0].Parent != null)
                {
                    // Same walk up to the header border as in the empty case, this time to show it
                    // again.
                    FrameworkElement fe = _columnHeaders[0].Parent as FrameworkElement;
                    if (fe?.Parent != null)
                    {
                        FrameworkElement fe2 = fe.Parent as FrameworkElement;
                        if (fe2 != null)
                        {
                            fe2.Visibility = Visibility.Visible;
                        }
                    }
                }

                //Hide the no search results text
                _noResultsGrid.Visibility = Visibility.Collapsed;

                _accountListView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the popup and builds it first if needed. On later opens the sort handlers removed
        /// by Cleanup are put back; removing them first keeps one subscription per header.
        /// </summary>
        internal void open()
        {
            // IF we don't have results already, it means this is the first time we are opening the lookup so we need to initialize it
            if (!_initiated)
            {
                InitLookup();
            }
            else
            {
                foreach (TortenexSunriseHeader colHeader in _columnHeaders)
                {
                    colHeader.HeaderClick -= SortHeader_Click;
                    colHeader.HeaderClick += SortHeader_Click;
                }
            }

            // The handler is off while SelectedItem is cleared, so the previous pick is dropped
            // without raising SearchCompleted and closing the popup.
            _accountListView.SelectionChanged -= accountListView_SelectionChanged;
            _accountListView.SelectedItem = null;
            _accountListView.SelectionChanged += accountListView_SelectionChanged;

            // Opening raises Opened, which focuses the search box.
            _searchPopup.IsOpen = true;
        }

        /// <summary>
        /// Opens with a given search. Null or empty becomes empty, and other text is trimmed, so "
        /// cardio " becomes "cardio".
        /// </summary>
        internal void open(string searchText)
        {
            _searchText = (string.IsNullOrEmpty(searchText)) ? string.Empty : searchText.Trim();
            // When the view is already built, the box and the list are updated here. Otherwise
            // InitLookup, reached through open(), copies the text into the new box and runs the
            // first filter with it.
            if (_initiated)
            {
                if (_searchBox != null)
                    _searchBox.SearchText = _searchText;
                filterSearchResults(_searchText);
            }
            open();
        }

        /// <summary>
        /// Does nothing when the popup is already closed. Closing it raises Closed and so runs
        /// Cleanup.
        /// </summary>
        internal void Close()
        {
            if (_searchPopup != null && _searchPopup.IsOpen)
            {
                _searchPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Reports a cleared value: no removed items and one added GenericObjectSummary built from
        /// empty strings and nulls, sent with a null sender. Without any SearchCompleted handler
        /// nothing happens. The method is virtual, so a derived lookup can report clearing
        /// differently.
        /// </summary>
        internal virtual void ClearSelection()
        {
            if (SearchCompleted != null)
            {
                SelectionChangedEventArgs args = new SelectionChangedEventArgs(
                    new List<object>(),
                    new List<object>() { 
                        new GenericObjectSummary(string.Empty, string.Empty, null, null, null, null, null, null, null, null, null) }
                    );
                SearchCompleted(null, args);
            }
        }
    }
}
