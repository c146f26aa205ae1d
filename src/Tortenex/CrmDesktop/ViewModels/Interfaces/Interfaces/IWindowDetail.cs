using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Interfaces
{
    /// <summary>
    /// Describes a window the app manages, so windows can be tracked and linked by id.
    /// </summary>
    public interface IWindowDetail
    {
        int WindowDetailId { get; }
        AppWindowType AppWindowType { get; }
        AppWindowFlow AppWindowFlow { get; set; }

        // Window details should be flagged on whether they are singletons or not. The core singleton manager shouldn't have to know.
        // ex. a trigger window is a singleton, but a shareModal is not.
        bool IsSingleton { get; }

        /// <summary>
        /// Ties this window to its parent by the parent's WindowDetailId.
        /// </summary>
        public void SetParentId(int windowDetailId);
    }
}
