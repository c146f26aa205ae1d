/*
 * Read-only display wrapper for a cycle plan channel that exposes the channel name, goal and
 * remaining count as text, each null when the channel or its value is missing.
 */
using SeltaVo.Model.MCCP;

namespace SeltaVo.ViewModel.EM.AttendeeHub
{
    public class HubAttendeeMCCPInfo
    {
        public HubAttendeeMCCPInfo(MMCCyclePlanChannel mccp)
        {
            MCCPObj = mccp;
        }

        public MMCCyclePlanChannel MCCPObj { get; private set; }
        public string Channel { get { return MCCPObj?.name__v; } }
        public string Goal { get { return MCCPObj?.channel_activity_goal__v?.ToString(); } }
        public string Remaining { get { return MCCPObj?.channel_activity_remaining__v?.ToString(); } }
    }
}
