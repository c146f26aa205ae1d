using SeltaVo.ViewModel;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Picks whether MCCP data covers the user's own activity or the team's.
    /// </summary>
    public enum MCCPActivityType
    {
        MyActivity,
        TeamActivity,
        // The status columns name the user's own activity (attainment__v) Interactions.
        Interactions = MyActivity
    }
}
