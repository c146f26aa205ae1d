using SeltaVo.ViewModel;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Picks whether MCCP data covers the user's own activity or the team's.
    /// </summary>
    public enum MCCPActivityType
    {
        MyActivity,
        TeamActivity
    }
}
