/*
 * Queries viewed sub-presentations and key messages by id, and exposes the current presentation.
 */
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.ViewModel;

public interface IViewedSubpresentations
{
    bool IsSubPresViewed(string subPresId);

    bool IsKeyMsgViewed(string id);

    LogicalPresentation CurrentPres { get; }
}
