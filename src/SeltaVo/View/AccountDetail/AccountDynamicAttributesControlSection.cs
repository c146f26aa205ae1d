/*
 * Account dynamic-attributes section that reports it has a custom control, yet GetTortenexControl
 * supplies no element.
 */
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.GenericVM;
using SeltaVo.Model;
using SeltaVo.View;

namespace SeltaVo.View.AccountDetail
{
    public class AccountDynamicAttributesControlSection : TortenexControlSection
    {
        public AccountDynamicAttributesControlSection(TortenexPage parentPage, DescribeSectionConfig section)
            : base(parentPage, section) { }

        protected override bool HasTortenexControl => true;
        
        protected override Microsoft.UI.Xaml.FrameworkElement GetTortenexControl()
        {
            return null;
        }
    }
}
