/*
 * Keeps an editable list of sidebar filter rows for either regular or MCCP fields, seeds it from
 * the selected bookmark, and enables the add button only while unused fields remain.
 * InitFilterFields must run before the other calls, since it sets the view model behind the field
 * list. Passing it an MCCP data item switches the control into MCCP mode, and that mode stays on.
 * The available-lines query lets each row offer only fields that no other row has taken.
 */
namespace SeltaVo.View.Controls.SchedulerSidebar
{
    using SeltaVo.ViewModel;
    using SeltaVo.ViewModel.MySchedule;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public sealed partial class SidebarFilterRegularCtrl : UserControl
    {
        public static readonly DependencyProperty MaxContentHeightProperty = DependencyProperty.Register(
            "MaxContentHeight", typeof(double), typeof(SidebarFilterRegularCtrl), new PropertyMetadata(100.0));

        private VMSchedulerAccountsBase _vm;

        private bool _isMccpFields;

        public double MaxContentHeight
        {
            get => (double)GetValue(MaxContentHeightProperty);
            set => SetValue(MaxContentHeightProperty, value);
        }

        /// <summary>
        /// Null until InitFilterFields sets _vm, so RefreshFilterAssignments and
        /// GetAvailableFilterLines need that call first.
        /// </summary>
        private List<SidebarFilterItem> _availableFields => 
            _isMccpFields ? _vm?.AvailableMccpFilterFields : _vm?.AvailableFilterFields;

        private ObservableCollection<SidebarFilterItem> FilterRows { get; } = new();

        /// <summary>
        /// Template copied for every new row; in MCCP mode it carries the MCCP data given to
        /// InitFilterFields.
        /// </summary>
        private SidebarFilterItem DefaultFilterItem { get; set; } = new SidebarFilterItem("", "", "", "");

        public SidebarFilterRegularCtrl()
        {
            this.InitializeComponent();
        }

        public void InitFilterFields(VMSchedulerAccountsBase vm, bool loadFieldsFromBookmark = true, SidebarFilterItem mccpDataItem = null)
        {
            _vm = vm;

            if (mccpDataItem is not null)
            {
                _isMccpFields = true;
                DefaultFilterItem = new SidebarFilterItem("", "", "", "") { IsMccpItem = true };
                DefaultFilterItem.MCCP.CopyFrom(mccpDataItem.MCCP);

                // Rows already present take the new MCCP data too, so they match rows added later
                // from the template.
                foreach (SidebarFilterItem filterRow in FilterRows)
                {
                    filterRow.MCCP.CopyFrom(mccpDataItem.MCCP);
                }
            }

            txtTile.Visibility = _isMccpFields ? Visibility.Collapsed : Visibility.Visible;

            if (loadFieldsFromBookmark)
            {
                FilterRows.Clear();

                foreach (SidebarFilterItem filterFromBm in _vm.DataBookmarks.SelectedBookmark.SidebarFilterItems)
                {
                    // Only bookmark filters whose MCCP table status matches this control's mode
                    // are loaded, so regular and MCCP filters end up in separate instances.
                    if (_isMccpFields == filterFromBm.HasValidMccpTableName)
                    {
                        FilterRows.Add(new SidebarFilterItem(filterFromBm) { IsMccpItem = _isMccpFields });
                    }
                }

                // An empty result still gets one blank row, unless there are no fields to pick at
                // all.
                if (FilterRows.Count == 0 && _availableFields.Count > 0)
                {
                    FilterRows.Add(new SidebarFilterItem(DefaultFilterItem));
                }

                RefreshFilterAssignments();
            }
        }

        private void AddFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterRows.Add(new SidebarFilterItem(DefaultFilterItem));
            RefreshFilterAssignments();
            ScrollToLastItem();
        }

        private void DeleteFilter_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's data context is its row; if that is not a row, nothing is
            // removed, but the button state is still refreshed.
            var fi = (sender as Button)?.DataContext as SidebarFilterItem;
            if (fi is not null)
            {
                FilterRows.Remove(fi);
            }

            RefreshFilterAssignments();
        }

        public void NotifyFieldChanged(SidebarFilterItem filterItem)
        {
            RefreshFilterAssignments();
        }

        public void RefreshFilterAssignments()
        {
            // Allows at most one row per field: with 3 available fields and 3 rows, the add button
            // turns off.
            btnAdd.IsEnabled = FilterRows.Count < _availableFields.Count;
        }

        public List<SidebarFilterItem> GetCurrentFilterLines(bool bValidOnly = false)
        {
            // Returns a new list; with bValidOnly set, rows whose AreValidParams is false are
            // dropped.
            return FilterRows?.Where(item => !bValidOnly || item.AreValidParams).ToList();
        }

        public List<SidebarFilterItem> GetAvailableFilterLines(SidebarFilterItem currentFilterItem = null)
        {
            var allFilterLines = GetCurrentFilterLines();

            return _availableFields
                .Where(x => (currentFilterItem != null && x.EqualsTableAndProperty(currentFilterItem)) ||
                            !allFilterLines.Any(f => f.EqualsTableAndProperty(x)))
                .ToList();
        }

        public void UpdateFilterListMaxHeight(double maxHeight)
        {
            scrollFiterItems.MaxHeight = maxHeight;
        }

        public void Clear()
        {
            FilterRows.Clear();

            this.DefaultFilterItem.ClearData(true);

            // Leaves one blank row built from the cleared template rather than an empty list.
            FilterRows.Add(new SidebarFilterItem(this.DefaultFilterItem));
        }

        private void ScrollToLastItem()
        {
            // Layout is updated first so ScrollableHeight includes the row just added; ChangeView
            // then scrolls to that bottom offset with animation.
            scrollFiterItems.UpdateLayout();
            scrollFiterItems.ChangeView(null, scrollFiterItems.ScrollableHeight, null, false);
        }
    }
}
