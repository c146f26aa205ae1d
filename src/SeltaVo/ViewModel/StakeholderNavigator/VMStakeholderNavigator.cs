/*
 * Provides a string helper that lowercases the first character, and a view model that holds the
 * account and sunrisebar context for a Stakeholder Navigator page. The view model is built from
 * either an account detail view model or an account plan view model.
 */
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel.AccountPlan;
using SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

namespace SeltaVo.ViewModel.StakeholderNavigator
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns null or empty input unchanged; otherwise lowercases only the first character, so
        /// "AccountId" becomes "accountId".
        /// </summary>
        public static string FirstCharToLowerCase(this string sender)
        {
            if (string.IsNullOrEmpty(sender))
                return sender;
            return char.ToLower(sender[0]) + sender.Substring(1);
        }
    }

    public class VMStakeholderNavigator : TortenexObservableObject
    {
        public MAccount Account { get; private set; }

        // Non-null for account-level Stakeholder Navigator 
        public VMAccountDetail AccountDetail { get; set; }

        // Non-null for account plan-level Stakeholder Navigator always
        public VMAccountPlan AccountPlan { get; set; }

        // Sunrisebar for the screen the stakeholder navigator page sits on --
        // Account Detail (or Add Stakeholder) or Account Planning
        public IAccountSunrisebar AccountSunrisebar { get; set; }
        public VMMyInsightsSunrisebar AccountPlanSunrisebar { get; set; }

        public string AccountPlanId { get; set; }

        internal ISNKeyStakeholderModalHost ModalHost { get; set; }

        public VMStakeholderNavigator(VMAccountDetail vmAccountDetail)
        {
            AccountSunrisebar = vmAccountDetail.AccountSunrisebar;
            // Points the shared sunrisebar at this account before the view model stores it.
            AccountSunrisebar.AccountId = vmAccountDetail.Model.id;
            AccountDetail = vmAccountDetail;
            // The as cast leaves Account null when the model is not an MAccount.
            Account = vmAccountDetail.Model as MAccount;
        }

        public VMStakeholderNavigator(VMAccountPlan vmAccountPlan)
        {
            AccountPlanSunrisebar = vmAccountPlan.AccountPlanSunrisebar;
            AccountPlanSunrisebar.AccountPlanId = vmAccountPlan.Model.id;
            AccountPlan = vmAccountPlan;
            // Loads the plan's account through its account__v field; the direct cast throws if the
            // model is not an MAccountPlan.
            Account = DataServiceUtils.GetObjectFromId(
                "account__v", ((MAccountPlan)vmAccountPlan.Model).account__v, null) as MAccount;
        }
    }
}
