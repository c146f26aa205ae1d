/*
 * Decides whether an account counts as explicitly opted in for CLM. It checks the account's own
 * opt type first, then the consent type of the consent header currently selected in the email
 * validation worker, and last a multichannel setting. Every path that doesn't return false ends in
 * true.
 */
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.ViewModel.CLM
{
    internal class CLMConsentHelpers
    {
        public static bool IsExplicitOptin(MAccount Account)
        {
            if (Account.clm_opt_type__v == ObjectDef.Account.CLM_OPT_IN_TYPE_IMPLICIT_V)
            {
                return false;
            }
            // Only an empty opt type falls through to the checks below; any other non-implicit
            // value yields true. A missing header or consent type also leaves the result true.
            if (string.IsNullOrEmpty(Account.clm_opt_type__v))
            {
                var selectedHeader = EmailValidationWorker.SelectedConsentHeader;
                if (selectedHeader != null)
                {
                    var clmConsentType = ApprovedEmailUtils.getCLMConsentType(selectedHeader);
                    if (clmConsentType != null)
                    {
                        if (clmConsentType.default_consent_type__v == ConsentTypeValues.IMPLICIT)
                        {
                            return false;
                        }
                        if (string.IsNullOrEmpty(clmConsentType.default_consent_type__v))
                        {
                            // The setting is read only when both the account and the consent type
                            // leave the choice open. It defaults to false, so an absent setting
                            // makes the account implicit.
                            bool clmExplicitOptIn = TortenexSettings.GetBooleanWithDefault("clm_explicit_opt_in__v", false, "multichannel_settings__v", null);

                            if (!clmExplicitOptIn)
                            {
                                return false;
                            }
                        }
                    }
                }

            }
            return true;
        }
    }
}
