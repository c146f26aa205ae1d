/*
 * Builds the XPage for a KOL profile. The account is loaded by AccountId on the first request and
 * then cached. Its References map is filled with the current report, the login user and the TSF
 * row for the account's first territory, so page scripts can reach them as related records. The
 * token dictionary reads the cached account's id, so the account must be loaded before tokens are
 * built.
 */
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils.JavaScriptHandler;

namespace SeltaVo.ViewModel.MyInsights
{
    public class VMKOLXPage : VMXPageBasicPage
    {
        private MAccount _account;
        public string AccountId { get; set; }

        public VMKOLXPage()
        {
            XPageEntryPoint = EntryPoints.KOL_Profile;
        }

        protected override SObject GetXPageCurrentObject()
        {
            if (_account == null)
            {
                _account = DataServiceUtils.GetObjectFromId("account__v", AccountId) as MAccount;
                if (_account == null)
                {
                    return _account;
                }
                _account.References["html_report__vr"] = Report?.HTMLReport;
                if (!_account.References.ContainsKey("user__vr"))
                {
                    _account.References["user__vr"] = MUser.LoginUser;
                }
                // Existing user and TSF references are kept, and only missing ones are added.
                if (!_account.References.ContainsKey("tsf__vr"))
                {
                    var accountId = _account.id;
                    var acctTerrs = RepoTerritory.GetAccountTerritoriesForUser(accountId);
                    MTSF tsf = null;
                    // With no territory rows, the TSF reference is still set, to null, so the key
                    // exists.
                    if (acctTerrs.Count > 0)
                    {
                        tsf = RepoTSF.GetTSFRow(acctTerrs[0].Name, accountId);
                    }
                    _account.References["tsf__vr"] = tsf;
                }
            }
            return _account;
        }

        protected override void InitPageUrlTokenDictionary()
        {
            base.InitPageUrlTokenDictionary();

            PageUrlTokenDictionary[AccountIdToken] = _account.id;
        }
    }
}
