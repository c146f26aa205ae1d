/*
 * Code-behind for the MSSignInModal content dialog, which adds no logic beyond loading its XAML
 * markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace MelneDor.HostApp.Presentation.Views
{
    public sealed partial class MSSignInModal : ContentDialog
    {
        public MSSignInModal()
        {
            InitializeComponent();
        }
    }
}
