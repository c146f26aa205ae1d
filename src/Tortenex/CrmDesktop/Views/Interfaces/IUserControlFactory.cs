using Microsoft.UI.Xaml.Controls;

namespace Tortenex.CrmDesktop.Views.Interfaces
{
    /// <summary>
    /// Makes the media library's user controls (the library itself and the label editor) for windows that host
    /// them, such as the presenter window (MediaLibraryControlFactory).
    /// </summary>
    public interface IUserControlFactory
    {
        UserControl CreateMediaLibraryControlInstance();

        UserControl CreateEditLabelControlInstance();
    }
}
