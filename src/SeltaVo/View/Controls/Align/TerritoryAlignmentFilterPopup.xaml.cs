/*
 * Code-behind for the territory alignment filter popup. It attaches the filter popup to
 * App.XamlRoot and, on each selection change in the action list, hands the list's selected items
 * to the VMTerritoryFilterPopup data context.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Model.Align;
using SeltaVo.ViewModel.Align;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.Align
{
    public sealed partial class TerritoryAlignmentFilterPopup : UserControl
    {
        public TerritoryAlignmentFilterPopup()
        {
            this.InitializeComponent();
            popupFilter.XamlRoot = App.XamlRoot;
        }

        private void ActionListview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is VMTerritoryFilterPopup viewModel)
            {
                // SelectedItems is handed over rather than e.AddedItems, so the view model gets
                // the whole current selection, not just the change.
                viewModel.SelectedActionItems = (sender as ListView).SelectedItems;
            }
        }
    }
}
