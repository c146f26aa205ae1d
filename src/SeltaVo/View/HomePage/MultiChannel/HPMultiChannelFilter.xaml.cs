/*
 * Code-behind for a filter popup bound to HPDataMultiChannel. Opening the popup scrolls both lists
 * back to the top. Scrolling the product list keeps a sticky header showing the current group's
 * name. Taps run the product or activity filter commands.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.MultiChannel;

public sealed partial class HPMultiChannelFilter : UserControl {

    public HPMultiChannelFilter()
    {
        InitializeComponent();
    }

    private void Popup_Opened(object sender, object e)
    {
        // Null horizontal offset and zoom are left unchanged, and a vertical offset of 0 scrolls
        // to the top.
        ProductScrollViewer.ChangeView(null, 0, null);
        ActivityScrollViewer.ChangeView(null, 0, null);
    }

    private void ProductScrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e) {
        // The header is hidden at the top of the list, or when every group name is empty; an empty
        // group list also counts.
        if (ProductScrollViewer.VerticalOffset == 0 || (DataContext as HPDataMultiChannel).ProductGroups.All(x => string.IsNullOrEmpty(x.GroupName))) {
            ProductHeader.Visibility = Visibility.Collapsed;
            ProductHeaderTextBlock.Text = string.Empty;
            return;
        }

        // Walks the realized containers from top to bottom, setting the header for each one whose
        // top is less than 60 px below the viewport. For example, tops at -120, 10 and 200 give
        // header B.
        List<UIElement> children = ProductGroupControl.ItemsPanelRoot.Children.ToList();
        ProductHeader.Visibility = Visibility.Visible;
        foreach (UIElement child in children) {
            Windows.Foundation.Point point = child.TransformToVisual(ProductScrollViewer).TransformPoint(new());
            if (!(point.Y - 60 < 0)) break;
            ProductHeaderTextBlock.Text = ((VMProductGroup)((FrameworkElement)child).DataContext).GroupName;
        }
    }

    private void productGrid_Tapped(object sender, TappedRoutedEventArgs e) {
        (DataContext as HPDataMultiChannel)?.ProductFiltersCommand.Execute(null);
    }

    private void activityGrid_Tapped(object sender, TappedRoutedEventArgs e) {
        (DataContext as HPDataMultiChannel)?.ActivityFiltersCommand.Execute(null);
    }
}
