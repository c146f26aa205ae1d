using System.Collections.Generic;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Models
{
    /// <summary>
    /// Represents a mobile presentation
    /// </summary>
    public class RemoteClmPresentationInfo : IRemoteClmPresentationInfo
    {
        /// <summary>
        /// Slides are taken from the presentation at construction and are not refreshed if it
        /// changes later.
        /// </summary>
        public RemoteClmPresentationInfo(LogicalPresentation pres, IList<LogicalKeyMessage> keyMessages)
        {
            Pres = pres;
            Slides = pres.PresentationSlides;
            KeyMessages = keyMessages;
        }

        public LogicalPresentation Pres { get; }

        /// <summary>
        /// Gets the list of slide ids in the order of the current slide sets.
        /// </summary>
        public IList<LogicalPresentationSlide> Slides { get; }

        public IList<LogicalKeyMessage> KeyMessages { get; }
    }
}
