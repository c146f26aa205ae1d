/*
 * Pops navigation states from the inherited history, clearing each popped state's CLM detail info,
 * and holds a list of page types to exclude.
 */
using SeltaVo.Service.InitializationHelpers;

namespace SeltaVo.Service;
public class AutomationNavigationHistory : NavigationHistory
{
    internal static List<PageTypeEnum> Exclude = [PageTypeEnum.VConsentCapture];

    public override TortenexNavigationState Pop()
    {
        var poppedState = _history.Pop();
        if (poppedState.CLMDetailInfo != null)
            poppedState.CLMDetailInfo.Clear();
        return poppedState;
    }

}
