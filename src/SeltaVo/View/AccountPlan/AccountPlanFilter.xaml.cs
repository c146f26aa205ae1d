/*
 * Code-behind for a user control whose content is defined entirely in XAML; the constructor only
 * loads that markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Base;
using SeltaVo.ViewModel.AccountPlan;

namespace SeltaVo.View.AccountPlan
{
    public sealed partial class AccountPlanFilter : UserControl
    {
        public AccountPlanFilter()
        {
            this.InitializeComponent();
        }
    }
}
