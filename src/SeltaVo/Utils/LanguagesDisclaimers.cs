using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using static Tortenex.CrmDesktop.Common.Features.StringExtensions;

namespace SeltaVo.Utils;

/// <summary>
/// Picks the disclaimer or consent signature pages for one account and signature page type. All
/// lookups run in the constructor, so an instance reflects the data at the time it was built.
/// </summary>
public class LanguagesDisclaimers
{
    private GetUserInfoResult _userInfo;

    private MAccount _acct;
    private string _signaturePageType;

    private static IMetadataProvider MetadataProvider
        => ServiceLocator.Current.GetInstance<IMetadataProvider>();

    private readonly IMetadataProvider _metadataProvider =
        ServiceLocator.Current.GetInstance<IMetadataProvider>();

    private List<MSignaturePage> _DisclaimerPages = new(),
                                                         _ConsentPages    = new();

    /// <summary>
    /// Country codes from the login user's vcountry or country
    /// </summary>
    private HashSet<string> _validUserVCountryCodes = new();

    /// <summary>
    /// The order matters: the account and the signature pages are loaded first, and the user's
    /// country codes are filled afterwards. The country codes stay empty when there is no login
    /// user or when the vcountry__v object is not described.
    /// </summary>
    public LanguagesDisclaimers(
        string                 acctId,
        SignaturePageTypes     signaturePageType,
        bool                   forceUseVCountry = false)
    {
        _signaturePageType = signaturePageType.ToString();

        _userInfo = _metadataProvider.GetUserInfo();

        GetAcctInfo(acctId);
        GetSignaturePageInfo();

        // Fill _validUserVCountryCodes with the appropriate values
        if (MUser.LoginUser is not null && _metadataProvider.GetDescribeObjectResult("vcountry__v") is not null)
        {
            // Use the user's country for the signature pages in SignaturePagesUsingRegularCountry
            // Use the user's vcountry for other signature pages
            if ( SignaturePagesUsingRegularCountry.Contains(signaturePageType) &&
                                                             !forceUseVCountry
               )
            {
                // The user's country code is matched to vcountry ids case-insensitively. Single
                // quotes are doubled because the value is concatenated into the query text. If the
                // query returns null, the set becomes empty.
                if (MUser.LoginUser.country_code__v.IsSomething())
                    _validUserVCountryCodes = DataServiceUtils
                        .GetObjectsByQuery("vcountry__v",
                                           "LOWER(alpha_2_code__v)='" + MUser.LoginUser.country_code__v.ToLower().Replace("'", "''") + "'")
                        ?.Select(vCountry => vCountry.id).ToHashSet() ??
                                              [];
            }
            else if (MUser.LoginUser.vcountry__v.IsSomething())
            {
                // This set has exactly one entry, the user's vcountry id, because vcountry__v is
                // already an id.
                _validUserVCountryCodes = [MUser.LoginUser.vcountry__v];
            }
        }
    }

    /// <param name="forceDisclaimerUse">When true, always return disclaimers and do not return consents when there are no disclaimers. Default is false.</param>
    private List<MSignaturePage> GetSignaturePagesForCountry(bool forceDisclaimerUse = false)
    {
        List<MSignaturePage> signaturePages;

        // With forceDisclaimerUse, an empty disclaimer list stays empty; consents are never used
        // instead. Otherwise consents are used only when there are no disclaimers at all.
        if (forceDisclaimerUse)
        {
            signaturePages = _DisclaimerPages;
        }
        else
        {
            signaturePages =
                _DisclaimerPages.Count > 0
                    ? _DisclaimerPages
                    : _ConsentPages;
        }

        return GetPagesAfterFiltering(signaturePages);


        // Fallback order: the account's vcountry, then any of the user's country codes, then pages
        // with no country. The first tier with any match wins, and each result is sorted by
        // TranslatedLabel. A page whose country is set but matches neither the account nor the
        // user is never returned.
        List<MSignaturePage> GetPagesAfterFiltering(List<MSignaturePage> signaturePages)
        {
            // First look for disclaimers or consents with account's country code
            List<MSignaturePage> signaturePagesForCountry
                = signaturePages
                  .Where(x =>
                             _acct is not null &&
                             x.disclaimer_country__v == _acct.vcountry__v &&
                             _acct.vcountry__v.IsSomething()).OrderBy(x => x.TranslatedLabel).ToList();

            if (signaturePagesForCountry.Count > 0)
            {
                return signaturePagesForCountry;
            }

            // No disclaimers or consents with account's country code
            // Look for records with user's vcountries or country codes
            if (_validUserVCountryCodes.Count > 0)
            {
                signaturePagesForCountry
                    =
                    signaturePages
                        .Where(x =>
                                   _validUserVCountryCodes.Contains(x.disclaimer_country__v))
                        .OrderBy(x => x.TranslatedLabel).ToList();

                if (signaturePagesForCountry.Count > 0)
                {
                    return signaturePagesForCountry;
                }
            }

            // Still no disclaimers or consents with user's or account's countries
            // Look for records with no country
            return
                signaturePages.Where(x => string.IsNullOrEmpty(x.disclaimer_country__v))
                              .OrderBy(x => x.TranslatedLabel).ToList();
        }
    }

