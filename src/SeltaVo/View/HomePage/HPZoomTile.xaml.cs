/*
 * Turns account-delta data into the icon content of a home page zoom tile. The converter takes the
 * data object directly or through a widget's RelatedVM. It builds a new one-row Grid with an
 * equal-width column for each positive count, plus a fallback icon when no count is positive.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;
using WinRT;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTile : UserControl
    {
        public HPZoomTile()
        {
            this.InitializeComponent();
        }
    }


    public class AccountDeltaIconContentConverter : IValueConverter
    {
        public object Convert(object obj, global::System.Type targetType, object parameter, string language)
        {
            var vm = obj as SeltaVo.ViewModel.HomePage.HPDataAccountDelta;
            // For a widget wrapper, RelatedVM is tried next; if that is not account-delta data, vm
            // stays null and only the fallback icon appears.
            if(vm == null && obj is SeltaVo.ViewModel.HomePage.IHomePageWidget)
            {
                vm = ((SeltaVo.ViewModel.HomePage.IHomePageWidget)obj).RelatedVM as SeltaVo.ViewModel.HomePage.HPDataAccountDelta;
            }
            Grid gridContent = new Grid();
            Utility.ViewUtils.AddRowDefinition(gridContent, 1, GridUnitType.Star);
            int colIndex = 0;
            // colIndex counts the icons placed and picks each icon's column: with CountAdd 2 and
            // CountDrop 5, the add icon goes in column 0 and the drop icon in column 1, each in an
            // equal star column.
            if (vm != null && vm.CountAdd > 0)
            {
                Utility.ViewUtils.AddColumnDefinition(gridContent, 1, GridUnitType.Star);
                HPZoomIconAccountDeltaAdd content = new HPZoomIconAccountDeltaAdd { Count = vm.CountAdd };
                Grid.SetColumn(content, colIndex);
                gridContent.Children.Add(content);
                colIndex++;
            }
            if (vm != null && vm.CountDrop > 0)
            {
                Utility.ViewUtils.AddColumnDefinition(gridContent, 1, GridUnitType.Star);
                HPZoomIconAccountDeltaDrop content = new HPZoomIconAccountDeltaDrop { Count = vm.CountDrop };
                Grid.SetColumn(content, colIndex);
                gridContent.Children.Add(content);
                colIndex++;
            }
            // Reached when vm is null or neither count is positive; one column shows the none icon
            // with LabelNone, or empty text without data.
            if(colIndex == 0)
            {
                string txtNone = vm != null ? vm.LabelNone : string.Empty;
                Utility.ViewUtils.AddColumnDefinition(gridContent, 1, GridUnitType.Star);
                HPZoomIconNone content = new HPZoomIconNone { Text = txtNone };
                Grid.SetColumn(content, colIndex);
                gridContent.Children.Add(content);
                colIndex++;
            }
            return gridContent;
        }
        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
