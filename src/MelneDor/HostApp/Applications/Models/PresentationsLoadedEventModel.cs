/*
 * Payload pairing the loaded media library presentations with the shared-source key messages.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Applications.Models
{
    public class PresentationsLoadedEventModel
    {
        /// <summary>
        /// Both list references are stored as given, with no copy and no null check, so later
        /// changes to the caller's lists show through.
        /// </summary>
        public PresentationsLoadedEventModel(IList<IMediaLibraryClmPresentationViewModel> presentations,
            IList<LogicalKeyMessage> sharedSourceKeyMessages)
        {
            Presentations = presentations;
            SharedSourceKeyMessages = sharedSourceKeyMessages;
        }

        public IList<IMediaLibraryClmPresentationViewModel> Presentations { get; set; }
        public IList<LogicalKeyMessage> SharedSourceKeyMessages { get; set; }
    }
}
