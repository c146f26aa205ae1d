/*
 * Shows detail dialogs for an event's speaker or attendee; each is awaited and returns a bool.
 */
using System.Threading.Tasks;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM;

public interface IEMDialogService
{
    Task<bool> ShowSpeakerModalDetailDialogAsync(EMSpeakerManager.SpeakerItem item, MEMEvent @event);

    Task<bool> ShowAttendeeModalDetailDialogAsync(EMAttendeeManager.AttendeeItem item, MEMEvent @event);
}
