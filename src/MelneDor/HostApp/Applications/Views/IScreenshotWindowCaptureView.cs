namespace MelneDor.HostApp.Applications.Views
{
    /// <summary>
    /// The view that shows a window captured as a screenshot (ScreenshotWindowCaptureView), handed to ScreenshotWindowCaptureViewModel.
    /// </summary>
    public interface IScreenshotWindowCaptureView
    {
    }
}