    /// <summary>
    /// Prefers the first page whose language matches the user's language. If none matches, it
    /// returns the first page's language, which may itself be empty. If there are no pages, it
    /// returns an empty string.
    /// </summary>
    public string GetDefaultDisclaimerLanguage()
    {
        List<MSignaturePage> disclaimerPagesForCountry = GetSignaturePagesForCountry();

        // First try looking for a disclaimer page that matches the user's language exactly
        MSignaturePage? mSignaturePage =
            disclaimerPagesForCountry.FirstOrDefault(x => !string.IsNullOrEmpty(x.language__v) && LanguageCodeHelpers.DoesLanguagePicklistValueMatchUserLanguage(x.language__v, _userInfo.userLanguage));

        if (mSignaturePage is null)
        {
            return disclaimerPagesForCountry.Count > 0
                       ? disclaimerPagesForCountry[0].language__v
                       : string.Empty;
        }

        return mSignaturePage.language__v;
    }

    /// <summary>
    /// Null arguments become empty strings, so the equality checks below never compare against
    /// null.
    /// </summary>
    public string GetConsentByCountryAndLanguage(string vcountry, string language)
    {
        vcountry ??= string.Empty;
        language ??= string.Empty;

        // Fallback order: an exact country and language match, then the language with no country,
        // then the language for any country. An empty vcountry skips the first step. An empty
        // language only passes the second step, and only when both language and country are empty
        // on the page.
        MSignaturePage? mSignaturePage =
            _ConsentPages.FirstOrDefault(x =>
                                             x.language__v == language &&
                                             x.disclaimer_country__v == vcountry && vcountry.IsSomething());
        if (mSignaturePage is not null)
        {
            return mSignaturePage.disclaimer_text__v;
        }

        mSignaturePage
            =
            _ConsentPages.FirstOrDefault(x => x.language__v == language && !x.disclaimer_country__v.IsSomething());
        if (mSignaturePage is not null)
        {
            return mSignaturePage.disclaimer_text__v;
        }

        mSignaturePage =
            _ConsentPages.FirstOrDefault(x => x.language__v == language && language.IsSomething());
        return mSignaturePage is null ? string.Empty : mSignaturePage.disclaimer_text__v;
    }

    /// <summary>
    /// Returns the disclaimer text for the language, never a consent.
    /// </summary>
    public string GetDisclaimerByLanguage(string language)
    {
        // Country filtering is applied, but disclaimers are forced. When there are no disclaimers,
        // the result is an empty string, never a consent.
        MSignaturePage? mSignaturePage =
            GetSignaturePagesForCountry(true).FirstOrDefault(x => x.language__v == language);
        return mSignaturePage is null ? string.Empty : mSignaturePage.disclaimer_text__v;
    }

    /// <summary>
    /// Returns the consent text for the language, falling back to the user's language.
    /// </summary>
    public string GetConsentByLanguage(string language)
    {
        // First look for exact match on language
        MSignaturePage? mConsent = _ConsentPages.FirstOrDefault(x => x.language__v == language);
        // The fallback to the user's language ignores country entirely.
        if (mConsent is null)
        {
            // Then match user's language if the first failed
            mConsent = _ConsentPages.FirstOrDefault(x => x.language__v == _userInfo.userLanguage);
        }

        return mConsent is null ? string.Empty : mConsent.disclaimer_text__v;
    }

