/*
 * Adds the event's `start_time__v` and `end_time__v` to the base new-record arguments; a null time
 * leaves that key as the base set it.
 */
using System.Collections.Generic;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    internal class EMEventSessionRelatedList : EMEventRelatedList
    {
        internal override Dictionary<string, object> AddNewArgs()
        {
            var args = base.AddNewArgs();
            if (EMEvent.start_time__v is { } startTime)
                args["start_time__v"] = startTime;
            if (EMEvent.end_time__v is { } endTime)
                args["end_time__v"] = endTime;
            return args;
        }
    }
}
