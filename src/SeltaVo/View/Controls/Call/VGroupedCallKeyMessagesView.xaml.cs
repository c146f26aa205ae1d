/*
 * Code-behind for the grouped call key messages view. It only loads its XAML, so its behaviour
 * comes from that markup and its bindings.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VGroupedCallKeyMessagesView : UserControl
    {
        public VGroupedCallKeyMessagesView()
        {
            this.InitializeComponent();
        }
    }
}
