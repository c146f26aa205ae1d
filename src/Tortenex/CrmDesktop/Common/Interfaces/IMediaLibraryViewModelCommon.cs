/*
 * Lets other code ask the media library view model to update its admin columns.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces
{
    public interface IMediaLibraryViewModelCommon
    {
        void UpdateAdminColumns();
    }
}
