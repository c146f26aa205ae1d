/*
 * Bundles a presentation with its slides and key messages, the input to OpenPresentation on a
 * remote CLM session.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Interfaces;

public interface IRemoteClmPresentationInfo
{
    LogicalPresentation Pres { get; }
    IList<LogicalPresentationSlide> Slides { get; }
    IList<LogicalKeyMessage> KeyMessages { get; }
}
