/*
 * WinUI control code-behind whose only work is loading its XAML-defined content.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallAsyncRemoteSignatureRequest : UserControl
    {
        public VCallAsyncRemoteSignatureRequest()
        {
            this.InitializeComponent();
        }
    }
}
