/*
 * Maps an object name to the manage-sheet strategy for that object kind. Each strategy takes only
 * the inputs it uses, either the database, the event or both. Any name not listed falls back to
 * the plain base strategy, so the result is never null.
 */
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;

namespace SeltaVo.ViewModel.EM;

public static class EMManageSheetObjectStrategies
{
    public static IEMManageSheetObjectStrategy Create(string objectName, IEMDatabaseServiceProviding database, MEMEvent emEvent)
    {
        return objectName switch
        {
            "em_attendee__v" => new EMAttendeeObjectStrategy(database),
            "em_event_material__v" => new EMEventMaterialObjectStrategy(emEvent, database),
            "em_event_speaker__v" => new EMEventSpeakerObjectStrategy(emEvent),
            "attachment__sys" => new EMAttachmentObjectStrategy(emEvent),
            "em_event_session__v" => new EMEventSessionObjectStrategy(),
            _ => new EMManageSheetObjectStrategyBase()
        };
    }
}
