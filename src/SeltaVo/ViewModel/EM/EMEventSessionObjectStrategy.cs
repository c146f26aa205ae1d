/*
 * Session rows differ from the default only when a record is created: the new session starts with
 * the parent event's start and end times. The base class still sets the object name and the event
 * link.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM;

public class EMEventSessionObjectStrategy : EMManageSheetObjectStrategyBase
{
    public override object PrepareCreate(MEMEvent emEvent, string objectName, string eventFieldName)
    {
        // The cast depends on the base PrepareCreate returning a string-keyed dictionary.
        Dictionary<string, object> prepared = (Dictionary<string, object>)base.PrepareCreate(emEvent, objectName, eventFieldName);
        prepared["start_time__v"] = emEvent.start_time__v;
        prepared["end_time__v"] = emEvent.end_time__v;
        return prepared;
    }
}
