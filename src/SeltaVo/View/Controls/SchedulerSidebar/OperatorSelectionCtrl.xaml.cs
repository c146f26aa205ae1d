/*
 * Fills the view model's operator list from the filter type and reports the operator the user
 * picks through the OperatorSelected callback. The callback runs when the selection changes, and
 * again with the last selection whenever the list is tapped.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.SchedulerSidebar
{
    public sealed partial class OperatorSelectionCtrl : UserControl
    {
        public SidebarFilterItem FilterItem { get; set; }
        public SidebarFilterBaseType FilterType { get; set; }

        /// <summary>
        /// Starts as a no-op, so the handlers can call it without a null check.
        /// </summary>
        public Action<string> OperatorSelected = (a) => { };

        /// <summary>
        /// Stays empty until the first selection, so a tap before any selection reports an empty
        /// string.
        /// </summary>
        private string _lastSelectedOperator = string.Empty;

        public OperatorSelectionCtrl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is built only when the DataContext is a VMSchedulerAccountsBase and
            // FilterItem is set. A null FilterType still assigns an empty list.
            var vm = DataContext as VMSchedulerAccountsBase;
            if (vm != null && FilterItem != null)
            {
                var availableOperators = new List<string>();
                if (FilterType != null)
                {
                    foreach (var op in FilterType.Operators)
                    {
                        // Each operator is turned into its display string before it is added.
                        var opName = SidebarFilterConstants.ConvertOperatorString(op, true);
                        availableOperators.Add(opName);
                    }
                }

                vm.AvailableOperators = availableOperators;
            }
        }

        private void TortenexListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                _lastSelectedOperator = e.AddedItems[0] as string;
                OperatorSelected(_lastSelectedOperator);
            }
        }

        /// <summary>
        /// A tap on an already selected item raises no SelectionChanged, so the last operator is
        /// reported again here.
        /// </summary>
        private void Operator_Tapped(object sender, TappedRoutedEventArgs e)
        {
            OperatorSelected(_lastSelectedOperator);
        }
    }
}
