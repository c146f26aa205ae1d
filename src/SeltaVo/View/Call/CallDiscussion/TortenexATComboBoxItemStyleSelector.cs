/*
 * Picks the footer style for account tactic items flagged as footer alerts and the regular item
 * style for everything else.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call.CallDiscussion
{
    public class TortenexATComboBoxItemStyleSelector : StyleSelector
    {
        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            var accountTacticComboBoxItem = item as AccountTacticComboBoxItem;
            if(accountTacticComboBoxItem != null)
            {   
                // Non-AccountTacticComboBoxItem items also get ATComboBoxItemStyle.
                if(accountTacticComboBoxItem.IsAccountTacticFooterAlert)
                    return (Style)Application.Current.Resources["ATFooterComboBoxItemStyle"];
             }
            return (Style)Application.Current.Resources["ATComboBoxItemStyle"];
        }
    }
}
