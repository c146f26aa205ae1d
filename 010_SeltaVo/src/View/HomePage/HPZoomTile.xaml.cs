using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;
using WinRT;

namespace SeltaVo.View.HomePage
{
    public sealed class HPZoomTile : UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Grid gridIcons;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;

        public HPZoomTile()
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
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/HomePage/HPZoomTile.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                this.gridIcons = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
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


    public class AccountDeltaIconContentConverter : IValueConverter
    {
        public object Convert(object obj, global::System.Type targetType, object parameter, string language)
        {
            var vm = obj as SeltaVo.ViewModel.HomePage.HPDataAccountDelta;
            if(vm == null && obj is SeltaVo.ViewModel.HomePage.IHomePageWidget)
            {
                vm = ((SeltaVo.ViewModel.HomePage.IHomePageWidget)obj).RelatedVM as SeltaVo.ViewModel.HomePage.HPDataAccountDelta;
            }
            Grid gridContent = new Grid();
            Utility.ViewUtils.AddRowDefinition(gridContent, 1, GridUnitType.Star);
            int colIndex = 0;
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
