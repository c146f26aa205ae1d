/*
 * Shows an HTML report page scoped to one account. The constructor stores the account id, shared
 * with the sunrisebar view model, and either initialises from the report or shows a
 * misconfigured-page message when there is none. GetXPageCurrentObject loads the account and fills
 * in missing user, territory field and report references. InitPageUrlTokenDictionary reads the
 * loaded account's id, so the account must be loaded first. A subclass for the custom account
 * profile changes the title and adds its own metadata-based enablement check.
 */
using SeltaVo.Localization;
using SeltaVo.Manager.Settings.EmailSettings;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Vql.Utilities;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.MyInsights;
using MetadataUtils = SeltaVo.Utils.MetadataUtils;
using ReportMetadataUtils = SeltaVo.Utils.ReportMetadataUtils;
using SeltaVo.ViewModel.OrderManagement;
using Report = SeltaVo.ViewModel.OrderManagement.OrderReport;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Account
{
    public class VMAccountXPage : VMXPageBasicPage, IAccountBasedVM, INavigationTitle
    {
        static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private IAccountSunrisebar _accountSunrisebar;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public IAccountSunrisebar AccountSunrisebar => _accountSunrisebar ?? (_accountSunrisebar = new VMAccountSunrisebar());
        public string AccountId { get; set; }

        public VMAccountXPage(string accountID, Report report)
        {
            AccountId = AccountSunrisebar.AccountId = accountID;
            OpenMyInsightTabCommand = AccountSunrisebar.Commandcustom_reports__v;
            XPageEntryPoint = Utils.JavaScriptHandler.EntryPoints.Account_Reports;
            // With a null report, Init is skipped and only the error message is set.
            if (report != null)
                Init(report);
            else
                ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
            
        }

        private MAccount _account;
        public MAccount Account 
        {
            get { return _account; }
            set { SetProperty(ref _account, value, nameof(Account)); }
        }

        protected override SObject GetXPageCurrentObject()
        {
            // Writes the backing field directly, so no change notification is raised for Account.
            _account = Repository.DataServiceUtils.GetObjectFromId("account__v", AccountId) as MAccount;

            if (_account != null)
            {
                // Only missing references are filled; existing values are kept.
                if (!_account.References.ContainsKey("user__vr"))
                {
                    _account.References["user__vr"] = MUser.LoginUser;
                }

                if (!_account.References.ContainsKey("tsf__vr"))
                {
                    var accId = _account.id;
                    var accTerritories = RepoTerritory.GetAccountTerritoriesForUser(accId);
                    MTSF tsf = null;
                    // Uses the first territory found for the current user; with none, null is
                    // stored, and because the key then exists, later calls do not repeat the
                    // lookup.
                    if (accTerritories.Count > 0)
                    {
                        var territoryName = accTerritories[0].Name;
                        tsf = RepoTSF.GetTSFRow(territoryName, accId);
                    }
                    _account.References["tsf__vr"] = tsf;
                }

                if (!_account.References.ContainsKey("html_report__vr"))
                {
                    _account.References["html_report__vr"] = Report.HTMLReport;
                }
            }

            return _account;
        }

        protected override void InitPageUrlTokenDictionary()
        {
            base.InitPageUrlTokenDictionary();

            // Requires the account loaded by GetXPageCurrentObject; _account is dereferenced
            // without a null check.
            PageUrlTokenDictionary[AccountIdToken] = _account.id;
            
        }

        public override string Title
        {
            get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ANALYTICS_CUSTOM_REPORTS, MessageCatalogConstants.MSG_CAT_ANALYTICS, "Custom Reports");
        }

        /// <summary>
        /// Always returns the enum's zero value.
        /// </summary>
        public SeltaVo.Metadata.eObjectState VMState => 0;

        public string GetNavTitle()
        {
            // Before the account is loaded, the report title is used; afterwards the formatted
            // name, falling back to name__v when it is empty.
            if (_account == null)
            {
                return Report?.Title;
            }

            if (!string.IsNullOrEmpty(_account.formatted_name__v))
            {
                return _account.formatted_name__v;
            }
            return _account.name__v;
        }

        public static bool CheckAccountHTML()
        {
            var metadataProvider = MetadataProvider;
            if (metadataProvider.GetDescribeObjectResult("html_report__v") == null)
                return false;
            
            // Both the html_report__v object and its account_reports__v type must be available.
            return metadataProvider.GetObjectTypeByApiName("account_reports__v", "html_report__v", ObjectTypeFilter.Available) != null;
        }
    }

    class VMMyInsightsCustomAccountProfile : VMAccountXPage
    {
        static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Declared with new, so this title is seen only through this type; a reference typed as
        /// the base class still gets the base Title.
        /// </summary>
        new public string Title
        {
            get => MessageManager.getMessageCatalogWithDefault("CUSTOM_ACCOUNT_PROFILE", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Custom Account Profile");
        }

        public VMMyInsightsCustomAccountProfile(string accountID, Report report) : base(accountID, report)
        {

        }

        /// <summary>
        /// Checks the report object, then the profile-override type, then the per-account setting,
        /// and stops at the first failure.
        /// </summary>
        public static bool IsEnabled(MAccount acct)
        {
            var metadataProvider = MetadataProvider;
            // check for 'html_report__v' object
            if (metadataProvider.GetDescribeObjectResult("html_report__v") == null)
                return false;
            if (metadataProvider.GetObjectTypeByApiName("account_profile_override__v", "html_report__v", ObjectTypeFilter.Available) == null)
                return false;

            return HTMLReportsUtils.IsMyInsightsCustomAccountProfileEnabled(acct);
        }
    }
}
