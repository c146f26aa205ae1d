/*
 * Code-behind for a details panel bound to a VMKOLProfile. Tapping back closes the panel through
 * the view model. Size changes of the top grid resize the selected related-info columns to the
 * list view's width.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.Account.KOLProfile;

namespace SeltaVo.View.Controls.KOLProfile
{
    public sealed partial class KOLProfileSectionDetails : UserControl
    {
        public KOLProfileSectionDetails()
        {
            this.InitializeComponent();
        }

        private void BackBtn_Tapped(object sender, TappedRoutedEventArgs e) {
            var vm = DataContext as VMKOLProfile;
            if (vm != null) {
                vm.IsKOLSectionDetailsOpen=false;
            }
        }

        private void topContentGrid_SizeChanged(object sender, SizeChangedEventArgs e) {
            var vm = DataContext as VMKOLProfile;
            
            if (vm != null && vm.SelectedKOLRelatedInfo != null) {
                if (relatedInfoListView == null || relatedInfoListView.ActualWidth < 1) {
                    return;
                }
                if (vm.SelectedKOLRelatedInfo.OneCol) {
                    vm.SelectedKOLRelatedInfo.ColWidths[0] = new GridLength(relatedInfoListView.ActualWidth, GridUnitType.Star);
                } else {
                    if (vm.SelectedKOLRelatedInfo.ColsCount > 0) {
                        int colCount = vm.SelectedKOLRelatedInfo.ColsCount;
                        // 360 pixels are held back and the rest is split evenly, but only when
                        // each column would get more than 220. For example, a width of 1200 with 3
                        // columns gives (1200-360)/3 = 280, so ColWidths[1] to [3] become 280*. A
                        // width of 900 gives 180, which leaves the widths unchanged. Index 0 is
                        // not touched here, so ColWidths needs ColsCount+1 entries.
                        double maximiseColWidth = (relatedInfoListView.ActualWidth - 360) / colCount;
                        if (maximiseColWidth > 220) {
                            GridLength colWidth = new GridLength(maximiseColWidth, GridUnitType.Star);
                            for (int i = 1; i <= colCount; i++) {
                                vm.SelectedKOLRelatedInfo.ColWidths[i] = colWidth;
                            }
                        }
                    }
                }
            }                       
        }
    }
}
