/*
 * Supports a bar chart for KOL profile index record types. A template selector picks one or two
 * columns for paired chart items, and the chart control passes its measured widths to its view
 * model once it has loaded.
 */
using System;
using SeltaVo.ViewModel.Account.KOLProfile;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.KOLProfile
{
    public class BarChartTemplateTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SingleColumnTemplate { get; set; }
        public DataTemplate MultiColumnTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Each item is a pair of chart view models; a non-null second entry selects the
            // multi-column template, otherwise the single-column one is used.
            if ((item as Tuple<VMKOLProfileIndexrecordTypeBarChart, VMKOLProfileIndexrecordTypeBarChart>).Item2 != null)
                return MultiColumnTemplate;
            else
                return SingleColumnTemplate;
        }
    }

    public sealed partial class KOLProfileIndexrecordTypeBarChart : UserControl
    {
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The widths are read in Loaded because ActualWidth has a value only after layout, and
            // IsLoaded is set only after both widths are stored.
            if (DataContext != null)
            {
                (DataContext as VMKOLProfileIndexrecordTypeBarChart).ChartWidth = (sender as KOLProfileIndexrecordTypeBarChart).ActualWidth;
                (DataContext as VMKOLProfileIndexrecordTypeBarChart).AvgStackPanelWidth = avgStackPanel.ActualWidth;
                (DataContext as VMKOLProfileIndexrecordTypeBarChart).IsLoaded = true;
            }
        }

        public KOLProfileIndexrecordTypeBarChart()
        {
            this.InitializeComponent();
        }
    }
}
