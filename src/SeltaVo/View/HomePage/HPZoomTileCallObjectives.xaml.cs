/*
 * Shows the call objectives zoom tile, and each instance gets its own new call objectives data
 * object as DataContext.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;
using SeltaVo.View.Utility;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTileCallObjectives : UserControl
    {
        public HPZoomTileCallObjectives()
        {
            this.InitializeComponent();
            this.DataContext = new ViewModel.HomePage.HPDataCallObjectives();
        }
    }
}
