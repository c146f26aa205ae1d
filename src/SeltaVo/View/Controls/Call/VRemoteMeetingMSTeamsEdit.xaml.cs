/*
 * Code-behind only loads the XAML layout; all content and bindings come from the markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VRemoteMeetingMSTeamsEdit : UserControl
    {
        public VRemoteMeetingMSTeamsEdit()
        {
            InitializeComponent();
        }
    }
}
