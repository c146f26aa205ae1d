/*
 * Shows the scheduler's account list and lets the user filter, sort, bookmark, configure, search
 * and drill through account hierarchies. Cards can be dragged onto the calendar. When the list
 * loads, it creates the hierarchy helper, loads the view model's data and then subscribes to
 * view-model changes, which refresh the header buttons. Most handlers read the view model from
 * DataContext at call time and share the hierarchy helper field. Drag handlers show best times on
 * the week view and pass the item under the "Item" key. The card drag also renders a bitmap
 * preview, which is disposed when the drop completes.
 */
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.Views.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using SeltaVo.View.Controls.SchedulerSidebar;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Core;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class SchedulerSidebarAccounts : UserControl
    {
        public SchedulerSidebarAccounts()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The settings, sort and bookmarks fields each act as an open flag: a click builds a popup
        /// only while its field is null, and the Closed handler unhooks the handler and nulls the
        /// field so the next click can open a new one.
        /// </summary>
        private Popup _filterPopup;
        private Popup _settingsPopup;
        private Popup _sortPopup;
        private Popup _bookmarksPopup;

        /// <summary>
        /// These set the size of the card drag preview; the left margin is the thickness of the
        /// coloured left stripe. Width and height apply both to the preview grid and to its tiled
        /// background grid.
        /// </summary>
        private const double DragVisualWidth = 105d;
        private const double DragVisualHeight = 40d;
        private const double DragVisualLeftMargin = 4d;

        /// <summary>
        /// This resolves DataContext on each access, so it is null until a
        /// VMSchedulerSidebarAccounts is assigned. VMScheduler, the search handler and the popups
        /// use it without a null check, so they assume it is already set.
        /// </summary>
        private VMSchedulerSidebarAccounts _vm => this.DataContext as VMSchedulerSidebarAccounts;
        public VMSchedulerSidebarAccounts ViewModel => _vm;
        public VMScheduler VMScheduler => _vm.VMScheduler;
        public ListView SchedulerSidebarListView => SchedulerSidebarList;
        /// <summary>
        /// This is assigned from outside the control; both drag handlers skip the best-times
        /// display while it is null.
        /// </summary>
        public IWeekView CalendarView { get; set; }
        
        /// <summary>
        /// Created in SchedulerSidebarList_Loaded and also handed to the view model; until then
        /// hierarchy navigation returns early and the back arrow stays collapsed.
        /// </summary>
        private HierarchyNavigationHelper _hierarchyNavigationHelper;

        /// <summary>
        /// Each card drag adds one bitmap here, and it is kept until CardInfoGrid_DropCompleted
        /// disposes and clears the whole list.
        /// </summary>
        private List<SoftwareBitmap> _dragVisualBitmaps = new List<SoftwareBitmap>();
        
        /// <summary>
        /// Any search text is cleared before navigating, then the helper's navigation is awaited so
        /// the back arrow is updated from the stack level it leaves behind.
        /// </summary>
        private async Task OnHierarchyNavigateMessage(SchedulerSidebarItem item)
        {
            if (item is null || _hierarchyNavigationHelper is null)
                return;

            if (!string.IsNullOrEmpty(SearchCtrl.SearchText))
                SearchCtrl.SearchText = string.Empty;

            await _hierarchyNavigationHelper.NavigateHierarchy(item);
            
            UpdateHierarchyBackButtonVisibility();
        }
        
        /// <summary>
        /// The arrow is visible only when the helper exists and its StackLevel is above zero. At
        /// the root level 0 it collapses; after one drill-down, level 1, it shows.
        /// </summary>
        private void UpdateHierarchyBackButtonVisibility()
        {
            HiercharyBackArrowImage.Visibility =
                _hierarchyNavigationHelper is not null && _hierarchyNavigationHelper.StackLevel() > 0
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }
        
        /// <summary>
        /// The steps run in this order: build the helper and share it with the view model, load
        /// data with an empty search, apply the selected bookmark's sort, set up the hierarchy view
        /// if needed, refresh the buttons, and only then subscribe. Property changes raised during
        /// loading therefore never reach OnVM_PropertyChanged; the explicit
        /// UpdateBookmarksButtonAppearance call covers the state they leave.
        /// </summary>
        private async void SchedulerSidebarList_Loaded(object sender, RoutedEventArgs e)
        {
            if (_vm is null)
                return;

            _hierarchyNavigationHelper = new HierarchyNavigationHelper(_vm, SchedulerSidebarList);
            _vm.HierarchyNavigationHelper = _hierarchyNavigationHelper;

            await _vm.LoadData(string.Empty);
            
            // The null-conditional chain means a missing bookmark, missing criteria or a null
            // ObjectName leaves the order that LoadData produced.
            if (_vm.DataBookmarks.SelectedBookmark?.SidebarSortCriteria?.ObjectName != null)
               _vm.SortAccountCards(_vm.DataBookmarks.SelectedBookmark.SidebarSortCriteria);
            if (_vm.LastSelectedViewProvider.AccountView.IsHierarchy)
            {
                var onLoadData = new ObservableCollection<SchedulerSidebarItem>(_vm.FilteredDataList);
                _hierarchyNavigationHelper.InitializeNewHierarchyView();
            }

            UpdateBookmarksButtonAppearance();

            // This subscription is paired with its removal in SchedulerSidebarList_Unloaded.
            _vm.PropertyChanged += OnVM_PropertyChanged;
        }

        private void SchedulerSidebarList_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_vm is not null)
                _vm.PropertyChanged -= OnVM_PropertyChanged;
        }

        /// <summary>
        /// Every property change refreshes the bookmark icon and the filter and bookmark columns;
        /// only a SelectedView change also recomputes the back arrow.
        /// </summary>
        private void OnVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_vm.SelectedView))
            {
                UpdateHierarchyBackButtonVisibility();
            }

            UpdateBookmarksButtonAppearance();
        }

        private void UpdateBookmarksButtonAppearance()
        {
            // Comparing the nullable result with true turns a missing view model into false, so
            // the outline icon shows until a view model with a selected bookmark exists.
            bool anyBookmarksSelected = _vm?.DataBookmarks.Bookmarks.Any(x => x.IsSelected) == true;
            btnBookmarks.DSIconType = anyBookmarksSelected ? DSIconType.dsBookmarkFilled : DSIconType.dsBookmark;
            UpdateFilterAndBookmarkVisibility();
        }

        /// <summary>
        /// The filter column is shown when the two filter lists together hold at least one field;
        /// for example, 0 + 2 gives a star-width column, while 0 + 0 collapses it to width 0. The
        /// bookmark button and the separator column follow BookmarksListCtrl.CanShowBookmarks
        /// together.
        /// </summary>
        private void UpdateFilterAndBookmarkVisibility()
        {
            if (_vm is not null && (_vm.AvailableFilterFields.Count + _vm.AvailableMccpFilterFields.Count) > 0)
            {
                btnFilter.Visibility = Visibility.Visible;
                colFilter.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                btnFilter.Visibility = Visibility.Collapsed;
                colFilter.Width = new GridLength(0);
            }

            if (BookmarksListCtrl.CanShowBookmarks)
            {
                btnBookmarks.Visibility = Visibility.Visible;
                colBookmarks.Width = new GridLength(1, GridUnitType.Star);
                colSeparator.Width = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                btnBookmarks.Visibility = Visibility.Collapsed;
                colBookmarks.Width = new GridLength(0);
                colSeparator.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// A new ModalPopup is created on every click and is not tracked in a field, unlike the
        /// other popups.
        /// </summary>
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            var modalPopup = new ModalPopup(App.XamlRoot);
            var filterFlyoutCtrl = new SidebarFilterCtrl(_vm, modalPopup);
            modalPopup.Show(filterFlyoutCtrl);
        }

        private void Bookmarks_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens while a bookmarks popup is already open or while
            // BookmarksListCtrl.BookmarkMetadata is null.
            if (_bookmarksPopup is null && BookmarksListCtrl.BookmarkMetadata is not null)
            {
                _bookmarksPopup = new Popup { XamlRoot = App.XamlRoot };
                var bookmarksCtrl = new BookmarksListCtrl(_vm, _bookmarksPopup);
                _bookmarksPopup.Child = bookmarksCtrl;
                _bookmarksPopup.IsLightDismissEnabled = true;

                // The popup is anchored under the button's lower-left corner; for example, a rect
                // at (200, 10) with height 32 gives offsets 200 and 42.
                Rect elementRect = SeltaVo.View.Utility.ViewUtils.GetElementRect(btnBookmarks);
                _bookmarksPopup.HorizontalOffset = elementRect.X;
                _bookmarksPopup.VerticalOffset = elementRect.Y + elementRect.Height;
                _bookmarksPopup.Closed += popupBookmarks_Closed;
                _bookmarksPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// The null check makes a repeated Closed call harmless; clearing the field lets
        /// Bookmarks_Click build a fresh popup next time.
        /// </summary>
        private void popupBookmarks_Closed(object sender, object e)
        {
            if (_bookmarksPopup is null)
                return;

            _bookmarksPopup.Closed -= popupBookmarks_Closed;
            _bookmarksPopup = null;
        }

        private void Sort_Click(object sender, RoutedEventArgs e)
        {
            if (_sortPopup is null)
            {
                _sortPopup = new Popup { XamlRoot = App.XamlRoot };
                var sortPopupCtrl = new ScheduleSidebarSortCtrl(_vm, _sortPopup);
                _sortPopup.Child = sortPopupCtrl;
                _sortPopup.IsLightDismissEnabled = true;

                Rect elementRect = SeltaVo.View.Utility.ViewUtils.GetElementRect(btnSort);
                _sortPopup.HorizontalOffset = elementRect.X;
                _sortPopup.VerticalOffset = elementRect.Y + elementRect.Height;
                _sortPopup.Closed += popupSort_Closed;
                _sortPopup.IsOpen = true;
            }
        }

        private void popupSort_Closed(object sender, object e)
        {
            if (_sortPopup is null)
                return;

            _sortPopup.Closed -= popupSort_Closed;
            _sortPopup = null;
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            if (_settingsPopup is null)
            {
                // The child-account flag defaults to false without a view model; if no config
                // items result, the click opens nothing and the field stays null.
                var configItems = VMSchedulerConfigureDisplayItem.GetConfigItems(_vm?.LastSelectedViewProvider.AccountView.IsChildAccountView ?? false);

                if (configItems.Count > 0)
                {
                    _settingsPopup = new Popup { XamlRoot = App.XamlRoot };
                    var settingPopupCtrl = new SidebarConfigCtrl(_vm, _settingsPopup);
                    _settingsPopup.Child = settingPopupCtrl;
                    _settingsPopup.IsLightDismissEnabled = true;

                    Rect elementRect = SeltaVo.View.Utility.ViewUtils.GetElementRect(btnSettings);
                    _settingsPopup.HorizontalOffset = elementRect.X;
                    _settingsPopup.VerticalOffset = elementRect.Y + elementRect.Height;
                    _settingsPopup.Closed += popupSettings_Closed;
                    _settingsPopup.IsOpen = true;
                }
            }
        }

        private void popupSettings_Closed(object sender, object e)
        {
            if (_settingsPopup is null)
                return;

            _settingsPopup.Closed -= popupSettings_Closed;
            var popupCtrl = _settingsPopup.Child as SidebarConfigCtrl;
            _settingsPopup = null;
        }

        /// <summary>
        /// Only the first dragged item is used. In week view with call cycles hidden, earlier
        /// best-time highlights are cleared first. Then the child account's best_times__v is shown,
        /// or the OfficeBestTimes when there is no child account. An empty value leaves the
        /// calendar without highlights.
        /// </summary>
        private void SidebarItemDragStarting(object sender, DragItemsStartingEventArgs e)
        {
            if (e.Items.Count <= 0)
                return;

            if (e.Items[0] is not SchedulerSidebarItem sidebarItem)
                return;

            if (VMScheduler.CurrentViewMode == CalendarViewType.Week && !VMScheduler.IsCallCyclesVisible && CalendarView != null)
            {
                CalendarView.HideBestTimes();
                string bestTimes = string.Empty;
                if (sidebarItem.ChildAccount != null)
                {
                    bestTimes = sidebarItem.ChildAccount.best_times__v;
                }
                else
                {
                    bestTimes = sidebarItem.OfficeBestTimes;
                }
                if (!string.IsNullOrEmpty(bestTimes))
                {
                    CalendarView.ShowBestTimes(bestTimes);
                }
            }

            // Drop targets find the dragged item by this "Item" key; the card drag in
            // CardInfoGrid_DragStarting stores it under the same key.
            e.Data.Properties.Add("Item", sidebarItem);
        }

        /// <summary>
        /// This height and the two that follow are dependency properties so XAML can bind to them;
        /// the setters only call SetValue and add no checks.
        /// </summary>
        public static readonly DependencyProperty AcctViewPaneHeightProperty = DependencyProperty.Register("AcctViewPaneHeight", typeof(double), typeof(SchedulerSidebarAccounts), new PropertyMetadata(44d));
        public double AcctViewPaneHeight
        {
            get { return (double)GetValue(AcctViewPaneHeightProperty); }
            set 
            {
                SetValue(AcctViewPaneHeightProperty, value); 
            }
        }

        public static readonly DependencyProperty CardInfoHeightProperty = DependencyProperty.Register("CardInfoHeight", typeof(double), typeof(SchedulerSidebarAccounts), new PropertyMetadata(72d));

        public double CardInfoHeight
        {
            get { return (double)GetValue(CardInfoHeightProperty); }
            set
            {
                SetValue(CardInfoHeightProperty, value);
            }
        }
        
        /// <summary>
        /// This holds the sum of the selector panel and the settings panel heights. It stays 0
        /// until either panel raises SizeChanged.
        /// </summary>
        public static readonly DependencyProperty PanelsActualHeightProperty = DependencyProperty.Register("PanelsActualHeight", typeof(double), typeof(SchedulerSidebarAccounts), new PropertyMetadata(0d));
        public double PanelsActualHeight
        {
            get { return (double)GetValue(PanelsActualHeightProperty); }
            set
            {
                SetValue(PanelsActualHeightProperty, value);
            }
        }
        
        /// <summary>
        /// Outside sidebar mode, rows alternate by index: even indexes get white and odd ones the
        /// ColorC resource, so index 0 is white and index 1 is ColorC. In sidebar mode the
        /// backgrounds are not touched.
        /// </summary>
        private void SchedulerSidebarList_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (!ViewModel.IsSidebar)
            {
                if (args.ItemIndex % 2 == 0)
                {
                    args.ItemContainer.Background = ColorUtils.ColorWhite;
                }
                else
                {
                    args.ItemContainer.Background = Application.Current.Resources["ColorC"] as SolidColorBrush;
                }
            }
        }
        
        /// <summary>
        /// Both size handlers compute the same sum, so the value stays current whichever panel
        /// changes size.
        /// </summary>
        private void SbSelectorAndFilterCount_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            PanelsActualHeight = sbSelectorAndFilterCount.ActualHeight + PanelWith3Settings.ActualHeight ;
        }

        private void PanelWith3Settings_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            PanelsActualHeight = sbSelectorAndFilterCount.ActualHeight + PanelWith3Settings.ActualHeight ;
        }
        
        /// <summary>
        /// Each text change awaits a search on the view model with the control's current text;
        /// senders of other types are ignored.
        /// </summary>
        private async void SearchCtrl_HubSearchTextChanged(object sender, EventArgs e)
        {
            if (sender is SearchCtrl searchCtrl)
            {
                await _vm.ExecuteSearchAsync(searchCtrl.SearchText);
            }
        }

        /// <summary>
        /// This closes whatever flyout or popup hosts the clicked element.
        /// </summary>
        private void ViewPlanDetails_Click(object sender, RoutedEventArgs e)
        {
            CloseContainingFlyout(sender as DependencyObject);
        }

        private void SchedulerSidebarAccountsCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHierarchyBackButtonVisibility();
            UpdateWidth();
        }

        /// <summary>
        /// The width is pinned to SchedulerSidebar.SideBarWidth only in sidebar mode; otherwise it
        /// is left as it is. It is called from size, DataContext and load events because the view
        /// model may arrive at any of those points.
        /// </summary>
        private void UpdateWidth()
        {
            if(this.ViewModel?.IsSidebar ?? false)
            {
                this.SideBarAccountsMainGrid.Width = SchedulerSidebar.SideBarWidth;
            }
        }

        private void SchedulerSidebarAccountsCtrl_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            UpdateWidth();
        }

        private void SideBarAccountsMainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateWidth();
        }

        private void SideBarAccountsMainGrid_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The drag preview is built from code. A grid with PlannedCallBrush holds a left-bordered
        /// stripe with the account name, and a tiled background grid of the same size is added
        /// after the stripe, so it draws above it. The preview is rendered to a bitmap for the drag
        /// UI, then the best-times and "Item" handling repeats what SidebarItemDragStarting does.
        /// </summary>
        private async void CardInfoGrid_DragStarting(UIElement sender, DragStartingEventArgs args)
        {
            if ((sender as Grid)?.DataContext is not SchedulerSidebarItem sidebarItem)
            {
                args.Cancel = true;
                return;
            }

            // Create compact preview
            Grid previewGrid = new Grid();
            previewGrid.Background = Application.Current.Resources["PlannedCallBrush"] as SolidColorBrush;
            previewGrid.Width = DragVisualWidth;
            previewGrid.Height = DragVisualHeight;

            // Left border panel
            Border leftBorderPanel = new Border
            {
                BorderBrush = Application.Current.Resources["PlannedCallBorderBrush"] as SolidColorBrush,
                BorderThickness = new Thickness(DragVisualLeftMargin, 0, 0, 0)
            };

            // Background panel with tiled texture
            Grid portraitBackgroundGrid = new Grid
            {
                Background = new TiledBackgroundControl.TiledBrush
                {
                    ImageSourceUri = new Uri("ms-appx:///CRMDesktopResources/Assets/PlannedCallBackgroundTile.png")
                },
                Width = DragVisualWidth,
                Height = DragVisualHeight,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            previewGrid.Children.Add(leftBorderPanel);
            previewGrid.Children.Add(portraitBackgroundGrid);

            // Add text content to left panel
            var accountNameText = new TextBlock
            {
                Text = sidebarItem.AccountNameContent,
                FontSize = (double)Application.Current.Resources["Sunrise13"],
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Margin = new Thickness(6, 0, 0, 0)
            };
            leftBorderPanel.Child = accountNameText;

            // Show temporarily so it can be rendered
            var deferral = args.GetDeferral();
            // RenderTargetBitmap renders only elements in the live visual tree, so the preview is
            // inserted briefly. Index 0 places it behind the grid's other children, and the delay
            // lets it lay out before capture.
            SideBarAccountsMainGrid.Children.Insert(0, previewGrid);
            await Task.Delay(50);

            // Capture visual as bitmap
            var renderTargetBitmap = new RenderTargetBitmap();
            await renderTargetBitmap.RenderAsync(previewGrid);
            SideBarAccountsMainGrid.Children.Remove(previewGrid);

            // Convert to SoftwareBitmap
            IBuffer buffer = await renderTargetBitmap.GetPixelsAsync();
            byte[] pixelBytes = buffer.ToArray();

            // The size comes from the rendered pixel dimensions rather than from DragVisualWidth
            // and DragVisualHeight, so it matches the buffer copied in next.
            var softwareBitmap = new SoftwareBitmap(
                BitmapPixelFormat.Bgra8,  // RenderTargetBitmap uses this format
                renderTargetBitmap.PixelWidth,
                renderTargetBitmap.PixelHeight,
                BitmapAlphaMode.Premultiplied);

            softwareBitmap.CopyFromBuffer(buffer);
            args.DragUI.SetContentFromSoftwareBitmap(softwareBitmap);

            deferral.Complete();
            // The bitmap is kept here so that CardInfoGrid_DropCompleted can dispose it.
            _dragVisualBitmaps.Add(softwareBitmap);


            if (sidebarItem != null)
            {
                // This uses the same best-times rule as the list drag: clear first, prefer the
                // child account's best_times__v, and skip empty values.
                if (VMScheduler.CurrentViewMode == CalendarViewType.Week && !VMScheduler.IsCallCyclesVisible)
                {
                    if (CalendarView != null)
                    {
                        CalendarView.HideBestTimes();
                        string bestTimes = string.Empty;
                        if (sidebarItem.ChildAccount != null)
                        {
                            bestTimes = sidebarItem.ChildAccount.best_times__v;
                        }
                        else
                        {
                            bestTimes = sidebarItem.OfficeBestTimes;
                        }
                        if (!string.IsNullOrEmpty(bestTimes))
                        {
                            CalendarView.ShowBestTimes(bestTimes);
                        }
                    }
                }
                args.Data.Properties.Add("Item", sidebarItem);
            }
        }

        /// <summary>
        /// In week view with call cycles hidden, the best-time highlights from the drag are
        /// cleared. Every bitmap collected since the last drop is then disposed and the list
        /// emptied.
        /// </summary>
        private void CardInfoGrid_DropCompleted(UIElement sender, DropCompletedEventArgs args)
        {
            if (VMScheduler.CurrentViewMode == CalendarViewType.Week && !VMScheduler.IsCallCyclesVisible)
            {
                if (CalendarView != null)
                {
                    CalendarView.HideBestTimes();
                }
            }
            _dragVisualBitmaps.ForEach(bmp => bmp.Dispose());
            _dragVisualBitmaps.Clear();
        }

        /// <summary>
        /// This walks up the visual tree from the element and closes the first Popup that owns a
        /// FlyoutPresenter, or the first Popup found directly, then stops. A null element, or a
        /// chain that reaches the root without either, closes nothing.
        /// </summary>
        private static void CloseContainingFlyout(DependencyObject element)
        {
            while (element is not null)
            {
                if (element is FlyoutPresenter { Parent: Popup { } popup })
                {
                    popup.IsOpen = false;
                    break;
                }

                if (element is Popup legacyPopup)
                {
                    legacyPopup.IsOpen = false;
                    break;
                }

                element = VisualTreeHelper.GetParent(element);
            }
        }

        /// <summary>
        /// The tapped element's Tag carries the item to drill into; taps whose Tag is not a
        /// SchedulerSidebarItem are ignored.
        /// </summary>
        private async void HierarchyIconTapped(object sender, TappedRoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.Tag is SchedulerSidebarItem item)
            {
                await OnHierarchyNavigateMessage(item);
            }
        }
        /// <summary>
        /// Navigating to the helper's FirstRowParent moves back up one level; nothing happens
        /// without a helper or a parent.
        /// </summary>
        private async void BackToPreviousHierarchyLevel(object sender, TappedRoutedEventArgs e)
        {
            SchedulerSidebarItem item = _hierarchyNavigationHelper?.FirstRowParent;

            if (item != null)
            {
                await OnHierarchyNavigateMessage(item);
            }

        }
    }
}
