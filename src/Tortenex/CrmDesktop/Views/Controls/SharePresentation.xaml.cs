/*
 * Code-behind for a user control that only loads its XAML content.
 */
using Microsoft.UI.Xaml.Controls;

namespace Tortenex.CrmDesktop.Views.Controls
{
    public partial class SharePresentation : UserControl
    {
        public SharePresentation()
        {
            InitializeComponent();
        }
    }
}
