/*
 * None is 0 and the default; OverReached is 3.
 */
namespace SeltaVo.View.Controls.MCCP
{
    public enum MCCP_Status
    {
        None,
        UnderReached,
        OnSchedule,
        OverReached
    }
}
