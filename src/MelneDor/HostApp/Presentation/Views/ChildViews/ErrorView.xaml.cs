/*
 * Code-behind for the error view; the constructor only loads its XAML content through
 * InitializeComponent.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;

namespace MelneDor.HostApp.Presentation.Views.ChildViews
{
    public partial class ErrorView
    {
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
