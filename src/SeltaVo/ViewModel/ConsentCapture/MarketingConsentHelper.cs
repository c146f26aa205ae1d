using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.ITkm;
using Tortenex.CrmDesktop.Common.Interfaces.ITkm.TKM21;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.ConsentCapture
{
    /// <summary>
    /// The approved-email check compares the record's restriction with the consent type's
    /// restriction so that new multichannel consent records stay consistent with it.
    /// </summary>
    internal static class MarketingConsentHelper
    {
        // We rely on MconsentType (vConsentType) and VConsentType to determine if type is marketing as an approved email type.
        // However, the child pages still defines consent_restricted_to for legacy reason, and there was a fix to update
        // MConsent  if the fields is not null.
        // When creating MultiChannelConsent record for approved email, we need the consent_restricted_to of the record to be consistent.

        private static readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        internal static bool MatchesRestriction(MMultiChannelConsent multiChannelConsent, VMConsentType vMConsentType)
        {
            // Missing inputs never match.
            if (multiChannelConsent == null || vMConsentType == null || vMConsentType.ConsentType == null)
            {
                return false;
            }

            // Those operations which doesn't law on vConsentType usually don't need this check.
            if (!vMConsentType.IsApprovedEmailType)
            {
                return true;
            }

            // A field restriction also accepts records with no restriction, a marketing
            // restriction needs an exact match, and any other type value accepts only unrestricted
            // records.
            switch (vMConsentType.ConsentType.consent_restricted_to__v)
            {
                case "field__v":
                    return multiChannelConsent.consent_restricted_to__v == "field__v" || string.IsNullOrEmpty(multiChannelConsent.consent_restricted_to__v);
                case "marketing__v":
                    return multiChannelConsent.consent_restricted_to__v == "marketing__v";
                default:
                    return string.IsNullOrEmpty(multiChannelConsent.consent_restricted_to__v);
            }
        }
    }
}
