/*
 * Shows the signed-in user's coaching reports in a list with sortable column headers and a bottom
 * app bar kept open. The constructor creates the view model, sets it as DataContext and registers
 * only the headers whose view-model column label is non-empty, and only registered headers react
 * to clicks. On load the page subscribes to the view model's ReloadData event and loads data,
 * which clears the selection and sorts by review date, descending. Unloading removes both event
 * handlers. Header clicks toggle the sort through the view model, and row buttons open an action
 * flyout or the report itself.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

#nullable disable

namespace SeltaVo.View.CoachReporting
{
    public sealed partial class CoachReport : Page
    {
        private VMCoachReport _viewModel;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Holds the headers that can sort, filled by SetupButtonAndRunMapping. Clicks on any other
        /// header are ignored, and only these headers have their indicators cleared.
        /// </summary>
        private List<TortenexSunriseHeader> _headerObjs = new List<TortenexSunriseHeader>();

        public CoachReport()
        {
            _viewModel = new VMCoachReport();
            this.InitializeComponent();
            DataContext = _viewModel;
            // Runs after InitializeComponent because it reads the named header controls that
            // InitializeComponent creates.
            SetupButtonAndRunMapping();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Opens the app bar on every navigation to the page, not only on the first load.
            OpenBottomAppBar();
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TortenexListView list = sender as TortenexListView;

            if (list == null)
            {
                return;
            }

            CoachReportData selectedData = list.SelectedItem as CoachReportData;
            // A null selection clears the view model's current item and closes the app bar. Any
            // other selection stores the item, which is null when the item is not a
            // CoachReportData.
            if (list.SelectedItem == null)
            {
                _viewModel.CurrentSelectedItem = null;
                this.BottomAppBar.IsOpen = false;
            }
            else
            {
                this.BottomAppBar.IsOpen = true;
                _viewModel.CurrentSelectedItem = selectedData;
            }
        }


        /// <summary>
        /// Runs on the first load and on every ReloadData event, fetching data for the signed-in
        /// user's id and then reapplying the default review-date sort.
        /// </summary>
        private void LoadCoachReportData()
        {
            var userId = _metadataProvider.GetUserInfo().userId;
            _viewModel.PrepareReportDataForDisplay(userId);
            _viewModel.CurrentSelectedItem = null;

            DoSort(ReviewDateHeader, false);
        }

        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            TortenexSunriseHeader currentHeader = sender as TortenexSunriseHeader;

            if (currentHeader == null || !_headerObjs.Contains(currentHeader))
            {
                return;
            }

            // Must be read before ClearAllColumnSortIndicator, because the new order is derived
            // from the indicators the header shows now.
            bool sortAscending = NewSortOrder(currentHeader);

            ClearAllColumnSortIndicator();

            DoSort(currentHeader, sortAscending);
        }

        private void ClearAllColumnSortIndicator()
        {
            foreach (TortenexSunriseHeader sectionHeader in _headerObjs)
            {
                sectionHeader.ShowSortDown = false;
                sectionHeader.ShowSortUp = false;
            }
        }

        /// <summary>
        /// Returns the value DoSort takes as isAscending: true when the header shows no indicator
        /// or shows the down arrow, false when it shows only the up arrow. From an unsorted header,
        /// clicks therefore give ascending, then descending, then ascending again.
        /// </summary>
        private Boolean NewSortOrder(TortenexSunriseHeader header)
        {
            Boolean descending = true;
            Boolean ascending = false;
            if (!header.ShowSortUp && !header.ShowSortDown)
            {
                return descending;
            }

            if (!header.ShowSortDown)
            {
                return ascending;
            }
            return descending;
        }

        /// <summary>
        /// Sorts only when the header is registered and maps to a field, because
        /// CorresspondingField returns an empty string for unknown header names and then no
        /// indicator is set. For example, isAscending false on ReviewDateHeader sorts by ReviewDate
        /// and shows the down arrow.
        /// </summary>
        private void DoSort(TortenexSunriseHeader header, bool isAscending)
        {
            if (_headerObjs.Contains(header))
            {
                String sortByField = CorresspondingField(header);
                if (sortByField != null && !String.IsNullOrEmpty(sortByField))
                {
                    _viewModel.DoSort(sortByField, isAscending);

                    if (isAscending)
                    {
                        header.ShowSortDown = false;
                        header.ShowSortUp = true;
                    }
                    else
                    {
                        header.ShowSortDown = true;
                        header.ShowSortUp = false;
                    }
                }
            }
        }

        private String CorresspondingField(TortenexSunriseHeader header)
        {
            String controlName = header.Name;
            if (controlName == "ManagerHeader")
            {
                return "Manager";
            }
            else if (controlName == "EmployeeHeader")
            {
                return "Employee";
            }
            else if (controlName == "StatusHeader")
            {
                return "Status";
            }
            else if (controlName == "ReviewDateHeader")
            {
                return "ReviewDate";
            }

            return String.Empty;
        }

        private void SetupButtonAndRunMapping()
        {
            _headerObjs.Clear();
            if (_viewModel != null)
            {
                if (!string.IsNullOrEmpty(_viewModel.ColumnManager))
                {
                    _headerObjs.Add(ManagerHeader);
                }
                if (!string.IsNullOrEmpty(_viewModel.ColumnEmployee))
                {
                    _headerObjs.Add(EmployeeHeader);
                }
                if (!string.IsNullOrEmpty(_viewModel.ColumnStatus))
                {
                    _headerObjs.Add(StatusHeader);
                }
                if (!string.IsNullOrEmpty(_viewModel.ColumnReviewDate))
                {
                    _headerObjs.Add(ReviewDateHeader);
                }
            }
        }

        #region SearchViewActions

        private void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {

            if (this.BottomAppBar != null)
            {
                // The Closing handler reopens the bar, so the bar stays visible. The handler is
                // removed again in pageRoot_Unloaded.
                this.BottomAppBar.Closing += BottomAppBar_Closing;
            }
            // Subscribed on load and removed on unload, so a page that has left the visual tree no
            // longer reloads when the view model raises ReloadData.
            _viewModel.ReloadData += LoadCoachReportData;
            LoadCoachReportData();
        }
        private void pageRoot_Unloaded(object sender, RoutedEventArgs e)
        {

            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.Closing -= BottomAppBar_Closing;
            }
            _viewModel.ReloadData -= LoadCoachReportData;
        }

        private void BottomAppBar_Closing(object sender, object e)
        {
            OpenBottomAppBar();
        }

        private void OpenBottomAppBar()
        {
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.IsOpen = true;
                // Sticky stops the bar from closing on light dismiss when the user taps elsewhere
                // on the page.
                this.BottomAppBar.IsSticky = true;
            }
        }
        #endregion

        #region Evetns

        private void btnAdd_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Create a flyout to show record add selection
            var recordTypeSelectorFlyout = new TortenexFlyout
            {
                IsOpen = false,
                Placement = PlacementMode.Bottom,
                PlacementTarget = sender as FrameworkElement,
            };
            var paramsDict = new Dictionary<string, object>();
            paramsDict.Add("SObjName", "coaching_report__v");

            // The flyout starts closed and is placed below the tapped element. The selector
            // receives the flyout itself and the object name under the key SObjName, filtered to
            // creatable object types.
            recordTypeSelectorFlyout.Content = new RecordTypeSelector(recordTypeSelectorFlyout, paramsDict, ObjectTypeFilter.Creatable);
        }

        /// <summary>
        /// Builds the action list for the CoachReportData bound to the tapped button and shows it
        /// in a left-placed flyout attached to that button. The tap is marked handled only when row
        /// data is found, so the tap does not also reach the row beneath.
        /// </summary>
        private void OnMoreActionsButtonTapped(object sender, TappedRoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var extensionActionFlyout = new ActionItemListCtrl()
                {
                    PlacementTargetButton = button
                };

                var relatedObj = button.DataContext as CoachReportData;
                if (relatedObj != null)
                {
                    e.Handled = true;
                    extensionActionFlyout.DataContext = _viewModel.BuildVMActionFlyout(relatedObj);
                    var flyout = new Flyout
                    {
                        FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"]
                                as Style,

                        Placement = FlyoutPlacementMode.Left,
                        Content = extensionActionFlyout
                    };
                    FlyoutBase.SetAttachedFlyout(button, flyout);
                    FlyoutBase.ShowAttachedFlyout(button);
                }
            }
        }

        /// <summary>
        /// Keeps topContentGrid as wide as the list. Events from senders other than a
        /// TortenexListView are ignored.
        /// </summary>
        private void ContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TortenexListView list = sender as TortenexListView;
            if (list != null)
            {
                topContentGrid.Width = list.ActualWidth;
            }
        }

        /// <summary>
        /// Opens the report stored in the button's Tag through the view model's ViewOrEditReport
        /// with true, and marks the tap handled so the row does not receive it.
        /// </summary>
        private void NameLink_Tapped(object sender, TappedRoutedEventArgs e)
        {
            Button obj = sender as Button;
            if (obj != null)
            {
                CoachReportData relatedObj = obj.Tag as CoachReportData;
                if (relatedObj != null)
                {
                    e.Handled = true;
                    _viewModel?.ViewOrEditReport(relatedObj, true);
                }
            }
        }

        /// <summary>
        /// Sets the list's ItemsSource in code to the view model's ReportData when the top content
        /// loads.
        /// </summary>
        private void TopContent_Loaded(object sender, RoutedEventArgs e)
        {
            CoachReportListView.ItemsSource = _viewModel?.ReportData;
        }
 
        #endregion
    }
}
