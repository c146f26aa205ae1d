using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Worker that handles email validation operations for email control mediator.
    /// </summary>
    public class EmailValidationWorker
    {
        /// <summary>
        /// Gets or sets the selected consent header from the UI
        /// </summary>
        public static MConsentHeader SelectedConsentHeader { get; set; }

        /// <summary>
        /// Checks if an account has an explicit opt-in. Uses user-selected consent header if available.
        /// </summary>
        /// <param name="Account">The account to check opt-in status for.</param>
        /// <returns>True if explicit opt-in applies; false if implicit opt-in applies.</returns>
        public static bool IsExplictOptin(MAccount Account)
        {
            // A header the user picked in the UI takes precedence for every account, because
            // SelectedConsentHeader is static and shared; the account's default header is used
            // only when none is picked.
            MConsentHeader consentHeader = SelectedConsentHeader ?? ApprovedEmailUtils.getDefaultConsentHeader(Account);
            MConsentType consentType = null;

            // With no header, consentType stays null, and the overload below then treats the
            // account as needing explicit opt-in under consent mode.
            if (consentHeader != null)
            {
                consentType = ApprovedEmailUtils.getAEConsentType(consentHeader);
            }
            
            // The account must not be null, because the overload reads its opt type before
            // anything else.
            return IsExplictOptin(Account, consentType);
        }

        /// <summary>
        /// Checks if an account has an explicit opt-in based on consent mode setting.
        /// </summary>
        /// <param name="Account">The account to check opt-in status for.</param>
        /// <param name="consentType">The consent type to use when in consent mode. If null and in consent mode, explicit opt-in applies.</param>
        /// <returns>True if explicit opt-in applies; false if implicit opt-in applies.</returns>
        public static bool IsExplictOptin(MAccount Account, MConsentType consentType)
        {
            // If account has implicit opt-in type, return false
            if (Account.approved_email_opt_type__v == "implicit_opt_in__v")
            {
                // An implicit opt type on the account decides the result before any setting or
                // consent type is read.
                return false;
            }
            
            // Check consent mode setting
            var consentMode = TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v", null, null, 0, "approved_email_settings__v");
            
            // No opt-in type on the account, check the settings
            if (string.IsNullOrEmpty(Account.approved_email_opt_type__v))
            {
                // Mode 0, which is also the default when the setting is absent, relies only on the
                // global flag, and that flag defaults to requiring explicit opt-in.
                if (consentMode == 0)
                {
                    // Configuration Mode (Consent Mode = 0)
                    // Check global setting: multichannel_explicit_opt_in__v
                    // Default is true (explicit opt-in required)
                    bool explicitOptInRequired = TortenexSettings.GetBooleanWithDefault(
                        "multichannel_explicit_opt_in__v",
                        true,  // Default: explicit opt-in required
                        "approved_email_settings__v"
                    );

                    // Any other opt type value on the account skips these checks and ends at the
                    // final return true.
                    if (!explicitOptInRequired)
                    {
                        // Global setting says explicit opt-in not required
                        return false;
                    }
                }
                else if (consentType != null)
                {
                    // Consent mode: check consent type implicit opt-in 
                    if (consentType.default_consent_type__v == "implicit__v")
                    {
                        // Consent type uses implicit opt-in
                        return false;
                    }
                    else if (string.IsNullOrEmpty(consentType.default_consent_type__v))
                    {
                        // Consent type not defined. Check global setting to determine if explicit opt-in is required
                        bool explicitOptInRequired = TortenexSettings.GetBooleanWithDefault(
                            "multichannel_explicit_opt_in__v",
                            true,  // Default: explicit opt-in required
                            "approved_email_settings__v"
                        );
                        
                        // A consent type whose value is neither "implicit__v" nor empty, or a null
                        // consent type in consent mode, also ends at return true.
                        if (!explicitOptInRequired)
                        {
                            // Global setting says explicit opt-in not required
                            return false;
                        }
                    }
                }
            }
            
            // Account has explicit opt-in or needs one
            return true;
        }

    }
}
