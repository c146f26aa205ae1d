/*
 * Code-behind for the cycle plan call detail subsection: tapping a column header sorts the product
 * table through the view model. Loading the list selects the view model's current cycle plan.
 */
using DataModelsShared;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call.MCCP
{
    public sealed partial class MCCPCallDetailSubSection
    {
        /// <summary>
        /// Sort direction and the last tapped column persist between taps, so the second tap on a
        /// column can invert the first.
        /// </summary>
        bool _isAscending = true;
        string _selectedColumnTag = "";

        public MCCPCallDetailSubSection()
        {
            InitializeComponent();
        }

        private void StackPanel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is TortenexSunriseHeader header)
            {
                // Example: tapping "Name" sorts ascending, tapping it again sorts descending, and
                // tapping "Date" next resets to ascending.
                var isSameColumn = header.Tag.Equals(_selectedColumnTag);

                _selectedColumnTag = header.Tag as string;

                if (isSameColumn)
                    _isAscending = !_isAscending;
                else
                    _isAscending = true;

                var data = DataContext as VMMCCPCallDetailSubSection;
                data.SortProductTableData(_isAscending, _selectedColumnTag);
            }
        }

        private void ViewListView_Loaded(object sender, RoutedEventArgs e)
        {
            var data = DataContext as VMMCCPCallDetailSubSection;
            // Without a VMMCCPCallDetailSubSection context the selection is left unchanged.
            if(data != null)
            {
                viewListView.SelectedItem = data.CurrentMCCyclePlan;
            }

        }
    }
}
