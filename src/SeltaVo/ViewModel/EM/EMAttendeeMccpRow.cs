using SeltaVo.Localization;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Represents a channel Goal row in the availability/MCCP matrix
    /// </summary>
    public record EMAttendeeMccpRow
    {
        public string PlanName { get; init; } = string.Empty;
        public string Channel { get; init; } = string.Empty;
        /// <summary>
        /// Null means no goal or remainder was given for this channel, as distinct from zero.
        /// </summary>
        public int? TeamChannelActivityGoal { get; init; } = null; 
        public int? TeamChannelActivityRemaining { get; init; } = null;
    }
}
