/*
 * User control that only loads its XAML and implements IScreenshotWindowCaptureView, so
 * application code can reach it through that interface.
 */
using Microsoft.UI.Xaml.Controls;

namespace MelneDor.HostApp.Presentation.Views
{
    /// <summary>
    /// Interaction logic for ScreenshotWindowCaptureView.xaml
    /// </summary>
    public partial class ScreenshotWindowCaptureView : UserControl, Applications.Views.IScreenshotWindowCaptureView
    {
        public ScreenshotWindowCaptureView()
        {
            InitializeComponent();
        }
    }
}
