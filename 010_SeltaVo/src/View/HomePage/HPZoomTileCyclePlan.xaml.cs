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
    public sealed class HPZoomTileCyclePlan : UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private AttainmentToBrushConverter AttainmentToBrushConverter;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private AttainmentToTrailBrushConverter AttainmentToTrailBrushConverter;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private AttainmentToNeedleIconPathConverter AttainmentToNeedleIconPathConverter;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Grid MyPlanContentGrid;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private TextBlock NoContentText;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;

        public HPZoomTileCyclePlan()
        {
            this.InitializeComponent();
        }
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/HomePage/HPZoomTileCyclePlan.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                this.AttainmentToBrushConverter = target.As<global::SeltaVo.View.HomePage.Converters.AttainmentToBrushConverter>();
                break;
            case 3:
                this.AttainmentToTrailBrushConverter = target.As<global::SeltaVo.View.HomePage.Converters.AttainmentToTrailBrushConverter>();
                break;
            case 4:
                this.AttainmentToNeedleIconPathConverter = target.As<global::SeltaVo.View.HomePage.Converters.AttainmentToNeedleIconPathConverter>();
                break;
            case 5:
                this.MyPlanContentGrid = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 6:
                this.NoContentText = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                break;
            default:
                break;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }
    }

    public class CyclePlanIconContentConverter : IValueConverter
    {
        public object Convert(object obj, global::System.Type targetType, object parameter, string language)
        {
            var vm = obj as SeltaVo.ViewModel.HomePage.HPDataCyclePlan;
            if(vm == null && obj is SeltaVo.ViewModel.HomePage.IHomePageWidget)
            {
                vm = ((SeltaVo.ViewModel.HomePage.IHomePageWidget)obj).RelatedVM as SeltaVo.ViewModel.HomePage.HPDataCyclePlan;
            }
            Grid gridContent = new Grid();
            Utility.ViewUtils.AddRowDefinition(gridContent, 1, GridUnitType.Star);
            Utility.ViewUtils.AddColumnDefinition(gridContent, 1, GridUnitType.Star);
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
