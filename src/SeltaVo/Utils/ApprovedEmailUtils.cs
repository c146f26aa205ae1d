/*
 * Static helpers for the approved-email feature. They read settings through TortenexSettings and
 * object, field and permission metadata through an IMetadataProvider taken from the service
 * locator, and use these to decide whether sending, opt-in, consent capture and each entry point
 * are available. They query local records through DataServiceFactory to resolve consent headers,
 * consent types, templates and multichannel consent. Other helpers build navigation parameters and
 * full-window popups for the email and consent screens, and build and clean up restricted-word
 * regexes. The consent lookups call each other in a fixed chain: IsProductMode and
 * getAEConsentType call getDefaultConsentHeader, which calls getConsentHeaderByCountry. The only
 * settable shared state is ApprovedEmailPageObject, which NotifyUser and the recipient refresh
 * read.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Email;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Account;
using SeltaVo.View.Metadata.Address;
using SeltaVo.ViewModel.ConsentCapture;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using Windows.UI;

namespace SeltaVo.Utils;

/// <summary>
/// Every member is static. ApprovedEmailPageObject is the only member with a setter, so every other
/// result depends only on its arguments, settings, metadata and the local data it queries.
/// </summary>
public class ApprovedEmailUtils
{
		/// <summary>
		/// Holds int.MaxValue, so any int count compared against this bound never exceeds it.
		/// </summary>
		public static readonly int MaxNumberEmailClients = int.MaxValue;
		/// <summary>
		/// These string values are the keys of the dictionary that NavigateToApprovedEmailPage
		/// hands to the view model builder. Whatever reads that dictionary finds entries only by
		/// these exact values, so changing a value changes the key.
		/// </summary>
		public static readonly string EmailRecipientsParam = "ApprovedEmailRecipients";
    public static readonly string EmailBackState = "ApprovedEmailBackState";
    public static readonly string EmailSelectedTemplateParam = "ApprovedEmailSelectedTemplate";
    public static readonly string EmailSelectedFragmentParam = "ApprovedEmailSelectedFragments";
    public static readonly string EmailPreSelectedProductsParam = "ApprovedEmailPreSelectedProdcuts";
    public static readonly string EmailEntryModule = "ApprovedEmailEntryModule";
    public static readonly string EmailMultTemplateParam = "ApprovedEmailMultipleTemplates";
    public static readonly string SavedEmailSummaryParam = "SavedEmailSummaryParam";
    public static readonly string EmailClmRecipientsParam = "ApprovedEmailClmRecipients";
    public static readonly string EmailClmPresentationsParam = "ApprovedEmailClmPresentations";
    public static readonly string EmailClmCallParam = "ApprovedEmailClmCall";
    // Present (true) when the email is created to share a record (an account's email field link).
    public static readonly string EmailCreateForSharingParam = "ApprovedEmailCreateForSharing";

    /// <summary>
    /// Maps entry points to the tokens listed in the disabled_approved_email_entrypoints__v
    /// setting. IsEntryPointAllowed treats an entry point that is missing from this map as allowed
    /// without reading the setting; Email, Case and Suggestions are examples of such entry points.
    /// </summary>
    private static Dictionary<ApprovedEmailEntryPoint, string> _entryPointVod = new()
    {
        {ApprovedEmailEntryPoint.NullEmailEntryPoint, "No__EmailEntryPoint__Specified"},
        {ApprovedEmailEntryPoint.MyAccounts, "MyAccounts_vod"},
        {ApprovedEmailEntryPoint.AccountDetail, "Account_vod"},
        {ApprovedEmailEntryPoint.CLM, "CLM_vod"},
        {ApprovedEmailEntryPoint.CALL, "Call_vod"},
        {ApprovedEmailEntryPoint.MedicalInquiry, "Medical_Inquiry_vod"},
        {ApprovedEmailEntryPoint.RemoteMeeting, "RemoteMeeting_vod"},
        {ApprovedEmailEntryPoint.EventManagement, "EventManagement_vod"},
        {ApprovedEmailEntryPoint.MedicalEvent, "Medical_Event_vod"},
        {ApprovedEmailEntryPoint.MyInsights, "MyInsights_vod"},
        {ApprovedEmailEntryPoint.MSTeams, "Microsoft_Teams_Meeting_Invite_vod"}
    };

    /// <summary>
    /// The provider is resolved from the service locator on every access and is not cached, so the
    /// locator must be set up before any method here runs.
    /// </summary>
    private static IMetadataProvider MetadataProvider 
	{ 
		get => ServiceLocator.Current.GetInstance<IMetadataProvider>();
	}

		/// <summary>
		/// Reads enable_drafts_folder__v from the approved email settings and uses 0 when it is
		/// absent. Any nonzero value, such as 1 or -1, makes drafts available, and 0 disables them.
		/// </summary>
		public static bool CheckSaveAsDraftAvailability()
    {
        var enableDrafts = TortenexSettings.GetIntegerWithDefault(
            "enable_drafts_folder__v", 
            null, 
            null, 
            0,
            sObjectName: "approved_email_settings__v"
        );

        var result = false;
        if (enableDrafts != 0)
        {
            result = true;
        }                            
            
        return result;
    }

    /// <summary>
    /// True only when all of the following hold: the user is not an approved email admin, no test
    /// address is configured, the channel_metrics__v object exists with its account__v,
    /// channel_value__v and email_delivery_error__v fields, and an email__v record type id is
    /// found. The &amp;&amp; chain stops at the first false, so the admin check runs first, and it
    /// costs a user record lookup.
    /// </summary>
    public static bool AreChannelMetricsEnabled()
    {
        var sendAsUserIsEnabled = TortenexSettings.GetSetting(
            "approved_email_test_address__v", 
            sObjectName: "approved_email_settings__v"
        );

        return !IsUserApprovedEmailAdmin() &&
                string.IsNullOrEmpty(sendAsUserIsEnabled) &&
                MetadataProvider.GetDescribeObjectResult("channel_metrics__v")!=null &&
                MetadataProvider.GetObjectField("account__v", "channel_metrics__v") != null &&
                MetadataProvider.GetObjectField("channel_value__v", "channel_metrics__v") != null &&
                MetadataProvider.GetObjectField("email_delivery_error__v", "channel_metrics__v") != null &&
                !string.IsNullOrEmpty(MetadataProvider.GetObjectTypeIdByApi("email__v", "channel_metrics__v"));
    }

    /// <summary>
    /// Product level is the default. Only when approved_email_consent_mode__v equals 1 is the
    /// default consent header loaded, and only a header whose consent level is content_type__v
    /// switches the result to content level. For example, mode 0 returns true without a query, mode
    /// 1 with no header returns true, and mode 1 with a content_type__v header returns false.
    /// </summary>
    public static bool IsProductMode(MAccount Account)
    {
        var isProductMode = true; //Default is product level
        if (TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v",
                sObjectName: "approved_email_settings__v") == 1)
        {
            var cH = getDefaultConsentHeader(Account);
            if (cH != null && cH.approved_email_consent_level__v == "content_type__v")
                isProductMode = false;
        }

        return isProductMode;
    }

    /// <summary>
    /// Builds one initialized page field for fld. It creates a describe page for the model's object
    /// and record type, then walks the layout sections until one holds a field whose object name
    /// and field name match. It returns that field tied to a section of a new page. The result is
    /// null for a null view model, model or field, for a missing layout, or when no section holds
    /// the field.
    /// </summary>
    public static SeltaVo.View.TortenexPageField GetPageFieldInfoWithDCR(ViewModel.VMBase vm, global::Metadata.SeltaVo.Metadata.VaultObject.Field fld)
    {
        if (vm == null)
            return null;
        var SObj = vm.Model;

        if (SObj == null || fld == null)
            return null;

        // The layout is chosen by the model's object name and object_type__v, so the same field
        // can be found on one record type and not on another.
        var DescribeLayout = MetadataProvider.GetDescribeLayout(SObj.SObjName, SObj.object_type__v);
        if (DescribeLayout == null)
            return null;

        var Page = TortenexPageBuilder.CreateTortenexPage(vm, null);
        // Accounts and addresses use their own describe page and section types over
        // DetailSections. Every other object uses the generic config types over the Sections
        // entries that are DescribeLayoutDetailSection.
        if (SObj is MAccount)
        {
            var DescribeAccountPage = new DescribeAccountPage(SObj.SObjName, SObj.object_type__v, DescribeLayout, false);
            if (DescribeAccountPage != null)
                foreach (var layoutSection in DescribeLayout.DetailSections)
                {
                    var describeAccountSection = new DescribeAccountSection(DescribeAccountPage, layoutSection);
                    // FirstOrDefault returns the first field that matches by object and field
                    // name. The is-check that follows then requires the field to be of the
                    // concrete describe type before it is converted.
                    var accountField = (describeAccountSection.PageFields.FirstOrDefault(x => x.ObjectName == SObj.SObjName && x.GetFieldName() == fld.Name));
                    if (accountField is DescribeAccountField)
                    {
                        var tortenexPageField = (accountField as DescribeAccountField).CreateTortenexPageField();
                        var section = describeAccountSection.CreateTortenexSection(Page);
                        // Parent is set and InitPageField then receives the same section, so the
                        // returned field belongs to a section of the page created above.
                        tortenexPageField.Parent = section;
                        tortenexPageField.InitPageField(section);
                        return tortenexPageField;
                    }
                }
        }
        else if (SObj is MAddress)
        {
            var descAddPage = new DescribeAddressPage(SObj.SObjName, SObj.object_type__v, DescribeLayout, false);
            if (descAddPage != null)
                foreach (var layoutSection in DescribeLayout.DetailSections)
                {
                    var descAddSection = new DescribeAddressSection(descAddPage, layoutSection);
                    var addressField =
                        descAddSection.PageFields.FirstOrDefault(x =>
                            x.ObjectName == SObj.SObjName && x.GetFieldName() == fld.Name);
                    if (addressField is DescribeAddressFieldControl)
                    {
                        var tortenexPageField = (addressField as DescribeAddressFieldControl).CreateTortenexPageField();
                        var section = descAddSection.CreateTortenexSection(Page);
                        tortenexPageField.Parent = section;
                        tortenexPageField.InitPageField(section);
                        return tortenexPageField;
                    }
                }
        }
        else
        {
            var describePageConfigBase =
                new DescribePageConfigBase(SObj.SObjName, SObj.object_type__v, DescribeLayout, false);
            if (describePageConfigBase != null)
                foreach (var layoutSection in DescribeLayout.Sections.OfType<global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection>())
                {
                    var describeSectionConfig = new DescribeSectionConfig(describePageConfigBase, layoutSection);
                    var pageConfigField =
                        describeSectionConfig.PageFields.FirstOrDefault(x =>
                            x.ObjectName == SObj.SObjName && x.GetFieldName() == fld.Name);
                    if (pageConfigField is DescribeFieldConfig)
                    {
                        var tortenexPageField = (pageConfigField as DescribeFieldConfig).CreateTortenexPageField();
                        var section = describeSectionConfig.CreateTortenexSection(Page);
                        tortenexPageField.Parent = section;
                        tortenexPageField.InitPageField(section);
                        return tortenexPageField;
                    }
                }
        }

        return null;
    }

    /// <summary>
    /// Chooses a consent header in three steps: the account's own country, then the login user's
    /// country, then the header with no country. For example, if the account's country has no
    /// matching header but the user's country has one, the user's country header is returned. The
    /// account must not be null, because its vcountry__v is read directly.
    /// </summary>
    public static MConsentHeader getDefaultConsentHeader(MAccount Account)
    {
        string vcountryId = string.Empty;

        // The user's country is looked up only when the user has one and the vcountry__v object
        // exists. The lookup runs before the account step, so it costs a query even when the
        // account's own country produces the header.
        if (!string.IsNullOrEmpty(MUser.LoginUser?.vcountry__v) &&
            MetadataProvider.GetDescribeObjectResult("vcountry__v") != null)
        {
            var vCountryQueryResult = DataServiceUtils.GetObjectsByQuery("vcountry__v", "id='" + MUser.LoginUser.vcountry__v + "'");
            // An id with no matching row leaves vcountryId empty, and the user-country step is
            // then skipped.
            vcountryId = vCountryQueryResult.Count > 0 ? vCountryQueryResult[0].id : string.Empty;
        }

        MConsentHeader consentHeader = null;
        if (!string.IsNullOrEmpty(Account.vcountry__v))
        {
            consentHeader = getConsentHeaderByCountry(Account.vcountry__v);
            if (consentHeader != null)
                return consentHeader;
        }

        if (!string.IsNullOrEmpty(vcountryId))
        {
            consentHeader = getConsentHeaderByCountry(vcountryId);
            if (consentHeader != null)
                return consentHeader;
        }

        // An empty country makes getConsentHeaderByCountry pick the header whose country__v is
        // empty.
        return getConsentHeaderByCountry(string.Empty);
    }

    public static MConsentType getAEConsentType(MAccount Account)
    {
        return getAEConsentType(getDefaultConsentHeader(Account));
    }

    /// <summary>
    /// Loads the consent types of the available approved_email__v record type under the given
    /// header and sorts them newest first by created date. It prefers the newest type restricted to
    /// field__v, then the newest type with no restriction. A type restricted to any other value is
    /// never returned. A null header or a missing record type gives null.
    /// </summary>
    public static MConsentType getAEConsentType(MConsentHeader defaultHeader)
    {
        MConsentType consentType = null;
        if (defaultHeader != null)
        {
            var recordTypeId = MetadataProvider.GetObjectTypeIdByApi("approved_email__v", "consent_type__v",
                ObjectTypeFilter.OnlyAvailable);
            if (recordTypeId != null)
            {
                var ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "consent_type__v";
                var fields = new HashSet<string>();
                fields.UnionWith(MetadataProvider.GetObjectFields("consent_type__v").Select(x => x.Name));
                ds.SelectFields = fields;
                ds.WhereClause =
                    $"object_type__v = '{recordTypeId}' AND consent_header__v = '{defaultHeader.id}'";
                ds.Execute();

                // Sorting happens in memory, so the FirstOrDefault calls below pick the most
                // recently created match.
                var consentTypes = ds.GetSObjects().Cast<MConsentType>().OrderByDescending(x => x.created_date__v).ToList();

                // The field__v check comes first, so a field-restricted type wins over a newer
                // unrestricted one.
                consentType =
                    consentTypes.FirstOrDefault(x => x.consent_restricted_to__v == "field__v");
                if (consentType == null)
                    consentType = consentTypes.FirstOrDefault(x =>
                        string.IsNullOrEmpty(x.consent_restricted_to__v));
            }
        }

        return consentType;
    }

    /// <summary>
    /// Uses the same query as getAEConsentType but for the clm__v record type, with no ordering and
    /// no restriction filter, so it returns whichever matching record the data service yields
    /// first.
    /// </summary>
    public static MConsentType getCLMConsentType(MConsentHeader defaultHeader)
    {
        MConsentType consentType = null;
        if (defaultHeader != null)
        {
            var recordTypeId = MetadataProvider.GetObjectTypeIdByApi("clm__v", "consent_type__v",
                ObjectTypeFilter.OnlyAvailable);
            if (recordTypeId != null)
            {
                var ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "consent_type__v";
                var fields = new HashSet<string>();
                fields.UnionWith(MetadataProvider.GetObjectFields("consent_type__v").Select(x => x.Name));
                ds.SelectFields = fields;
                ds.WhereClause =
                    $"object_type__v = '{recordTypeId}' AND consent_header__v = '{defaultHeader.id}'";
                ds.Execute();
                consentType = ds.GetSObjects().Cast<MConsentType>().FirstOrDefault();
            }
        }

        return consentType;
    }

    /// <summary>
    /// Loads consent headers of every consent_header__v record type, ordered by created date
    /// ascending, so the oldest header for a country wins. Consent admins also see staged headers,
    /// while other users see only active ones. A login user must be present, because
    /// consent_admin__v is read without a null check.
    /// </summary>
    private static MConsentHeader getConsentHeaderByCountry(string country)
    {
        var consentRecordTypes =
            MetadataProvider.GetObjectTypes("consent_header__v").Select(x => x.Id);

        var consentHeaders = DataServiceFactory.GetInstance();
        consentHeaders.ObjectName = "consent_header__v";
        var fields = new HashSet<string>();
        // Every described field name is selected, so the returned headers carry all fields,
        // including country__v, which the country filters below read.
        fields.UnionWith(MetadataProvider.GetObjectFields("consent_header__v").Select(x=>x.Name));
        consentHeaders.SelectFields = fields;

        consentHeaders.WhereClause =
            $"object_type__v in {StringUtils.ToCommaSeperated(consentRecordTypes)}";

        if (MUser.LoginUser.consent_admin__v)
            consentHeaders.WhereClause +=
                " AND (consent_header_status__v = 'staged__v' OR consent_header_status__v = 'active__v')";
        else consentHeaders.WhereClause += " AND consent_header_status__v = 'active__v'";
        consentHeaders.OrderByClause = "Order by created_date__v";

        consentHeaders.Execute();

        // The country filtering happens in memory after the query: an empty argument matches only
        // headers with an empty country__v, and any other value must be equal exactly.
        if (string.IsNullOrEmpty(country))
            return consentHeaders.GetSObjects().Cast<MConsentHeader>()
                .FirstOrDefault(x => string.IsNullOrEmpty(x.country__v));

        return consentHeaders.GetSObjects().Cast<MConsentHeader>()
            .FirstOrDefault(x => x.country__v == country);
    }

    /// <summary>
    /// Decides whether an email may be started from an entry point. An entry point that is missing
    /// from the map is allowed at once. MedicalEvent also needs at least one template, which
    /// HasTemplatesForEntryPoint checks with a database count. Any other entry point is then
    /// checked against the disabled list setting, and an empty setting allows everything.
    /// </summary>
    public static bool IsEntryPointAllowed(ApprovedEmailEntryPoint entryPoint)
    {
        if (!_entryPointVod.ContainsKey(entryPoint))
            return true;

		if (entryPoint == ApprovedEmailEntryPoint.MedicalEvent &&
				!ApprovedEmailUtils.HasTemplatesForEntryPoint(new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.MedicalEvent, null, null, true, null)))
			return false;

		var disabledEntryPoints =
            TortenexSettings.GetSetting("disabled_approved_email_entrypoints__v",
                sObjectName: "approved_email_settings__v");
        if (string.IsNullOrEmpty(disabledEntryPoints))
            return true;
        string sep = ";;";
        // Both the trimmed setting and the token get a trailing ";;", so the last entry in the
        // list can match too. For example, the setting "CLM_vod;;Call_vod" becomes
        // "CLM_vod;;Call_vod;;": CALL looks for "Call_vod;;" and is rejected, while MyAccounts
        // looks for "MyAccounts_vod;;" and is allowed.
        var entryPointString = _entryPointVod[entryPoint] + sep;

        if ((disabledEntryPoints.Trim() + sep).Contains(entryPointString))
            return false;
        return true;
    }

    /// <summary>
    /// Sending needs create and update rights on sent_email__v, and both approved_document__v and
    /// multichannel_consent__v must be described. The checks run in that order and stop at the
    /// first failure.
    /// </summary>
    public static bool IsAbleToSendEmail()
    {
        if (!HasSendEmailFLS()) return false;
        var approvedDocumentExists = MetadataProvider.GetDescribeObjectResult("approved_document__v") != null;
        if (!approvedDocumentExists) return false;
        var multiChannConsentExists = MetadataProvider.GetDescribeObjectResult("multichannel_consent__v") != null;
        if (!multiChannConsentExists) return false;

        return true;
    }
    
    /// <summary>
    /// Consent mode value 1 means consent capture. IsEmailOptInEnabledInEmailSetting is its exact
    /// negation, so any other value, including the default, means opt-in mode.
    /// </summary>
    public static bool IsConsentCaptureEnabledInEmailSetting()
    {
        return TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v",
                sObjectName: "approved_email_settings__v") ==
               1;
    }

    public static bool IsEmailOptInEnabledInEmailSetting()
    {
        return !(TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v",
            sObjectName: "approved_email_settings__v") == 1);
    }

    /// <summary>
    /// Needs create and update rights on multichannel consent and a consent mode other than 1, so a
    /// user with full rights still cannot opt in or out while consent capture is on.
    /// </summary>
    public static bool IsAbleToOptInOut()
    {
        var emailOption = TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v",
            sObjectName: "approved_email_settings__v");

        var result = HasMCConsentUpdateFLS() && emailOption !=1;

        return result;
    }

    public static bool HasMCConsentUpdateFLS()
    {
        // Both update and create rights are needed, because an opt-in change may edit an existing
        // consent record or add a new one.
        return MetadataProvider.CanUpdate("multichannel_consent__v", true) &&
               MetadataProvider.CanCreate("multichannel_consent__v", true);
    }

    public static bool HasSendEmailFLS()
    {
        if (!MetadataProvider.CanUpdate("sent_email__v", true) || !MetadataProvider.CanCreate("sent_email__v", true))
            return false;
        return true;
    }

    /// <summary>
    /// Opens the approved email page. A null or empty recipient list returns without navigating.
    /// The recipients are always stored, and each optional value is added only when present: a
    /// non-empty template id, non-null lists, a non-null return state, module and summary, and the
    /// sharing flag only when it is true. The builder then creates a sent_email__v view model in
    /// the given state with these parameters, and that view model is passed to the navigation.
    /// </summary>
    private static void NavigateToApprovedEmailPage(IEnumerable<AccountEmailInfo> accounts,
        ApprovedEmailEntryModule entryPointModule,
        string objectId, eObjectState state,
        TortenexNavigationState returnState,
        string selectedTemplateId,
        List<string> selectedFragmentIds,
        List<string> preSelectedProducts,
        List<Tuple<string, List<string>>> multiTemplate,
        MSentEmailRowViewModel mSentEmailRowViewModel = null,
        bool createMailForSharing = false)
    {
        if (accounts == null || !accounts.Any())
            return;

        // ToList copies the sequence into a fixed list, so the page gets a snapshot rather than a
        // deferred query. Each key is added at most once per call, so Add cannot meet a duplicate
        // key.
        var @params = new Dictionary<string, object>
        {
            {EmailRecipientsParam, accounts.ToList()}
        };

        // An empty template id is treated the same as null, and no template key is stored.
        if (!string.IsNullOrEmpty(selectedTemplateId))
        {
            @params.Add(EmailSelectedTemplateParam, selectedTemplateId);
        }
        if (selectedFragmentIds != null)
        {
            @params.Add(EmailSelectedFragmentParam, selectedFragmentIds);
        }

        if (preSelectedProducts != null)
        {
            @params.Add(EmailPreSelectedProductsParam, preSelectedProducts);
        }

        if (multiTemplate != null)
        {
            @params.Add(EmailMultTemplateParam, multiTemplate);
        }

        if (returnState != null)
        {
            @params.Add(EmailBackState, returnState);
        }

        if (entryPointModule != null)
        {
            @params.Add(EmailEntryModule, entryPointModule);
        }

        if(mSentEmailRowViewModel != null)
        {
            @params.Add(SavedEmailSummaryParam,mSentEmailRowViewModel);
        }

        if (createMailForSharing)
        {
            @params.Add(EmailCreateForSharingParam, true);
        }

        var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        var itemViewModel =
            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                objectId, "sent_email__v", string.Empty, state, @params);

        navigationService.Navigate("ApprovedEmailPage", itemViewModel);
    }

    /// <summary>
    /// Starts a new email: the state is Create, there is no object id and no saved summary, and the
    /// sharing flag is passed through.
    /// </summary>
    public static void ToApprovedEmailPage(IEnumerable<AccountEmailInfo> accounts,
        ApprovedEmailEntryModule entryPointModule,
        TortenexNavigationState returnState = null, bool checkOptIn = true, string selectedTemplateId = null, List<string> selectedFragmentIds = null, List<string> preSelectedProducts = null, List<Tuple<string, List<string>>> multiTemplate = null, bool createMailForSharing = false)
    {
        NavigateToApprovedEmailPage(accounts, entryPointModule, null, eObjectState.Create, returnState, selectedTemplateId, selectedFragmentIds, preSelectedProducts, multiTemplate, createMailForSharing: createMailForSharing);
    }

    /// <summary>
    /// Reopens a saved email: the state is Edit, the sent email id is given, and the row view model
    /// is stored under SavedEmailSummaryParam. The sharing flag is left false.
    /// </summary>
    public static void ToEditEmailPage(IEnumerable<AccountEmailInfo> accounts,
        ApprovedEmailEntryModule entryPointModule,
        string sentEmailId,
        MSentEmailRowViewModel mSentEmailRowViewModel,
        TortenexNavigationState returnState = null, bool checkOptIn = true, string selectedTemplateId = null, List<string> selectedFragmentIds = null, List<string> preSelectedProducts = null, List<Tuple<string, List<string>>> multiTemplate = null)
    {
        NavigateToApprovedEmailPage(accounts, entryPointModule, sentEmailId, eObjectState.Edit, returnState, selectedTemplateId, selectedFragmentIds, preSelectedProducts, multiTemplate, mSentEmailRowViewModel);
    }
    
    /// <summary>
    /// Loads the given accounts again from local data, matching either id or mobile_id__v when that
    /// field exists, and skipping deleted rows. The result follows the data service's order, not
    /// the input order, and ids without a row are dropped. An empty or null input returns an empty
    /// list before merging is blocked.
    /// </summary>
    public static List<AccountEmailInfo> AccountToAccountEmailInfo(IEnumerable<MAccount> accts)
    {
        if (accts == null || accts.Count() == 0)
            return new List<AccountEmailInfo>();

        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>()
            .SetMergeStatus(false); //as open any of Integration screen so we should block merging as data will be lost
        // The ?? guards a null result from ToCommaSeperated so the clause is still built from a
        // string.
        var ids = StringUtils.ToCommaSeperated(accts.Select(x => x.id)) ?? string.Empty;

        var DataService = DataServiceFactory.GetInstance();
        DataService.ObjectName = "account__v";
        if (MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            DataService.WhereClause = $"(id in {ids} OR mobile_id__v in {ids}) AND IsDeleted = 'false'";
        else DataService.WhereClause = "id in " + ids + " AND IsDeleted = 'false'";
        // The selected columns are the declared property names of MAccount, read by reflection, so
        // adding a property to that model adds a column to this query. Inherited properties are
        // not included.
        DataService.SelectFields = new HashSet<string>(typeof(MAccount).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
        DataService.Execute();
        var resultList = DataService.GetSObjects().Cast<MAccount>();

        var rtn = new List<AccountEmailInfo>();
        foreach (var item in resultList)
        {
            rtn.Add(new AccountEmailInfo(item));
        }

        return rtn;
    }

    /// <summary>
    /// Loads one account by id, or by mobile_id__v when that field exists, and skips deleted rows.
    /// It returns null for a blank id or when no row matches. Each single quote is doubled so the
    /// id stays inside its string literal, for example a'b becomes a''b. Unlike
    /// AccountToAccountEmailInfo, it leaves the merge status unchanged.
    /// </summary>
    public static AccountEmailInfo AccountIdToAccountEmailInfo(string accountId)
    {
        if (string.IsNullOrWhiteSpace(accountId))
            return null;

        var dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "account__v";
        var hasMobileId = MetadataProvider.DoesFieldExist("account__v", "mobile_id__v");
        var escapedAccountId = accountId.Replace("'", "''");
        dataService.WhereClause =
            hasMobileId ? $"(id = '{escapedAccountId}' OR mobile_id__v = '{escapedAccountId}') AND IsDeleted = 'false'" : $"id = '{escapedAccountId}' AND IsDeleted = 'false'";
        dataService.SelectFields =
            typeof(MAccount).GetTypeInfo().DeclaredProperties.Select(p => p.Name).ToHashSet();
        dataService.Execute();
        var account = dataService.GetSObjects().Cast<MAccount>().FirstOrDefault();

        return account != null ? new AccountEmailInfo(account) : null;
    }

    /// <summary>
    /// Builds a modal popup over the whole window. A black layer at alpha 128 (half opacity) fills
    /// the window, and the opt-in signature control is centered on it at 75% width and 85% height;
    /// a 1600x900 window gives 1200x765. Light dismiss is off, so only the control, which receives
    /// the popup, can close it. A null account gives null.
    /// </summary>
    public static Popup OptInSignaturePopup(MAccount account, bool open = true, EmailInfo selectedEmail = null, bool IsSafeToQueue = true)
    {
        if (account == null)
            return null;

        var popup = new Popup()
        {
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = false,
        };

        Grid pop = new Grid()
        {
            Width = App.Window.Bounds.Width,
            Height = App.Window.Bounds.Height,
            Background = new SolidColorBrush(
                    Color.FromArgb(128, 0, 0, 0)
                    )
        };

        var signature = new OptInSignature(new VMOptInSignature(account, false, selectedEmail, IsSafeToQueue), popup);
        // The sizes come from the window bounds at creation time, so a later resize does not
        // change them.
        signature.Width = App.Window.Bounds.Width * 0.75;
        signature.Height = App.Window.Bounds.Height * 0.85;

        Grid main = new Grid()
        {
            Width = App.Window.Bounds.Width,
            Height = App.Window.Bounds.Height
        };

        // The dim layer is added before the signature so the signature is drawn above it.
        main.Children.Add(pop);
        main.Children.Add(signature);
        signature.HorizontalAlignment = HorizontalAlignment.Center;
        signature.VerticalAlignment = VerticalAlignment.Center;

        popup.Child = main;

        // Auto sync merging is blocked only when the popup opens here. A caller that passes open
        // false gets a closed popup, and the merge status is unchanged.
        if (open)
        {
            popup.IsOpen = true;
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
        }

        return popup;
    }

    /// <summary>
    /// Navigates to VConsentCapture with a new consent capture view model for the account id. The
    /// id is passed on without a check.
    /// </summary>
    public static void ToConsentCapturePage(string accountId, bool IsSafeToQueue = true)
    {
        var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        navigationService.Navigate("VConsentCapture", new VMConsentCapture(accountId, IsSafeToQueue));
    }

    /// <summary>
    /// Shows the manage email addresses control over the whole window, with zero offsets and light
    /// dismiss off, and passes the popup so the control can close it. Unlike OptInSignaturePopup,
    /// it leaves the merge status unchanged. A null account gives null.
    /// </summary>
    public static Popup ManageEmailAddressesPopup(MAccount account, bool open = true, String AttendeeId = null, HashSet<string> consentEmails = null, bool loadFullAccount = true)
    {
        if (account == null)
            return null;

        var popup = new Popup
        {
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = false,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalOffset = 0,
            HorizontalOffset = 0
        };

        var mngEmails = new ManageEmailAddresses(account, popup, AttendeeId, consentEmails, loadFullAccount);
        mngEmails.Width = App.Window.Bounds.Width;
        mngEmails.Height = App.Window.Bounds.Height;

        popup.Child = mngEmails;

        if (open)
        {
            popup.IsOpen = true;
        }

        return popup;
    }

    public static void ViewEmailPopup(VMDoubleOptInDetails vm)
    {
        ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(vm);
    }

    /// <summary>
    /// The message reaches the user only while ApprovedEmailPageObject holds an ApprovedEmailPage.
    /// Otherwise it is dropped with no error.
    /// </summary>
    public static void NotifyUser(string message, string title)
    {
        if (ApprovedEmailPageObject is ApprovedEmailPage)
            (ApprovedEmailPageObject as ApprovedEmailPage).NotifyUser(message, title);
    }

    /// <summary>
    /// Shared state is typed as object, so any value may be stored. The helpers that read it check
    /// its type on each call and do nothing, or return null, unless it is an ApprovedEmailPage.
    /// </summary>
    public static object ApprovedEmailPageObject { get; set; }

    /// <summary>
    /// Returns the page's refresh action for the account, or null when no approved email page is
    /// stored.
    /// </summary>
    public static ActionWithParameters ApprovedEmailRecipientPanel_RefreshActionAfterResolved(string acctId)
    {
        if (!(ApprovedEmailPageObject is ApprovedEmailPage))
            return null;
        return (ApprovedEmailPageObject as ApprovedEmailPage).EmailRecipientPanelRefresh(acctId);
    }

    /// <summary>
    /// Works in two steps. First it collects the object_type__v ids that match the module's
    /// template filter, then it loads the approved documents of those types that still match a
    /// local product and detail group. The result is sorted by template name. Unlike
    /// GetRecordTypeId, the type query here is not limited to approved_document__v.
    /// </summary>
    public static List<EmailTemplateSummary> GetAllEmailTemplates(ApprovedEmailEntryModule module)
    {
        var ds = DataServiceFactory.GetInstance();
        ds.ObjectName = "object_type__v";
        ds.SelectFields = new HashSet<string>() {"id"};
        ds.WhereClause = WhichTemplateVod(module);
        ds.Execute();
        var templateRecordTypes = new List<string>();
        foreach (var x in ds.GetSObjects())
        {
            templateRecordTypes.Add(x.id);
        }

        SearchProductData spd = new SearchProductData(false, false);
        return GetEmailTemplatesFromApprovedDocumentTable(templateRecordTypes, spd).OrderBy(x=>x.TemplateName).ToList();
    }

    /// <summary>
    /// Restricts the template filter to approved_document__v and wraps it in parentheses so the AND
    /// applies to the whole OR list. Only the first matching id is returned, so for the generic
    /// Email entry point the other template record types are ignored. No match gives null.
    /// </summary>
    private static string GetRecordTypeId(ApprovedEmailEntryModule module)
    {
        var ds = DataServiceFactory.GetInstance();
        ds.ObjectName = "object_type__v";
        ds.SelectFields = new HashSet<string>() { "id" };
        ds.WhereClause = "object_name__v = 'approved_document__v' AND (" + WhichTemplateVod(module) + ")";
        ds.Execute();
        return ds.GetSObjects().FirstOrDefault()?.id;
    }

    /// <summary>
    /// False when no template record type is found; otherwise the answer comes from the layout of
    /// that record type for language__v.
    /// </summary>
    public static bool IsLanguageFieldOnPageLayout(ApprovedEmailEntryModule module)
    {
        var recordTypeId = GetRecordTypeId(module);
        if (string.IsNullOrEmpty(recordTypeId)) return false;
        return MetadataProvider.IsFieldOnLayout("approved_document__v", recordTypeId, "language__v");
    }

    /// <summary>
    /// Builds the api_name__v filter for template record types. The generic Email entry point
    /// returns an OR list with no surrounding parentheses, so callers that AND it onto another
    /// condition must wrap it in parentheses, as GetRecordTypeId does.
    /// </summary>
    private static string WhichTemplateVod(ApprovedEmailEntryModule module)
    {
        // A null module, and any entry point not named below, such as AccountDetail or CLM, fall
        // back to email_template__v. For example, MSTeams gives "api_name__v =
        // 'microsoft_teams_meeting_invite__v'".
        string apiName = "email_template__v";
        if (module != null)
        {
            if (module.EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry)
            {
                apiName = "medical_inquiry_template__v";
            }
            else if (module.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting)
            {
                apiName = "remote_meeting__v";
            }
            else if (module.EntryPoint == ApprovedEmailEntryPoint.MSTeams)
            {
                apiName = "microsoft_teams_meeting_invite__v";
            }
            else if (module.EntryPoint == ApprovedEmailEntryPoint.MedicalEvent)
            {
                apiName = "medical_event__v";
            }
            else if (module.EntryPoint == ApprovedEmailEntryPoint.Email)
            {
                return "api_name__v = 'email_template__v' OR api_name__v = 'medical_inquiry_template__v' OR api_name__v = 'remote_meeting__v' OR api_name__v = 'microsoft_teams_meeting_invite__v' OR api_name__v = 'medical_event__v'";
            }
        }

        return $"api_name__v = '{apiName}'";
    }

    /// <summary>
    /// Maps an entry point to the api name of a sent_email__v record type. AccountDetail and
    /// MyAccounts share account__v. Email, NullEmailEntryPoint and any unlisted entry point give
    /// null. These names belong to the sent email and differ from the template names in
    /// WhichTemplateVod; for example, MedicalInquiry maps to medical_inquiry__v here and to
    /// medical_inquiry_template__v there.
    /// </summary>
    public static string GetSendEmailRecordTypeName(ApprovedEmailEntryPoint entryPoint)
    {
        string searchString = null;
        if(entryPoint == ApprovedEmailEntryPoint.AccountDetail ||
            entryPoint == ApprovedEmailEntryPoint.MyAccounts)
            searchString = "account__v";
        else if(entryPoint == ApprovedEmailEntryPoint.CLM)
            searchString = "clm__v";
        else if (entryPoint == ApprovedEmailEntryPoint.CALL)
            searchString = "call__v";
        else if (entryPoint == ApprovedEmailEntryPoint.RemoteMeeting)
            searchString = "remote_meeting__v";
        else if (entryPoint == ApprovedEmailEntryPoint.MSTeams)
                searchString = "microsoft_teams_meeting_invite__v";
        else if (entryPoint == ApprovedEmailEntryPoint.MedicalInquiry)
            searchString = "medical_inquiry__v";
        else if (entryPoint == ApprovedEmailEntryPoint.Case)
            searchString = "case__v";
        else if (entryPoint == ApprovedEmailEntryPoint.Suggestions)
            searchString = "suggestion__v";
        else if (entryPoint == ApprovedEmailEntryPoint.ReceiptEmail)
            searchString = "email_receipt__v";
        else if (entryPoint == ApprovedEmailEntryPoint.EventManagement)
            searchString = "events_management__v";
        else if (entryPoint == ApprovedEmailEntryPoint.DoubleOptIn)
            searchString = "double_opt_in__v";
        else if (entryPoint == ApprovedEmailEntryPoint.MedicalEvent)
            searchString = "medical_event__v";
        else if (entryPoint == ApprovedEmailEntryPoint.MyInsights)
            searchString = "myinsights__v";
        else if (entryPoint == ApprovedEmailEntryPoint.WholesalerOrderNotification)
                searchString = "wholesaler_order_notification__v";  

        return searchString;
    }

    /// <summary>
    /// Turns the api name into the id of the sent_email__v record type that the user's profile can
    /// use. It returns null for NullEmailEntryPoint, for an entry point with no name, or when the
    /// profile has no such type.
    /// </summary>
    public static string GetSendEmailRecordType(ApprovedEmailEntryPoint entryPoint)
    {
        if (entryPoint is ApprovedEmailEntryPoint.NullEmailEntryPoint)
            return null;

        string searchString = GetSendEmailRecordTypeName(entryPoint);
        if (string.IsNullOrEmpty(searchString))
            return null;

        var vaultObjectRecortTypes = MetadataProvider.GetObjectTypesByProfile("sent_email__v");
        var vaultObjectRecortTypeNeeded = vaultObjectRecortTypes.FirstOrDefault(x=>x.ApiName == searchString);

        return vaultObjectRecortTypeNeeded?.Id;
    }

    /// <summary>
    /// Reverses GetSendEmailRecordType. It returns Email for an empty id, for an id not available
    /// to the profile, or for an api name no entry point maps to. MyAccounts is not in the list, so
    /// account__v always maps back to AccountDetail. For example, a record type with api name
    /// call__v gives CALL.
    /// </summary>
    public static ApprovedEmailEntryPoint GetEntryPointFromSentEmailRecordType(string recordTypeId)
    {
        if (string.IsNullOrEmpty(recordTypeId))
            return ApprovedEmailEntryPoint.Email;

        var vaultObjectRecortTypes = MetadataProvider.GetObjectTypesByProfile("sent_email__v");
        var vaultObjectRecortTypeNeeded = vaultObjectRecortTypes.FirstOrDefault(x=>x.Id == recordTypeId);

        if (vaultObjectRecortTypeNeeded == null)
            return ApprovedEmailEntryPoint.Email;

        foreach (var entry in new ApprovedEmailEntryPoint[]{
            ApprovedEmailEntryPoint.AccountDetail,
            ApprovedEmailEntryPoint.CLM,
            ApprovedEmailEntryPoint.CALL,
            ApprovedEmailEntryPoint.RemoteMeeting,
            ApprovedEmailEntryPoint.MSTeams,
            ApprovedEmailEntryPoint.MedicalInquiry,
            ApprovedEmailEntryPoint.Case,
            ApprovedEmailEntryPoint.Suggestions,
            ApprovedEmailEntryPoint.ReceiptEmail,
            ApprovedEmailEntryPoint.EventManagement,
            ApprovedEmailEntryPoint.DoubleOptIn,
            ApprovedEmailEntryPoint.MedicalEvent,
            ApprovedEmailEntryPoint.MyInsights,
            ApprovedEmailEntryPoint.WholesalerOrderNotification})
        {
            if (GetSendEmailRecordTypeName(entry) == vaultObjectRecortTypeNeeded.ApiName)
                return entry;
        }

        return ApprovedEmailEntryPoint.Email;
    }
    
    /// <summary>
    /// Loads the approved documents of the given record types and turns each one that matches a
    /// local product and group into a template summary. An empty id list returns an empty list
    /// without a query. Admins also get staged documents, while other users get only approved ones.
    /// AI-enabled and hidden documents are excluded only when those fields exist on the object.
    /// </summary>
    private static List<EmailTemplateSummary> GetEmailTemplatesFromApprovedDocumentTable(List<String> ids, SearchProductData spd)
    {
        var list = new List<EmailTemplateSummary>();
        
        if (ids.Count > 0)
        {
            String sendingAsRepCondition = IsUserApprovedEmailAdmin() ?
                "(approved_document_status__v = 'approved__v' OR approved_document_status__v = 'staged__v')" :
                "approved_document_status__v = 'approved__v'";
            
            var ds = DataServiceFactory.GetInstance();
                
            ds.ObjectName = "approved_document__v";
            var selectFields = new HashSet<string>(typeof(MApprovedDocument)
                .GetTypeInfo().DeclaredProperties
                .Select(x => x.Name));
            ds.SelectFields = selectFields;

            var aiEnabledTemplateField =
                MetadataProvider.GetFieldDefn("approved_document__v", "ai_enabled_template__v", true);

            string aiFilter = "";
            if (aiEnabledTemplateField != null)
            {
                aiFilter = "AND ai_enabled_template__v != 'true'";
            }
            
            // Hide field filter
            var hiddenField = MetadataProvider.GetFieldDefn("approved_document__v", "hidden__v", true);
            var hiddenFilter = hiddenField != null ? "AND hidden__v != 'true'" : "";
            
            // When a field is missing, its filter is an empty string and leaves only extra spaces
            // in the clause.
            ds.WhereClause = $"object_type__v in {StringUtils.ToCommaSeperated(ids)} AND IsDeleted = 'false' {aiFilter} AND {sendingAsRepCondition} {hiddenFilter}";
            ds.Execute();
                
            // The product list is loaded once, before the loop, so every document is checked
            // against the same set.
            var allPgs = spd.GetAllProducts(); // so we can compare the vault data with what is local
            foreach (var x in ds.GetSObjects())
            {
                // Check if template Product and Detail Grp are still valid
                var prodId = (x as MApprovedDocument).product__v;
                var grpId = (x as MApprovedDocument).detail_group__v;
                // A document with no detail group is matched with an empty group id rather than
                // null.
                if (grpId == null) grpId = string.Empty;

                ProductAndItsGroup pg = allPgs.FirstOrDefault(p => p.IsMatch(prodId, grpId));

                // A document whose product and group pair is not found locally is dropped from the
                // result.
                if (pg != null)
                {
                    var ets = ToEmaiTemplateSummary(x, pg);
                    list.Add(ets);
                }
            }
        }

        return list;
    }
    
    /// <summary>
    /// True when at least one non-deleted approved document, plus staged ones for admins, exists
    /// for the module's template record types. It returns false when approved_document__v is not
    /// described or no record type matches. The AI, hidden and product checks that
    /// GetEmailTemplatesFromApprovedDocumentTable applies are not applied here, so a true result
    /// does not mean that GetAllEmailTemplates returns a template.
    /// </summary>
    public static bool HasTemplatesForEntryPoint(ApprovedEmailEntryModule module)
    {
        var approvedDocumentExists = MetadataProvider.GetDescribeObjectResult("approved_document__v") != null;
        if(!approvedDocumentExists)
            return false;

        var mO = DataServiceFactory.GetInstance();
        mO.ObjectName = "object_type__v";
        mO.SelectFields = new HashSet<string>() { "id"};
        mO.WhereClause = WhichTemplateVod(module);
        mO.Execute();
        List<string> recordTypes = new();
        foreach (var x in mO.GetSObjects())
        {
            recordTypes.Add(x.id);
        }

        if (recordTypes.Count > 0)
        {
            String sendingAsRepCondition = IsUserApprovedEmailAdmin() ?
                "(approved_document_status__v = 'approved__v' OR approved_document_status__v = 'staged__v')" :
                "approved_document_status__v = 'approved__v'";

            string whereClauseEntryPoint =
                $"object_type__v in {StringUtils.ToCommaSeperated(recordTypes)} AND IsDeleted = 'false' AND {sendingAsRepCondition}";
            // The count runs as direct SQL on a pooled connection. The lock is taken only around
            // the command, and the using block releases it when the command ends.
            var con = DbFunc.NewPooledConn;
            int count = 0;
            using (con.Lock())
            {
                count =
                    con.CreateCommand($"select Count() FROM approved_document__v where {whereClauseEntryPoint}")
                        .ExecuteScalar<int>();
            }
            if (count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the current user's user__sys record. The result is true only when
    /// approved_email_admin__v holds a boolean true; missing user info, a missing record or a
    /// non-boolean value gives false. There is no caching, and ToEmaiTemplateSummary calls it again
    /// for every template it converts.
    /// </summary>
    public static bool IsUserApprovedEmailAdmin()
    {        
        const string field = "approved_email_admin__v";
        var userId = MetadataProvider.GetUserInfo()?.userId;
        var user = DataServiceUtils.GetObjectFromId("user__sys", userId,
            new List<string> { "name__v", field });

        return user != null && user.GetValue(field) is bool && (bool)user.GetValue(field);
    }

    /// <summary>
    /// True only for MedicalInquiry, RemoteMeeting and MSTeams modules. A null module gives false.
    /// </summary>
    public static bool ShouldNotCheckHowManyEmailsInTimePeriod(ApprovedEmailEntryModule entryPointModule)
    {
        return entryPointModule != null
               && (entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry || entryPointModule.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting || entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MSTeams);
    }

    /// <summary>
    /// Copies template fields into a summary, and takes the display name and group from the matched
    /// product. An object that is not an MApprovedDocument gives an empty summary. The two bool
    /// casts require email_allows_documents__v and is_email_builder__v to hold boolean values; a
    /// null value throws instead of reading as false.
    /// </summary>
    private static EmailTemplateSummary ToEmaiTemplateSummary(SObject sobj, ProductAndItsGroup prodAndGrp)
    {
        var ets = new EmailTemplateSummary();

        var approvedDocument = sobj as MApprovedDocument;
        if (approvedDocument == null) return ets;
        
        ets.AllowDocuments = (bool)sobj.GetValue("email_allows_documents__v");
        ets.IsEmailBuilder = (bool)sobj.GetValue("is_email_builder__v");
        ets.Description = sobj.GetValue("document_description__v") as String;
        ets.ProductId = sobj.GetValue("product__v") as String;
        ets.LanguageCode = sobj.GetValue("language__v") as String;
        ets.Language = LanguageCodeHelpers.CodeNameToLanguage(
            "approved_document__v", sobj.object_type__v,
            sobj.GetValue("language__v") as String, false);
        ets.TemplateName = sobj.name__v;
        ets.TemplateId = sobj.id;
        ets.ShowName = prodAndGrp.ShowName;
        ets.ProductGrpId = prodAndGrp.GroupId;
        ets.CombinedId = prodAndGrp.CombinedId;
        ets.VaultDocumentID = approvedDocument.vault_document_id__v;
        ets.ValutInstance = approvedDocument.vault_instance_id__v;
        ets.ContentTypeId = approvedDocument.content_type__v;
        
        // Each template with a content type costs one more lookup to fill in the content type's
        // name. If the record is not found, the name stays unset.
        if (!string.IsNullOrEmpty(approvedDocument.content_type__v))
        {
            var contentType = DataServiceUtils.GetObjectFromId("content_type__v", approvedDocument.content_type__v,
                new List<string> { "name__v" });
            if (contentType != null)
            {
                ets.ContentTypeName = contentType.name__v;
            }
        }

        // The status label is filled in only for admins, who are the only users shown staged
        // templates next to approved ones.
        if (IsUserApprovedEmailAdmin() && !String.IsNullOrEmpty(approvedDocument.approved_document_status__v))
        {
            var statusLabel = MetadataProvider.GetPicklistLabel(approvedDocument.approved_document_status__v,
                "approved_document__v", "approved_document_status__v");
            ets.Status = statusLabel;
        }

        return ets;
    }

    /// <summary>
    /// Multi-part text entries are joined with ";;". When there are none, or they join to an empty
    /// string, the plain setting text is used instead. Both sources then go to the parser below.
    /// </summary>
    public static Regex GetRestrictedWordsRegex(String settingName, String settingCategory)
    {
        string combinedWords = string.Empty;

        var restrictedWordsCOL = TortenexSettings.GetMultiPartText(settingName, settingCategory);

        if (restrictedWordsCOL != null && restrictedWordsCOL.Count > 0)
        {
            combinedWords = string.Join(";;", restrictedWordsCOL);
        }

        if (string.IsNullOrEmpty(combinedWords))
        {
            combinedWords = TortenexSettings.GetSetting(settingName, settingCategory);
        }

        return GetRestrictedWordsRegex(combinedWords);
    }

    /// <summary>
    /// Parses ";;"-separated entries into one case-insensitive regex. An entry in double quotes
    /// must match as a whole word, in the full group; any other entry matches anywhere, in the
    /// partial group. For example, free;;"best drug" gives
    /// (?&lt;partial&gt;free)|(?&lt;=^|\s|\p{P})(?&lt;full&gt;best\s+drug)(?=$|\s|\p{P}). Here
    /// freedom matches partial, best   drug matches full, and bestdrug matches nothing.
    /// </summary>
    public static Regex GetRestrictedWordsRegex(String combinedWords)
    {
        Regex rtn = null;
        if (string.IsNullOrEmpty(combinedWords))
        {
            // The empty pattern matches an empty string at every position, so every match it
            // yields has an empty value.
            rtn = new Regex(string.Empty); // an empty regex lets callers match without a null check
            return rtn;
        }

        var finder = new Regex(@"\S+"); // for finding words inside a multi-word-phrase

        // This keeps the full phase and the partial phrase separate so that we can read the "partial" or "full" group on the match object
        string[] santitizedWords = combinedWords.Split(new string[] {";;"}, StringSplitOptions.RemoveEmptyEntries);
        var partialWords = new HashSet<String>();
        var fullWords = new HashSet<string>();
        for (int i = 0; i < santitizedWords.Length; ++i)
        {
            String santWrd = santitizedWords[i];
            HashSet<String> whichSet = partialWords;
            if (santWrd.StartsWith('"') && santWrd.EndsWith('"'))
            {
                whichSet = fullWords;
                // A lone quote character both starts and ends with a quote, and Substring(1, -1)
                // would throw for it, so it becomes an empty string instead.
                santWrd = santWrd.Length > 1 ? santWrd.Substring(1, santWrd.Length - 2) : string.Empty;
            }

            // The placeholder is compared after the quotes are stripped and without regard to
            // case. It expands to every product name, or only to detail products when
            // product_type__v exists, and a quoted placeholder puts those names in the full-word
            // set.
            if (String.Compare(santWrd, "{{detailproduct}}", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                var mO = DataServiceFactory.GetInstance();
                mO.ObjectName = "product__v";
                mO.SelectFields = new HashSet<string>() { "name__v" };
                var whereClause = string.Empty;
                if (MetadataProvider.GetFieldDefn("product__v", "product_type__v", true) != null)
                {
                    whereClause = "product_type__v = 'detail__v'";
                }
                mO.WhereClause = whereClause;
                mO.Execute();
                foreach (var x in mO.GetSObjects().Cast<MProduct>())
                {
                    whichSet.Add(regexEscapeString(x.name__v));
                }
            }
            else
            {
                var matchCollection = finder.Matches(santWrd);
                // An entry with several words is rebuilt from its escaped words joined by \s+, so
                // any run of whitespace in the text matches. A single-word entry is escaped as
                // written, which keeps any surrounding spaces.
                if (matchCollection.Count > 1)
                {
                    List<String> snipped = matchCollection.Select(x => regexEscapeString(x.Value)).ToList();
                    string combined = String.Join(@"\s+", snipped);
                    whichSet.Add(combined);
                }
                else
                {
                    whichSet.Add(regexEscapeString(santWrd));
                }
            }
        }

        // The sets drop duplicates. The order of the alternatives follows the order in which the
        // HashSet enumerates them.
        var restrictedWordsPartialRegEx = String.Join("|", partialWords);
        var restrictedWordsFullRegEx = String.Join("|", fullWords);

        if (String.IsNullOrEmpty(restrictedWordsPartialRegEx) && String.IsNullOrEmpty(restrictedWordsFullRegEx))
        {
            rtn = new Regex(string.Empty); // an empty regex lets callers match without a null check
        }
        else if (String.IsNullOrEmpty(restrictedWordsPartialRegEx))
        {
            // The lookbehind and lookahead limit full words to text bounded by the start or end,
            // whitespace or punctuation. The doubled braces in the interpolated string produce a
            // literal \p{P}.
            rtn = new Regex($@"(?<=^|\s|\p{{P}})(?<full>{restrictedWordsFullRegEx})(?=$|\s|\p{{P}})",
                RegexOptions.IgnoreCase);
        }
        else if (String.IsNullOrEmpty(restrictedWordsFullRegEx))
        {
            rtn = new Regex($@"(?<partial>{restrictedWordsPartialRegEx})", RegexOptions.IgnoreCase);
        }
        else
        {
            rtn = new Regex(
                $@"(?<partial>{restrictedWordsPartialRegEx})|(?<=^|\s|\p{{P}})(?<full>{restrictedWordsFullRegEx})(?=$|\s|\p{{P}})",
                RegexOptions.IgnoreCase);
        }

        return rtn;
    }
    
    /// <summary>
    /// Escape runs before the two replacements, so the backslashes they add are not escaped a
    /// second time.
    /// </summary>
    private static string regexEscapeString(string input)
    {
        // Regex.Escape leaves ']' and '}' unescaped; escape them too so that patterns such as
        // (?<=^|\s|\p{P})(?<full>a\})(?=$|\s|\p{P}) and (?<=^|\s|\p{P})(?<full>a\])(?=$|\s|\p{P})
        // are built consistently.
        return Regex.Escape(input).Replace(@"]", @"\]").Replace(@"}", @"\}");
    }

    /// <summary>
    /// A match collection may reveal a lot more than it should.  This function will only leave us with only the proper words
    /// that were highlighted and trim any other words found in the textual context
    /// </summary>
    public static HashSet<string> CleanUpRestrictedWordMatches(MatchCollection collection)
    {
        // For each match, the partial group's text is used, then the full group's, and the whole
        // match when neither group has text. The value is trimmed and lowercased, and each
        // whitespace run becomes one space, so "Best   Drug" becomes "best drug". The set keeps
        // one copy of each word. Matches from the empty regex all add the same empty string.
        HashSet<string> rtn = new HashSet<string>();
        foreach (Match m in collection)
        {
            var value = m.Value;
            try
            {
                if (!String.IsNullOrEmpty(m.Groups["partial"].Value))
                {
                    value = m.Groups["partial"].Value;
                }
                else if (!String.IsNullOrEmpty(m.Groups["full"].Value))
                {
                    value = m.Groups["full"].Value;
                }
            }
            catch
            {
            }

            String cleaned = Regex.Replace(value.Trim().ToLower(), @"\s+", " "); // remove extra blanks
            rtn.Add(cleaned);
        }

        return rtn;
    }

    /// <summary>
    /// getMCConsentforAccount compares the selected email with this localized text, so a selection
    /// equal to the current catalog value is treated as no email.
    /// </summary>
    public static String NoneText =>
		MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NONE, MessageCatalogConstants.MSG_CAT_COMMON, "--None--");

    /// <summary>
    /// Finds the multichannel consent record that decides whether an account's email may be used
    /// for a product or content type. It returns the newest record that has not expired and that is
    /// either an opt-in or a matching opt-out, so callers must read opt_type__v. It returns null
    /// for a null account, an empty or None email, a missing object or record type, or no deciding
    /// record. hasDoubleOptIn is set when a pending record comes before the returned one.
    /// </summary>
    public static MMultiChannelConsent getMCConsentforAccount(MAccount account, String SelectedEmail, MProduct product,
        MContentType contentType, object obj, out bool hasDoubleOptIn)
    {
        hasDoubleOptIn = false;
        if (account == null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(SelectedEmail))
        {
            return null;
        }
        
        if (SelectedEmail == NoneText)
        {
            return null;
        }

        var isProductMode = IsProductMode(account);

        // If consent_type is null, assume content level
        if (!isProductMode && contentType == null)
        {
            isProductMode = true;
        }

        IEnumerable<MMultiChannelConsent> rtn = new List<MMultiChannelConsent>();

        // Call describe object and get the fields 
        var descObj = MetadataProvider.GetDescribeObjectResult("multichannel_consent__v");
        if (descObj == null)
        {
            return null;
        }

        var recordTypeId =
            MetadataProvider.GetObjectTypeByApiName("approved_email__v", "multichannel_consent__v")?.id;
        if (recordTypeId == null)
        {
            return null;
        }

        // Every described field is selected, so the returned records carry whatever fields the
        // object has.
        var mccFields = new HashSet<string>();
        foreach (var fld in descObj.Fields)
        {
            mccFields.Add(fld.Name);
        }

        // There can be multiple MCC records for the same email. Need to find the last changed one included value
        var aeConsentType = getAEConsentType(getDefaultConsentHeader(account));
        var restrictedTo = aeConsentType?.consent_restricted_to__v ?? string.Empty;
        string fieldLevelRestriction = string.Empty;
        // The restriction filter is added only when consent_restricted_to__v exists. A field__v
        // consent type accepts unrestricted and field__v records; any other type accepts only
        // unrestricted records.
        if (MetadataProvider.GetFieldDefn("multichannel_consent__v", "consent_restricted_to__v", true) != null)
        {
            if (restrictedTo == "field__v")
            {
                fieldLevelRestriction =
                    " AND (consent_restricted_to__v is null OR consent_restricted_to__v = '' OR consent_restricted_to__v = 'field__v')";
            }
            else
            {
                fieldLevelRestriction =
                    " AND (consent_restricted_to__v is null OR consent_restricted_to__v = '')";
            }
        }

        // Doubling single quotes keeps the email inside its literal; O'Neil@x becomes O''Neil@x.
        // COLLATE NOCASE makes the email match regardless of case.
        var escapedEmail = SelectedEmail.Replace("'", "''");
        var whereClause = String.Empty;
        // should also check account.id and account.mobile_id because account.id might not equal to account__v
        if (String.IsNullOrEmpty(account.mobile_id__v))
        {
            whereClause =
                $"object_type__v='{recordTypeId}' AND account__v='{account.id}' AND channel_value__v='{escapedEmail}' COLLATE NOCASE AND IsDeleted='false'";
        } else {
            whereClause =
                $"object_type__v='{recordTypeId}' AND (account__v='{account.id}' OR account__v='{account.mobile_id__v}') AND channel_value__v='{escapedEmail}' COLLATE NOCASE AND IsDeleted='false'";
        }
        // The restriction filter is added after the account and email conditions, so it narrows
        // them.
        whereClause += fieldLevelRestriction;

        var productField = MetadataProvider.GetFieldDefn("multichannel_consent__v", "product__v", true);
        var contentTypeField = MetadataProvider.GetFieldDefn("multichannel_consent__v", "content_type__v", true);
        var detailGroupField = MetadataProvider.GetFieldDefn("multichannel_consent__v", "detail_group__v", true);

        // In product mode, a record with no product always qualifies. A record for the given
        // product also qualifies, and its detail group must be empty or equal obj.ToString() when
        // a non-empty obj is given. Without a product, only records with no product qualify, and
        // every record must have an empty content type. Content mode does the same with content
        // type and product swapped.
        if (isProductMode)
        {
            if (productField != null)
            {
                if (product != null && !string.IsNullOrEmpty(product.id))
                {
                    whereClause += $" AND (product__v is null OR product__v = '' OR product__v = '{product.id}')";
                    if (detailGroupField != null && obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    {
                        whereClause += " AND (detail_group__v is null OR detail_group__v = '' OR detail_group__v = '" +
                                       obj.ToString() + "' )";
                    }
                }
                else
                {
                    whereClause += " AND (product__v is null OR product__v = '')";
                }
            }

            if (contentTypeField != null)
            {
                whereClause += " AND (content_type__v is null OR content_type__v = '')";
            }
        }
        else // Content Level Control
        {
            if (contentTypeField != null)
            {
                if (contentType != null && !string.IsNullOrEmpty(contentType.id))
                {
                    whereClause += $" AND (content_type__v is null OR content_type__v = '' OR content_type__v = '{contentType.id}')";
                }
                else
                {
                    whereClause += " AND (content_type__v is null OR content_type__v = '')";
                }
            }
            
            if (productField != null)
            {
                 whereClause += " AND (product__v is null OR product__v = '')";
            }
        }
        
        var ds = DataServiceFactory.GetInstance();
        ds.ObjectName = "multichannel_consent__v";
        ds.SelectFields = mccFields;
        ds.WhereClause = whereClause;
        // The result type comes from the model builder, and the id and double_opt_in__v of the
        // parent consent type are requested through the consent_type__vr relationship.
        ds.ResultType =
            SObjectBuilder.GetModelType("multichannel_consent__v");
        var consentTypePre = DataServiceFactory.GetInstance();
        consentTypePre.ObjectName = "consent_type__v";
        consentTypePre.SelectFields = new HashSet<String>() { "id", "double_opt_in__v" };
        ds.AddParent("consent_type__vr", consentTypePre);
        ds.Execute();
        
        rtn = ds.GetSObjects().Cast<MMultiChannelConsent>();
        if (rtn.Count() > 0)
        {
            // Records are walked newest first by capture time. A record whose expiration date is
            // before today is skipped, so one that expires today still counts. A pending opt-in
            // only sets the flag and the walk goes on. For example, with records pending then
            // opt-out with no product, hasDoubleOptIn becomes true and the opt-out is returned.
            foreach (var mcc in rtn.OrderByDescending(x => EmailValidation.MCC_CaptureDateTime(x)).ToList())
            {
                if (mcc.opt_expiration_date__v.HasValue)
                {
                    if (mcc.opt_expiration_date__v.Value.Date < DateTime.Today.Date)
                        continue;
                }
                
                if (mcc.opt_type__v == "opt_in__v")
                {
                    return mcc;
                }
                else if (mcc.opt_type__v == "opt_in_pending__v")
                {
                    hasDoubleOptIn = true;
                }
                else
                {
                    // An opt-out, or any other type, decides the result in content mode at once.
                    // In product mode it decides only when it has no product, or when it has the
                    // given product and a detail group that is empty or equal to obj.
                    if (isProductMode)
                    {
                        if (string.IsNullOrEmpty(mcc.product__v))
                        {
                            return mcc;
                        }
                        else
                        {
                            if (product != null && mcc.product__v == product.id)
                            {
                                if (string.IsNullOrEmpty(mcc.detail_group__v))
                                {
                                    return mcc;
                                }
                                else
                                {
                                    if(obj != null && !string.IsNullOrEmpty(obj.ToString()) && mcc.detail_group__v == obj.ToString())
                                    {
                                        return mcc;
                                    }
                                }
                            }
                        }
                    }
                    else //Content level
                    {
                        return mcc;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Capturing an opt-in signature needs create and update rights on multichannel consent, an
    /// available approved_email__v record type (a null type counts as unavailable), and field-level
    /// access to all eight listed fields. The checks stop at the first failure.
    /// </summary>
    public static bool CheckFLSForEmailOptinSignature()
    {
        if (!HasMCConsentUpdateFLS())
            return false;

        var multiChannelConsentExists =
            MetadataProvider.GetObjectTypeByApiName("approved_email__v", "multichannel_consent__v")?.Available == true;
        if (!multiChannelConsentExists)
            return false;

        return MetadataProvider.CheckFLS("multichannel_consent__v", "account__v", true)
               && MetadataProvider.CheckFLS("multichannel_consent__v", "capture_datetime__v", true)
               && MetadataProvider.CheckFLS("multichannel_consent__v", "channel_source__v", true)
               && MetadataProvider.CheckFLS("multichannel_consent__v", "channel_value__v", true)
               && MetadataProvider.CheckFLS("multichannel_consent__v", "last_device__v", true)
               && MetadataProvider.CheckFLS("multichannel_consent__v", "mobile_id__v", true)
               && MetadataProvider.CheckFLS("multichannel_consent__v", "object_type__v", true)
               && MetadataProvider.CheckFLS("multichannel_consent__v", "opt_type__v", true);
    }

    /// <summary>
    /// A key message can be saved on a sent email only when key_message__v exists on approved
    /// documents and is present and editable on sent_email__v. The check runs on every read.
    /// </summary>
    public static bool IsKeyMessageEnabledForSentEmail
    {
        get
        {
            // Determine if a key message can be saved on SentEmail
            var ad = MetadataProvider.GetObjectField("key_message__v", "approved_document__v");
            if (ad == null) return false;

            ad = MetadataProvider.GetObjectField("key_message__v", "sent_email__v");
            if (ad == null || !ad.Editable) return false;

            return true;
        }
    }   
    
    /// <summary>
    /// Uses the same check as IsKeyMessageEnabledForSentEmail, except that the editable field must
    /// be on sent_fragment__v.
    /// </summary>
    public static bool IsKeyMessageEnabledForSentFragment
    {
        get
        {
            // Determine if a key message can be saved on SentFragment
            var ad = MetadataProvider.GetObjectField("key_message__v", "approved_document__v");
            if (ad == null) return false;

            ad = MetadataProvider.GetObjectField("key_message__v", "sent_fragment__v");
            if (ad == null || !ad.Editable) return false;

            return true;
        }
    }
    /// <summary>
    /// This label, like the ones below, is read from the message catalog on every access, and the
    /// English text is used when the catalog has no entry.
    /// </summary>
    public static String SendEmailLabel =>
        MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_APPROVED_EMAIL_SEND_EMAIL_BUTTON,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Send Email");

    public static string EmailOptInLabel
	{
			get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_OPT_MENU,
				MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
				"Email Opt In....");
		
		}

		public static String UndefinedLanguageText =>
		MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNDEFINIED, MessageCatalogConstants.MSG_CAT_TABLET, "Undefined");

    public static String AllLanguageText =>
		MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All");

    public static string ManageEmailAddressesText
    {
        get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_MANAGE_EMAIL_ADDRESSES, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Manage Email Addresses");
    }
}
