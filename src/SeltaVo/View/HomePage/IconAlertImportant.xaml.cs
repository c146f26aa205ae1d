/*
 * Code-behind for an alert icon whose constructor only loads the markup, so its look and layout
 * come entirely from the XAML.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.HomePage
{
    public sealed partial class IconAlertImportant
    {
        public IconAlertImportant()
        {
            this.InitializeComponent();
        }
    }
}
