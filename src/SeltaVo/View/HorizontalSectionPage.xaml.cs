/*
 * Shows one record as a horizontally scrolling page with a semantic zoom index, and builds it in a
 * fixed order. On navigation, the parameter becomes the view model and an initializer supplies a
 * result holding a TortenexPage. loadPage then checks the view model, initialization error,
 * permissions and configuration in turn, and writes the first problem it finds into the title. If
 * every check passes, BuildPage adds the nav buttons, a Details grid of sections followed by
 * related lists, and the app bar buttons. It also fills _sectionsZoom, whose entries let the
 * zoomed-out view jump to a related list or a section.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using InitializationHelpers = SeltaVo.Service.InitializationHelpers;

namespace SeltaVo.View;

public partial class HorizontalSectionPage : Page
{
    /// <summary>
    /// Taken from the initializer result in loadPage; it supplies the sections, related lists and
    /// buttons, and a null value means the permission message is shown instead of a body.
    /// </summary>
    private TortenexPage _tortenexPage;

    /// <summary>
    /// The navigation parameter cast to VMBase; if it is null, or its Model is null, nothing is
    /// built.
    /// </summary>
    private VMBase _viewModel;

    /// <summary>
    /// Kept so that OnNavigatedFrom can hand the same result back to NavigateFromPage.
    /// </summary>
    private InitializationHelpers.HorizontalSectionPageResult _HorizontalSectionPageResult;

    /// <summary>
    /// Entries for the zoomed-out view, in order: one Details entry, then one per Expander section,
    /// then one per related list.
    /// </summary>
    private ObservableCollection<ZoomInfo> _sectionsZoom = new ObservableCollection<ZoomInfo>();

    /// <summary>
    /// Replaced on every buildPageBody; section zoom entries refer to positions in its Items.
    /// </summary>
    private ListView _sectionsListView;

    /// <summary>
    /// Set only after every check in loadPage passes; buildAppBarButtons returns early while it is
    /// false.
    /// </summary>
    private bool _hasPageLoadedSucessfully;

    private INavigationService _navigationService;

    public HorizontalSectionPage()
    {
        _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
        InitializeComponent();
    }

    /// <summary>
    /// Invoked when this page is about to be displayed in a Frame.
    /// </summary>
    /// <param name="e">Event data that describes how this page was reached.
    /// This parameter is typically used to configure the page.</param>
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        // Reset before the awaited initialization, so a load that stops at any check leaves the
        // flag false.
        _hasPageLoadedSucessfully = false;
        DataContext = e.Parameter;
        _viewModel = DataContext as VMBase;
        var initializeobj = new InitializationHelpers.HorizontalSectionPageInitializer();
        // The result is stored even when the view model turns out to be missing, so navigating
        // away can still pass it to NavigateFromPage.
        var baseInitializationResult = await initializeobj.NavigateToPage(e.SourcePageType, e.Parameter);
        _HorizontalSectionPageResult = baseInitializationResult as InitializationHelpers.HorizontalSectionPageResult;
        if (_viewModel == null || _viewModel.Model == null)
        {
            pageTitle.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_OBJECT_NOT_EXIST, MessageCatalogConstants.MSG_CAT_TABLET, "Object doesn't exist");
            return;
        }
        loadPage();
    }

    /// <summary>
    /// Each failed check writes a localized message into pageTitle and returns, in this order:
    /// initialization error, missing TortenexPage (permissions), configuration error.
    /// </summary>
    internal void loadPage()
    {
        if (_viewModel == null)
        {
            return;
        }
        _tortenexPage = _HorizontalSectionPageResult.TortenexPage;

        if (!string.IsNullOrEmpty(_viewModel.InitializationError))
        {
            pageTitle.Text = _viewModel.InitializationError;
            return;
        }
        if (_tortenexPage == null)
        {
            pageTitle.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_PERMISSION, MessageCatalogConstants.MSG_CAT_COMMON, "Your account does not have all the required permissions.");
            return;
        }
        if (_tortenexPage.DescribePage.HasConfigurationError())
        {
            // Only the first configuration error is shown, even when there are several.
            pageTitle.Text = _tortenexPage.DescribePage.ConfigurationErrors[0];
            return;
        }
        _hasPageLoadedSucessfully = true;
        BuildPage();

        //Set AOutomation name for extra buttons
        AutomationProperties.SetName(headerExtraButton, _viewModel.ExtraButtonLabel);
    }

    /// <summary>
    /// loadPage runs after an await and may finish before or after Loaded, so the automation name
    /// is set in both places.
    /// </summary>
    private void pageRoot_Loaded(object sender, RoutedEventArgs e)
    {
        //Set AOutomation name for extra buttons
        if (_viewModel != null)
        {
            AutomationProperties.SetName(headerExtraButton, _viewModel.ExtraButtonLabel);
        }

        //Set horizontal snap offset for scrollviewer
        Utility.ViewUtils.EnableScrollViewerHorizontalSnapPoints(itemGridView);
    }

    public void BuildPage()
    {
        // Nav buttons and the page body are built before the app bar, because the app bar buttons
        // come from the same _tortenexPage.
        buildNavButtons();
        buildPageBody();
        buildAppBarButtons();
        buildNavigationHistoryFlyout();
    }

    /// <summary>
    /// Only ever collapses the back button, when there is no view model or it is in edit mode; it
    /// never makes the button visible.
    /// </summary>
    private void buildNavigationHistoryFlyout()
    {
        if (_viewModel == null || (_viewModel).IsEditMode())
        {
            backButton.Visibility = Visibility.Collapsed;
        }
    }

    private void buildNavButtons()
    {
        if (_tortenexPage == null)
        {
            return;
        }
        _tortenexPage.BuildNavButtons();
    }

    private void buildPageBody()
    {
        // Both views are cleared first so that calling loadPage again does not duplicate columns;
        // the zoomed-out view shows _sectionsZoom through its ItemsSource.
        _sectionsZoom.Clear();
        itemGridView.Items.Clear();

        if (_tortenexPage == null)
        {
            return;
        }
        // Replaces any error text left in the title by an earlier load.
        pageTitle.Text = _viewModel.GetTitle();

        _sectionsListView = new ListView();
        _sectionsListView.ItemContainerTransitions = new TransitionCollection();
        _sectionsListView.SelectionMode = ListViewSelectionMode.None;
        // Looked up with as, so a missing resource leaves the default item style.
        _sectionsListView.ItemContainerStyle = Application.Current.Resources["TortenexListViewItemStyle3"] as Style;
        _sectionsListView.BorderThickness = new Thickness(0);
        _sectionsListView.IsSwipeEnabled = false;
        _sectionsListView.Loaded += _sectionsListView_Loaded;
        _sectionsListView.Unloaded += _sectionsListView_Unloaded;
        _sectionsListView.Header = _viewModel.GetDetailPageListViewHeader();

        // Seven eighths of the window width minus two page margins; a window 1600 wide gives 1400
        // - 2 * PageMargin.
        _tortenexPage.PageWidth = ((App.Window.Bounds.Width * 7.0 / 8.0) - (2 * TortenexPage.PageMargin));

        Dictionary<string, VMField> dict_of_Vmfields = new Dictionary<string, VMField>();
        Grid tableGrid;
        TextBlock child;
        Binding binding;

        // Collapsed sections, and sections whose BuildToggleSection returns null, get no list item
        // and no zoom entry.
        foreach (var sec in _tortenexPage.VSections)
        {
            if (sec.ToRender() == Visibility.Collapsed)
            {
                continue;
            }
            var sectionUIElement = sec.BuildToggleSection(new Thickness(0, 0, 0, 10), null);
            if (sectionUIElement == null) continue;

            foreach (var vmfield in sec.VMFields)
            {
                // Keyed by field name, so a later field with the same name overwrites an earlier
                // one; AddedVMFields win over VMFields, and later sections win over earlier ones.
                dict_of_Vmfields[vmfield.DescribeControl.DefnField.Name] = vmfield;
            }

            foreach (var vmfield in sec.AddedVMFields)
            {
                dict_of_Vmfields[vmfield.DescribeControl.DefnField.Name] = vmfield;
            }
            _sectionsListView.Items.Add(sectionUIElement);
            // Added once, when the first rendered section arrives. It points at the body's first
            // item, which becomes tableGrid because itemGridView was cleared above.
            if (_sectionsZoom.Count == 0)
            {
                string title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PAGE_LAYOUT_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Details");
                _sectionsZoom.Add(new ZoomInfo(title, false, 0, 0, _viewModel.ModuleName));
            }
            // Only Expander sections get a zoom entry. It carries the section's list position: the
            // third section added gives Count 3, so position 2.
            if (sectionUIElement is Controls.Expander)
            {
                _sectionsZoom.Add(new ZoomInfo(((Controls.Expander)sectionUIElement).ExpanderHeader, true, 0, _sectionsListView.Items.Count - 1, _viewModel.ModuleName));
            }
        }

        _viewModel.SetVMFields(dict_of_Vmfields, false);

        // Row 0 sizes to the Details header and row 1 gives the section list the remaining height.
        tableGrid = new Grid
        {
            MinHeight = 560,
            Name = "gridHeader",
        };
        tableGrid.RowDefinitions.Add(new RowDefinition
        {
            Height = GridLength.Auto
        });
        tableGrid.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(1, GridUnitType.Star)
        });

        child = new TextBlock
        {
            Name = "detailsHeader",
            DataContext = _viewModel,
            Style = (Style)Application.Current.Resources["PageSectionTitle"],
            Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PAGE_LAYOUT_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Details"),
            Margin = new Thickness(0 ,11 , 0, 15),
            VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Bottom,
        };
        // The header colour follows ModuleName through the converter, and the fallback brush is
        // used when the binding cannot produce a value.
        binding = new Binding
        {
            Path = new PropertyPath(nameof(VMBase.ModuleName)),
            Mode = BindingMode.OneWay,
            Converter = new Converter.ModuleNameToColor(),
            FallbackValue = Application.Current.Resources["Module_Color_Unknown"] as SolidColorBrush
        };
        child.SetBinding(TextBlock.ForegroundProperty, binding);
        tableGrid.Children.Add(child);
        tableGrid.Children.Add(_sectionsListView);
        Grid.SetRow(_sectionsListView, 1);

        itemGridView.Items.Add(tableGrid);

        // Each related list is appended after tableGrid, and its zoom entry records its position
        // in itemGridView, with a title such as "Title (3)" built from the row count.
        foreach (var relatedList in _tortenexPage.VRelatedLists)
        {
            UIElement textBox = relatedList.buildRelatedListUI();

            itemGridView.Items.Add(textBox);
            _sectionsZoom.Add(new ZoomInfo(relatedList.DescribeControl.Title + " (" + relatedList.RowsCount.ToString() + ")", false, itemGridView.Items.Count - 1, 0, relatedList.DescribeControl.ObjectName));
        }

        // More than one item means at least one related list exists; a blank canvas nearly a
        // window wide is then added after the last item as trailing room.
        if (itemGridView.Items.Count > 1)
        {
            itemGridView.Items.Add(new Microsoft.UI.Xaml.Controls.Canvas()
            {
                Width = App.Window.Bounds.Width-120
            });
        }

        groupGridView.ItemsSource = _sectionsZoom;
        // Added on every build and removed again in itemGridView_Unloaded.
        itemGridView.Loaded += itemGridView_Loaded;
        itemGridView.Unloaded += itemGridView_Unloaded;
        // Called after the header binding on ModuleName has been set up.
        _viewModel.RaiseModuleNameChanged();
    }

    private void itemGridView_Unloaded(object sender, RoutedEventArgs e)
    {
        if (itemGridView != null)
        {
            itemGridView.Loaded -= itemGridView_Loaded;
            itemGridView.Unloaded -= itemGridView_Unloaded;
        }
    }

    private void _sectionsListView_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_sectionsListView != null)
        {
            _sectionsListView.Loaded -= _sectionsListView_Loaded;
            _sectionsListView.Unloaded -= _sectionsListView_Unloaded;
        }
    }

    /// <summary>
    /// Reaches into the GridView's template, expecting its first visual child to be a Border whose
    /// Child is the ScrollViewer, and turns on both scroll rails.
    /// </summary>
    private void itemGridView_Loaded(object sender, RoutedEventArgs e)
    {
        var border = VisualTreeHelper.GetChild(itemGridView, 0) as Border;
        var scrollviewer = border.Child as ScrollViewer;
        scrollviewer.IsHorizontalRailEnabled = true;
        scrollviewer.IsVerticalRailEnabled = true;
    }

    /// <summary>
    /// Uses the same template lookup as itemGridView_Loaded, applied to the section list.
    /// </summary>
    private void _sectionsListView_Loaded(object sender, RoutedEventArgs e)
    {
        var border = VisualTreeHelper.GetChild(_sectionsListView, 0) as Border;
        var scrollviewer = border.Child as ScrollViewer;
        scrollviewer.IsHorizontalRailEnabled = true;
        scrollviewer.IsVerticalRailEnabled = true;
    }

    /// <summary>
    /// Both panels are cleared before the early return, so a failed reload leaves no stale buttons.
    /// On the right, the record errors button comes first, then the standard buttons, then the
    /// page-specific ones.
    /// </summary>
    private void buildAppBarButtons()
    {
        LeftPanel.Items.Clear();
        RightPanel.Children.Clear();

        if (!_hasPageLoadedSucessfully)
        {
            return;
        }

        foreach (var button in _tortenexPage.CustomButtons)
        {
            LeftPanel.Items.Add(button);
        }

        var recordErrorButton = _tortenexPage.BuildRecordErrorsButton();
        if (recordErrorButton != null)
        {
            RightPanel.Children.Add(recordErrorButton);
        }

        foreach (var button in _tortenexPage.StandardButtons)
        {
            RightPanel.Children.Add(button);
        }
        _tortenexPage.AddPageSpecificButtons(RightPanel.Children, false);

        //expand the AppBar to open
        BottomAppBar.IsOpen = true;
        // Opened and made sticky, with a 75-unit bottom margin on the body so the bar does not
        // cover the items.
        BottomAppBar.IsSticky = true;
        itemGridView.Margin = new Thickness(0, 0, 0, 75);
    }

    private void semanticZoom_ViewChangeCompleted(object sender, SemanticZoomViewChangedEventArgs e)
    {
        // A change that starts from the zoomed-in view ends in the zoomed-out index, where the app
        // bar is closed.
        if (e.IsSourceZoomedInView)
        {
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.IsOpen = false;
            }
            return;
        }

        // Returning to the zoomed-in view with no ZoomInfo picked only reopens the sticky app bar.
        ZoomInfo tag = e.SourceItem.Item as ZoomInfo;
        if (tag == null)
        {
            if (this.BottomAppBar.IsSticky)
            {
                this.BottomAppBar.IsOpen = true;
            }
            return;
        }
        //Scroll it align to the left so that it becomes the first visible item. 
        itemGridView.ScrollIntoView(itemGridView.Items[tag.Index], ScrollIntoViewAlignment.Leading);


        if (tag.SectionIndex != -1)
        {
            // Every zoom entry built above has a section position of at least 0, so this branch
            // runs for each picked entry and scrolls the section list as well.
            _sectionsListView.ScrollIntoView(_sectionsListView.Items[tag.SectionIndex], ScrollIntoViewAlignment.Leading);

            // Looks up the element named toggleButton in the section's namescope and sets it
            // checked.
            var item = (_sectionsListView.Items[tag.SectionIndex] as FrameworkElement).FindName("toggleButton");
            if (item != null)
            {
                (item as ToggleButton).IsChecked = true;
            }
        }

        if (this.BottomAppBar.IsSticky)
        {
            this.BottomAppBar.IsOpen = true;
        }
    }

    /// <summary>
    /// Right-tap, or a hold on the back button for touch, opens the navigation history.
    /// </summary>
    private void ShowNavigationHistory(object sender, RightTappedRoutedEventArgs e)
    {
        NavigationHistoryUtils.ShowNavigationHistory(sender, e);
    }

    private void backButton_Holding(object sender, Microsoft.UI.Xaml.Input.HoldingRoutedEventArgs e)
    {
        NavigationHistoryUtils.ShowNavigationHistory(sender, e);
    }

    private void GoBack(object sender, TappedRoutedEventArgs e)
    {
        _navigationService.GoBack();
    }

    /// <summary>
    /// Together with BottomAppBar_Opened, keeps the sticky bar open in the zoomed-in view and
    /// closed in the zoomed-out view.
    /// </summary>
    private void BottomAppBar_Closed(object sender, object e)
    {
        if (semanticZoom.IsZoomedInViewActive && BottomAppBar.IsSticky)
        {
            BottomAppBar.IsOpen = true;
        }
    }
    private void BottomAppBar_Opened(object sender, object e)
    {
        if (!semanticZoom.IsZoomedInViewActive)
        {
            BottomAppBar.IsOpen = false;
        }
    }

    /// <summary>
    /// Detaches the back button handlers, awaits NavigateFromPage with the stored result, and only
    /// then detaches the zoom handler.
    /// </summary>
    protected override async void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        backButton.RightTapped -= ShowNavigationHistory;
        backButton.Tapped -= GoBack;
        var initializeObj = new InitializationHelpers.HorizontalSectionPageInitializer();

        await initializeObj.NavigateFromPage(_HorizontalSectionPageResult);
        semanticZoom.ViewChangeCompleted -= semanticZoom_ViewChangeCompleted;
    }

    /// <summary>
    /// Same detach as in OnNavigatedFrom, guarded against a null backButton.
    /// </summary>
    private void ClearBackButtonEvents()
    {
        if (backButton != null)
        {
            backButton.RightTapped -= ShowNavigationHistory;
            backButton.Tapped -= GoBack;
        }
    }

    private void RetryButton_Click(object sender, RoutedEventArgs e)
    {
    }
}
