namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// The window capture view model that draws a window through a DWM thumbnail (DvmWindowCaptureViewModel).
    /// </summary>
    public interface IDvmWindowCaptureViewModel : IWindowCaptureViewModel
    {
    }
}
