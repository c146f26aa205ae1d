using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.CLM
{
    public static class CallLocationUtil
    {
        /// <summary>
        /// If acct is person type, the resulting collection contains its parent accounts.
        /// If account is biz prof, only its primary_parent__v is kept.
        /// Otherwise, an empty collection is returned.
        /// </summary>
        /// <returns></returns>
        public static IList<MAccount> GetCallLocationsForAccount(MAccount acct)
        {
            if (acct != null)
            {
                var accountIds = new HashSet<string>();
                if (acct.ispersonaccount__v)
                {
                    RepoCallReports.LoadParentAccounts(acct.id, accountIds, true);
                    if (acct.IsBussinesProfessional)
                    {
                        //biz prof shouldn't see the parent accounts, intersect to leave only the primary parent
                        accountIds.IntersectWith(new HashSet<string>(){acct.primary_parent__v});
                    }
                    var callLocations = RepoCallReports.LoadAccountDetail(accountIds);
                    callLocations.Sort(MAccount.CompareByFurigana);
                    return callLocations;
                }
            }
            return new List<MAccount>();
        }
    }
}
