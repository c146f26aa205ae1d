/*
 * Code-behind that only loads the blur control's XAML.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ClmPlayer.View.Controls
{
    public sealed partial class ClmContentBlurCtrl
    {
        public ClmContentBlurCtrl()
        {
            InitializeComponent();
        }
    }
}
