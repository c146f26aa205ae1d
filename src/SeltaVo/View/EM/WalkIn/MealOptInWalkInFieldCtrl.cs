/*
 * Walk-in field control whose yes/no combo box shows meal opt-in and opt-out labels from the EM
 * message catalog, falling back to Yes and No.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using SeltaVo.ViewModel.EM.WalkIn;

namespace SeltaVo.View.EM.WalkIn;

internal class MealOptInWalkInFieldCtrl : WalkInFieldCreateCtrl
{
    private readonly string customYes;
    private readonly string customNo;
    
    public MealOptInWalkInFieldCtrl(WalkInFieldItem item) : base(item)
    {
        customYes = MessageManager.getMessageCatalogWithDefault("MEAL_OPT_IN", MessageCatalogConstants.MSG_CAT_EM, "Yes");
        customNo = MessageManager.getMessageCatalogWithDefault("MEAL_OPT_OUT", MessageCatalogConstants.MSG_CAT_EM, "No");
    }

    protected override FrameworkElement CreateComboBoxYesNoEntries(WalkInFieldItem item)
    {
        // The empty none label makes YesNoComboBox use the tablet catalog's None text; since
        // withNoneOption is left false, only the two labels appear and nothing is preselected.
        return new YesNoComboBox(customYes, customNo, string.Empty);
    }
}
