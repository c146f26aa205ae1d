/*
 * User control that lists grouped MCCP columns in a list no taller than half the window. On load
 * it preselects columns whose IsSelected is set, then listens for selection changes and copies the
 * list's selection into each column's IsTempSelected flag until unload.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using SeltaVo.ViewModel.MCCP;

namespace SeltaVo.View.Controls.MCCP;

public sealed partial class MCCPTargetsColumnSelector : UserControl
{
    public MCCPTargetsColumnSelector()
    {
        InitializeComponent();
        // The height is read once at construction, so later window resizes leave this cap
        // unchanged.
        listColumns.MaxHeight = App.Window.Bounds.Height / 2;
    }

    private void listColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (listColumns.ItemsSource is System.Collections.ObjectModel.ObservableCollection<MCCPGroupedColumn> tempColumns
            && tempColumns != null)
        {
            foreach (MCCPGroupedColumn column in tempColumns)
            {
                // Clearing every column first drops the flag from columns deselected since the
                // last change.
                column.IsTempSelected = false;
            }

            if (listColumns.SelectedItems != null && listColumns.SelectedItems.Count > 0)
            {
                foreach (var item in listColumns.SelectedItems.Cast<MCCPGroupedColumn>())
                {
                    if (item != null)
                    {
                        item.IsTempSelected = true;
                    }
                }
            }
        }
    }

    private void listColumns_Loaded(object sender, RoutedEventArgs e)
    {
        if (listColumns.ItemsSource is System.Collections.ObjectModel.ObservableCollection<MCCPGroupedColumn> columns)
        {
            foreach (MCCPGroupedColumn column in columns)
            {
                if (column.IsSelected && !listColumns.SelectedItems.Contains(column))
                {
                    listColumns.SelectedItems.Add(column);
                }
            }
        }

        // Attached after preselecting, so those Add calls do not reach this handler through this
        // subscription.
        listColumns.SelectionChanged += listColumns_SelectionChanged;
    }

    private void listColumns_Unloaded(object sender, RoutedEventArgs e)
    {
        // Pairs with the attach in Loaded, so a reload does not subscribe twice.
        listColumns.SelectionChanged -= listColumns_SelectionChanged;
    }
}
