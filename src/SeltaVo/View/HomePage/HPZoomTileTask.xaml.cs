/*
 * Shows the task zoom tile; the constructor only loads the tile's XAML layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTileTask : UserControl
    {
        public HPZoomTileTask()
        {
            this.InitializeComponent();
        }
    }
}
