/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.Controls.KOLProfile
{
    public sealed partial class KOLProfileSection : UserControl
    {
        public KOLProfileSection()
        {
            this.InitializeComponent();
        }
    }
}
