/*
 * Two answers a selection can produce: SwitchToMedialLibrary or Cancel.
 */
namespace Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary
{
    public enum SelectedResponse
    {
        SwitchToMedialLibrary,
        Cancel
    }
}
