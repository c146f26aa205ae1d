using System;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Answers EmailValidation's opt-in question; a test can hand EmailValidation another agent.
    /// </summary>
    public interface IEmailValidationAgent
    {
        /// <summary>Whether the account has an explicit opt-in (for the consent type, when given).</summary>
        Boolean IsExplictOptin(SeltaVo.Model.MAccount Account, SeltaVo.Model.MConsentType consentType = null);
    }
}
