using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Storage;

namespace SeltaVo.Utils
{
    /// <summary>
    /// The camera capture dialog for the app window: the Windows App SDK's CameraCaptureUI (the
    /// system one needs a CoreWindow, which a desktop app has not), with the resolution cap and mode
    /// given in the Windows.Media.Capture values the callers use. The captured file, or null when the
    /// user cancels.
    /// </summary>
    public class CustomCameraCaptureUI
    {
        public CameraCaptureUIMaxPhotoResolution MaxResolution { get; set; } = CameraCaptureUIMaxPhotoResolution.HighestAvailable;

        public async Task<StorageFile> CaptureFileAsync(CameraCaptureUIMode mode)
        {
            var captureUI = new Microsoft.Windows.Media.Capture.CameraCaptureUI(App.WindowId);
            captureUI.PhotoSettings.MaxResolution = (Microsoft.Windows.Media.Capture.CameraCaptureUIMaxPhotoResolution)(int)MaxResolution;
            return await captureUI.CaptureFileAsync((Microsoft.Windows.Media.Capture.CameraCaptureUIMode)(int)mode);
        }
    }
}
