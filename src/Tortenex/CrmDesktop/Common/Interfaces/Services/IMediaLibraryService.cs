/*
 * Disposable media library. Show takes separate start and join workflow flags, and a read-only
 * flag tells whether it has been shown.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System;
using System.Threading.Tasks;

public interface IMediaLibraryService : IDisposable
{
    bool HasShownMediaLibrary { get; }

    Task Show(bool startMeetingWorkflow, bool joinMeetingWorkflow);
}
