using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.StakeholderNavigator {
    /// <summary>
    /// Creates, updates and removes the key stakeholder records of an account plan, and resolves the
    /// record and role the key stakeholder dialog starts from.
    /// </summary>
    public interface ISNKeyStakeholderService {
        KeyStakeholderResult Create(string planId, string accountId, Dictionary<string, object> fieldData);

        KeyStakeholderResult Update(MKeyStakeholder keyStakeholder, Dictionary<string, object> fieldData);

        KeyStakeholderResult DeleteAll(string planId, string accountId);

        /// <summary>The most recent key stakeholder record of the account in the plan.</summary>
        MKeyStakeholder ResolveMostRecent(string planId, string accountId);

        /// <summary>The role a new key stakeholder record gets by default.</summary>
        string ResolveDefaultRole(string rootAccountId, string accountId, string objectType);
    }
}
