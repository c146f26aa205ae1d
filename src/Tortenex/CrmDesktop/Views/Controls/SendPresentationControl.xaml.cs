/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.ViewModels.Controls;

namespace Tortenex.CrmDesktop.Views.Controls
{
    public sealed partial class SendPresentationControl : UserControl
    {
        public SendPresentationControl()
        {
            InitializeComponent();
        }
    }
}
