/*
 * Forwards an explicit opt-in check for an account to EmailValidationWorker, passing the consent
 * type only when one is given.
 */
using System;

namespace SeltaVo.ViewModel.Email
{
    public class EmailValidationAgent: IEmailValidationAgent
    {
        public Boolean IsExplictOptin(SeltaVo.Model.MAccount Account, SeltaVo.Model.MConsentType consentType = null)
        {
            if (consentType != null) {
                return EmailValidationWorker.IsExplictOptin(Account, consentType);
            } else {
                return EmailValidationWorker.IsExplictOptin(Account);
            }
        }
    }
}
