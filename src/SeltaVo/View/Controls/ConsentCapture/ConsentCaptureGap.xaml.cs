/*
 * Code-behind for a XAML user control whose constructor only loads its markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.ConsentCapture
{
    public sealed partial class ConsentCaptureGap : UserControl
    {
        public ConsentCaptureGap()
        {
            this.InitializeComponent();
        }
    }
}
