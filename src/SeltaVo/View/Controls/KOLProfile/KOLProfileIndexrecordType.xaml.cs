/*
 * Code-behind for a KOL profile index record type control that only loads its XAML-defined
 * content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.KOLProfile
{
    public sealed partial class KOLProfileIndexrecordType : UserControl
    {
        public KOLProfileIndexrecordType()
        {
            this.InitializeComponent();
        }
    }
}
