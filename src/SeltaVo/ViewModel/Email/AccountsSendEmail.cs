/*
 * Carries a chosen set of accounts to the approved email page under the MyAccounts entry point,
 * with no pre-save action and no return state. Both constructors leave _accts null when given
 * nothing usable. IsValid, SaveContentBeforeEmailPage and GetAccounts are all answered from that
 * one field.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Email
{
    internal class AccountsSendEmail : ToEmailPageAbstract
    {
        #region private variables

        private List<MAccount> _accts;

        #endregion
        #region constructors

        public AccountsSendEmail(IEnumerable<MAccount> accts)
        {
            // An empty sequence is treated like null, so an instance built from zero accounts is
            // invalid and GetAccounts returns null rather than an empty list.
            if (accts != null && accts.Count() > 0)
            {
                _accts = accts.ToList();
            }
        }
        public AccountsSendEmail(MAccount acct)
        {
            if (acct != null)
            {
                _accts = new List<MAccount>() { acct };
            }
        }

        #endregion
        #region public methods

        public override ApprovedEmailEntryModule EntryModule()
        {
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.MyAccounts);
        }

        public override List<MAccount> GetAccounts()
        {
            return _accts;
        }

        public override bool SaveContentBeforeEmailPage()
        {
            return _accts != null;
        }

        public override TortenexNavigationState ReturnState()
        {
            return null;
        }

        public override bool IsValid()
        {
            return _accts != null;
        }
        #endregion
    }
}