    public List<SignaturePageLanguage> GetLanguages()
    {
        List<SignaturePageLanguage> languages = [];

        // Even though this list appears to be attempting to return a distinct list of languages.
        // It is actually returning SignaturePageLanguage wrapping objects. So if this returned distinct languages then it would only return one signature page language.
        // But since they are always distinct because they contain MSignaturePage objects then there is a bunch of duplicate data returned in the list.
        List<MSignaturePage> distinctLanguages = GetSignaturePagesForCountry()
                                                 .Where(x => !string.IsNullOrEmpty(x.language__v))
                                                 .ToList();

        foreach (MSignaturePage sp in distinctLanguages)
        {
            languages.Add(new SignaturePageLanguage(sp));
        }

        return languages;
    }

    private void GetAcctInfo(string acctId)
    {
        if (string.IsNullOrEmpty(acctId))
        {
            return;
        }

        // Account Country
        _acct = DataServiceUtils.GetObjectFromId("account__v", acctId,
                                                 new List<string> { "vcountry__v", "language__v" }) as MAccount ??
                new MAccount
                {
                    vcountry__v  = string.Empty,
                    language__v = string.Empty
                };
    }

    /// <summary>
    /// Returns without loading anything when the signature_page__v object is not described. In that
    /// case both page lists stay empty.
    /// </summary>
    private void GetSignaturePageInfo()
    {
        if (string.IsNullOrEmpty(_signaturePageType) || !IsSignaturePageActive())
        {
            return;
        }

        // Query the appropriate signature pages
        string whereClause
            = $"signature_page__v = '{_signaturePageType}' "
              + $"and active__v = 'true' "
              + $"and IsDeleted = 'false' "
              + $"and status__v = 'active__v'";

        // Only these fields are fetched, so other MSignaturePage members are not filled by this
        // query.
        HashSet<string> fields
            = new()
        {
            "disclaimer_text__v",
            "disclaimer_country__v",
            "language__v",
            "signature_page__v",
            "object_type__v",
            "status__v",
            "active__v"
        };

        List<MSignaturePage> signaturePages
            = DataServiceUtils.GetObjectsByQuery("signature_page__v", fields, whereClause)
                              .Cast<MSignaturePage>()
                              .OrderBy(x => x.TranslatedLabel)
                              .ToList();


        // Get record type  for "Disclaimer"
        ObjectType? disclaimerRecType = _metadataProvider
            .GetObjectTypeByApiName("disclaimer__v", "signature_page__v");
        // A page type that has no record type leaves its list empty.
        if (null != disclaimerRecType)
        {
            _DisclaimerPages = signaturePages.Where(x => x.object_type__v == disclaimerRecType.Id).ToList();
        }

        // Get the record type for "Consent"
        ObjectType? consentRecType
            = _metadataProvider.GetObjectTypeByApiName("consent__v", "signature_page__v");
        if (null != consentRecType)
        {
            _ConsentPages = signaturePages.Where(x => x.object_type__v == consentRecType.Id).ToList();
        }
    }

    public static bool IsSignaturePageActive()
    {
        var spObjType = MetadataProvider.GetDescribeObjectResult("signature_page__v");
        return spObjType is not null;
    }

    /// <summary>
    /// These page types match pages by the user's country code. Every other type uses the user's
    /// vcountry, unless forceUseVCountry is set.
    /// </summary>
    private static readonly IReadOnlySet<SignaturePageTypes> SignaturePagesUsingRegularCountry = new HashSet<SignaturePageTypes>
    {
        SignaturePageTypes.call_sample__v,
        SignaturePageTypes.call_detail__v,
        SignaturePageTypes.call_acknowledgement__v,
        SignaturePageTypes.sample_consent__v,
        SignaturePageTypes.content_acknowledgement__v,
        SignaturePageTypes.medical_inquiry__v,
    };
}

public class SignaturePageLanguage
{
    private MSignaturePage _sp;

    private string _lang;

    public SignaturePageLanguage(MSignaturePage sp)
    {
        _sp = sp;
        // Pages with no language get an empty label.
        _lang = string.IsNullOrEmpty(sp.language__v)
                    ? string.Empty
                    : LanguageCodeHelpers.CodeNameToLanguage
                    ("signature_page__v", _sp.object_type__v, sp.language__v);
    }

    public string LanguageCode
    {
        get => _sp.language__v;
    }

    public string DisclaimerCountryCode
    {
        get => _sp.disclaimer_country__v;
    }


    public string Label
    {
        get => _lang;
    }

    public override string ToString()
    {
        return Label;
    }
}
