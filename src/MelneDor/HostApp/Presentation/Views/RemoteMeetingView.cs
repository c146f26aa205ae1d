/*
 * User control that loads its XAML and implements IRemoteMeetingView, so application code can
 * refer to it through that interface.
 */
using Microsoft.UI.Xaml.Controls;

namespace MelneDor.HostApp.Presentation.Views
{
    /// <summary>
    ///     Interaction logic for RemoteMeetingView.xaml
    /// </summary>
    public partial class RemoteMeetingView : UserControl, Applications.Views.IRemoteMeetingView
    {
        public RemoteMeetingView()
        {
            InitializeComponent();
        }

    }
}
