/*
 * Shows the HPZoomTileSyncStat tile; the constructor only loads the tile's XAML layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;
using WinRT;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTileSyncStat : UserControl
    {
        public HPZoomTileSyncStat()
        {
            this.InitializeComponent();
        }
    }
}
