/*
 * Declares the read-only inputs a share draws on, with SendPresentationType naming which kind of
 * send they describe.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Read-only inputs for sharing a presentation, a link or a remote CLM invite.
    /// </summary>
    public interface IShareProperties
    {
        LogicalPresentation Presentation { get; }
        IList<LogicalPresentationSlide> Slides { get; }
        IList<LogicalKeyMessage> AllKeyMessages { get; }
        string ThumbnailPath { get; }
        /// <summary>
        /// Holds one of the SendPresentationType values declared below.
        /// </summary>
        SendPresentationType SendType { get; }

        bool IsWebsitePresentation { get; }
        string Link { get; }
        string CallId { get; }
        string UserId { get; }
    }

    public enum SendPresentationType
    {
        Presentation,
        Link,
        RemoteClm,
        RemoteClmInviteOnly,
        SelectAccounts,
        /// <summary>
        /// NONE has underlying value 5, so an unset SendPresentationType defaults to Presentation
        /// (0), not NONE.
        /// </summary>
        NONE,
        ePresence
    }
}
