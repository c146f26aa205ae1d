/*
 * Gives read-only access to all logical presentations and looks up the slide a MediaAiCitation
 * points to. That lookup may return null. It also opens a presentation asynchronously by id and
 * key message media file name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using SeltaVo.AI;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Providers
{
    public interface IMediaLibraryPresentationProvider
    {
        IReadOnlyList<LogicalPresentation> AllPresentations { get; }

        PresentationSlide? FindCitationSlide(MediaAiCitation citation);

        Task OpenPresentation(string presId, string keyMsgMediaFileName);

    }
}
