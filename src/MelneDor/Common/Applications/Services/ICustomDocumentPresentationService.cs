using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    // This service tries to expose info about what we call "CustomPresentations":
    //  1) presentations created by the user under the "My Presentations" section of the media library
    //  2) presentations created by the user during rep review. (although, these actually are now just created
    //     as shared presentations instead of custom presentations). These types of presentations are meant to
    //     only exist just for the duration of the rep review, and thus are actually just stored in memory and not
    //     persisted to the mobile database (see RepReview.SharedSourcePresService.cs for more info)
    //
    // In order for this service to reliably track this type of presentation in an easy-to-use format, we have to access
    // the mobile tables
    public interface ICustomDocumentPresentationService : ICustomPresentationServiceInner
    {
        /// <summary>
        /// Reports whether the metadata needed to track these presentations is incomplete, so
        /// callers can treat the results as partial.
        /// </summary>
        bool IsMetadataIncomplete { get; }
    }
}
