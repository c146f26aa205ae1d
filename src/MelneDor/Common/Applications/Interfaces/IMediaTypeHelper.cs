/*
 * Checks whether a logical presentation is a valid PowerPoint presentation.
 */
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Interfaces
{
    public interface IMediaTypeHelper
    {
        bool IsValidPowerPointPresentation(LogicalPresentation pres);
    }
}
