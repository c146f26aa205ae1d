/*
 * Turns cycle plan data into the icon content of a zoom tile. The converter takes the data object
 * directly or through a home page widget's RelatedVM. It always returns a new one-cell Grid that
 * holds either the cycle plan icon or the none icon.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System.CodeDom.Compiler;
using SeltaVo.View.HomePage.Converters;
using WinRT;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTileCyclePlan : UserControl
    {
        public HPZoomTileCyclePlan()
        {
            this.InitializeComponent();
        }
    }

    public class CyclePlanIconContentConverter : IValueConverter
    {
        public object Convert(object obj, global::System.Type targetType, object parameter, string language)
        {
            var vm = obj as SeltaVo.ViewModel.HomePage.HPDataCyclePlan;
            // When obj is a widget wrapper, its RelatedVM is tried; any other input leaves vm
            // null.
            if(vm == null && obj is SeltaVo.ViewModel.HomePage.IHomePageWidget)
            {
                vm = ((SeltaVo.ViewModel.HomePage.IHomePageWidget)obj).RelatedVM as SeltaVo.ViewModel.HomePage.HPDataCyclePlan;
            }
            Grid gridContent = new Grid();
            Utility.ViewUtils.AddRowDefinition(gridContent, 1, GridUnitType.Star);
            Utility.ViewUtils.AddColumnDefinition(gridContent, 1, GridUnitType.Star);
            // The cycle plan icon appears only when data exists and ValidData is true; otherwise
            // the none icon shows LabelNone, or empty text when there is no data.
            if (vm != null && vm.ValidData)
            {
                HPZoomIconCyclePlan content = new HPZoomIconCyclePlan();
                Grid.SetColumn(content, 0);
                gridContent.Children.Add(content);
            }
            else
            {
                string txtNone = vm != null ? vm.LabelNone : string.Empty;
                HPZoomIconNone content = new HPZoomIconNone { Text = txtNone };
                Grid.SetColumn(content, 0);
                gridContent.Children.Add(content);
            }
            return gridContent;
        }
        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
