/*
 * Account partner section that creates an AccountPartnerContractPageField for the contract__v
 * field and leaves every other field to the base section's default creation.
 */
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.AccountPartner
{
    class AccountPartnerSection : TortenexSection
    {
        public AccountPartnerSection(TortenexPage parentPage, DescribeSectionConfig descr) 
            : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField field = null;
            if (descrField.DescribeField.DefnField.Name == "contract__v")
            {
               field = new AccountPartnerContractPageField(descrField);
            }

            // Any field other than contract__v reaches this branch with field still null.
            if(field == null)
            {
                field = base.CreateTortenexPageField(descrField);
            }

            return field;
        }
    }
}
