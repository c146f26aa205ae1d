/*
 * Code-behind for a user control implementing IApplicationWindowItemView; all it does is load its
 * XAML layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using MelneDor.HostApp.Applications.Controllers;
using MelneDor.HostApp.Applications.Views;

namespace MelneDor.HostApp.Presentation.Views
{
    public partial class ApplicationWindowItemView : UserControl, IApplicationWindowItemView
    {
        public ApplicationWindowItemView()
        {
            InitializeComponent();
        }
    }
}
