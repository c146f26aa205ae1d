/*
 * Builds three restriction strings for an account: the account's restricted products, its
 * segmentations joined with ";;", and the allowed products from the TSF row of the user's first
 * territory for that account.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Service
{
    public class ClmFilterHelpers : IClmFilterHelpers
    {
        public void GetAccountClmRestrictions(string accountId, out string restrictedProducts, out string allowedTsfProducts, out string segments)
        {
            // All three outputs start empty, so when the lookup returns null or something other
            // than an MAccount, the method returns with every output set to an empty string.
            restrictedProducts = string.Empty;
            allowedTsfProducts = string.Empty;
            segments = string.Empty;
            // get account and restricted products
            MAccount account = DataServiceUtils.GetObjectFromId(accountId, "call2__v", null) as MAccount;
            if (account == null)
                return;

            restrictedProducts = account.restricted_products__v;
            segments = string.Join(";;", account.Segmentations);

            // get territories of the account for the user
            string territory = null;
            List<ITerritoryObject> territories = RepoTerritory.GetAccountTerritoriesForUser(accountId, false);
            // Only the first territory is used. With none, territory stays null and is still
            // passed to GetTSFRow.
            if (territories.Count > 0)
                territory = territories[0].Name;

            // get tsf for accountId and territory
            MTSF tsf = RepoTSF.GetTSFRow(territory, accountId);
            // A missing TSF row, or a null allowed_products__v, yields an empty string rather than
            // null.
            allowedTsfProducts = tsf?.allowed_products__v ?? string.Empty;
        }
    }
}
