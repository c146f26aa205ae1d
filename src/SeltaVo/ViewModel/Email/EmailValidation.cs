/*
 * Runs the pre-send checks on a recipient account for an approved email and turns each problem
 * into an EmailPageAlert. Each Check method returns null when there is nothing to report.
 * Otherwise it returns an Error or Warning alert tied to the account id, and some alerts carry a
 * resolver action that opens a popup or a consent flow. The checks read settings, the message
 * catalog and local data queries, and they share two pieces of static state: a replaceable opt-in
 * agent and a lazily cached object type id for email receipts. ShouldCheckConsent and
 * ShouldCheckOptType decide, from the template's flags and the entry point, whether the consent
 * and opt-type checks apply at all.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Windows.UI.Popups;
using Tortenex.TortenexCRM.Mobile;
using SQLite;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Controls.Mobile;
using SeltaVo.View.Pages.BaseControl;
using SeltaVo.ViewModel.ApprovedEmail;
using SeltaVo.ViewModel.ConsentLayout;
using SeltaVo.Localization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Pages.TerritoryManagement;

using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// All members are static, so the agent and the cached receipt type id are shared by every
    /// caller in the process.
    /// </summary>
    public class EmailValidation
    {
        /// <summary>
        /// Every IsExplictOptin call goes through this agent, so a replacement set by
        /// SetAgent_OnlyUsedByUnitTestModule changes opt-in answers for all later callers.
        /// </summary>
        private static IEmailValidationAgent _agent = new EmailValidationAgent();
        /// <summary>
        /// Filled by SentEmailEmailReceiptType. It stays null or empty until a lookup finds a row,
        /// so a lookup that finds nothing is repeated on the next call.
        /// </summary>
        private static string? _SentEmailEmailReceiptType;
        /// <summary>
        /// Resolved from the service locator on each access rather than stored.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private static IEmailValidationAgent toAgent()
        {
            return _agent;
        }

        /// <summary>
        /// Nothing restores the default agent, so the replacement stays in effect for the rest of
        /// the process.
        /// </summary>
        internal static void SetAgent_OnlyUsedByUnitTestModule(IEmailValidationAgent unitTestAgent)
        {
            _agent = unitTestAgent;
        }
        
        /// <summary>
        /// Returns null when the selected address is non-empty and is not the None placeholder
        /// text. Otherwise it returns an Error alert naming the account; product and obj are not
        /// read.
        /// </summary>
        public static EmailPageAlert? CheckEmptyEmailAddress(AccountEmailInfo accountInfo, MProduct product, object? obj)
        {
            // No valid account email address.
            if (!string.IsNullOrEmpty(accountInfo.SelectedEmail?.Email) && accountInfo.SelectedEmail?.Email != ApprovedEmailUtils.NoneText)
            {
                return null;
            }
            // The catalog text falls back to the given default, whose {0} is filled with the
            // account's formatted name below.
            var cat_MSG_APPROVEDEMAIL_NULL_ACCOUNT_EMAIL_ADDRESS = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_APPROVEDEMAIL_NULL_ACCOUNT_EMAIL_ADDRESS,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                "No email addresses defined for {0}.");
            cat_MSG_APPROVEDEMAIL_NULL_ACCOUNT_EMAIL_ADDRESS = string.Format(cat_MSG_APPROVEDEMAIL_NULL_ACCOUNT_EMAIL_ADDRESS, accountInfo.Account.formatted_name__v);
            
            // Users allowed to manage addresses get a resolver that shows the manage-addresses
            // text, opens the address popup and then refreshes the recipient panel for this
            // account.
            if (accountInfo.AllowToManageEmailAddress)
            {
                var manageContent = ApprovedEmailUtils.ManageEmailAddressesText;
                var popup = ApprovedEmailUtils.ManageEmailAddressesPopup(accountInfo.Account, false, null, null, true);
                var call = ApprovedEmailUtils.ApprovedEmailRecipientPanel_RefreshActionAfterResolved(accountInfo.Account.id);
                var resolver = new EmaiPageAlertResolveWithPopup(manageContent, popup, call, true);
                return new EmailPageAlert(accountInfo.Account.id, cat_MSG_APPROVEDEMAIL_NULL_ACCOUNT_EMAIL_ADDRESS, EmailAlertLevel.Error, resolver, EmailAlertType.None);
            }
            else
            {
                // Without that permission the same Error alert is returned with no resolver.
                return new EmailPageAlert(accountInfo.Account.id, cat_MSG_APPROVEDEMAIL_NULL_ACCOUNT_EMAIL_ADDRESS, EmailAlertLevel.Error, EmailAlertType.None);
            }
        }
        
        /// <summary>
        /// Reports a bounce only when channel metrics are enabled and a channel metrics row of the
        /// email object type exists for this account and selected address with a bounced delivery
        /// error; in every other case it returns null.
        /// </summary>
        public static EmailPageAlert? CheckBouncedEmailAlert(AccountEmailInfo accountInfo, MProduct product, object obj)
        {
            EmailPageAlert? bouncedEmailAlert = null;
            if (ApprovedEmailUtils.AreChannelMetricsEnabled())
            {
                // The object type id is resolved from local metadata only.
                var channel_metrics_object_type = MetadataProvider.GetObjectTypeIdByApi("email__v", "channel_metrics__v", ObjectTypeFilter.LocalOnly);
                var data = DataServiceFactory.GetInstance();
                data.ObjectName = "channel_metrics__v";
                data.SelectFields = new HashSet<string>() { "id" };
                data.WhereClause = "object_type__v = ? AND account__v = ? AND channel_value__v = ? AND email_delivery_error__v = 'bounced__v'";
                // Null ids and addresses bind as empty strings, so the query runs but matches
                // nothing rather than failing. A null SelectedEmail is treated the same way.
                data.SetBindVariables(new List<object>() { channel_metrics_object_type ?? string.Empty, accountInfo.Account.id ?? string.Empty, accountInfo.SelectedEmail?.Email ?? string.Empty });
                data.Execute();
                // Only whether a row exists matters, so the first row is enough.
                var outObj = data.GetSObjects().FirstOrDefault();
                if (outObj != null)
                {
                    var outInvalidEmailAlert = string.Format(
                        MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_MC_APPROVED_EMAIL_BOUNCED_ERROR,
                            MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                            "{0} has an invalid email address. Use a valid one or contact your system administrator."),
                        accountInfo.Account.FormattedName);
                    bouncedEmailAlert = new EmailPageAlert(accountInfo.Account.id, outInvalidEmailAlert, EmailAlertLevel.Error, EmailAlertType.None);
                }
            }
            return bouncedEmailAlert;
        }
        
        /// <summary>
        /// Warns when the account has already received the configured number of emails within the
        /// configured number of days. Example: duration 30 and limit 5 with 5 matching sent emails
        /// gives the text "received 5 or more emails in the last 30 days".
        /// </summary>
        public static EmailPageAlert? CheckHowManyEmailsInTimePeriod(AccountEmailInfo accountInfo, MProduct product, object obj)
        {
            // The entry module can turn this check off for its context.
            if ((obj is ApprovedEmailEntryModule) && ApprovedEmailUtils.ShouldNotCheckHowManyEmailsInTimePeriod(obj as ApprovedEmailEntryModule))
            {
                return null;
            }
            
            var periodAndLimit = PeriodDurationAndSentLimit();
            // A missing or non-positive duration or limit disables the check.
            if (periodAndLimit == null || periodAndLimit.Item1 <= 0 || periodAndLimit.Item2 <= 0)
            {
                return null;
            }
            
            DateTime end = DateTime.Now;
            // The start keeps the current time of day here, but EMailAlreadySentCount truncates it
            // to midnight, so the window reaches back to the start of that day.
            DateTime start = end.AddDays(-1 * periodAndLimit.Item1);
            var countAlreadySent = EMailAlreadySentCount(accountInfo, start, end);  
            if (countAlreadySent >= periodAndLimit.Item2)
            {
                string message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_LIMITS_WARNING,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "This account has received {0} or more emails in the last {1} days.");
                // The limit fills {0} and the day count fills {1}, in that order.
                message = string.Format(message, periodAndLimit.Item2, periodAndLimit.Item1);
                return new EmailPageAlert(accountInfo.Account.id, message, EmailAlertLevel.Warning, EmailAlertType.None);
            }
            return null;
        }

        /// <summary>
        /// Returns an Error alert with the AccountProductRestriction type when the account's
        /// allowed product list exists and does not name the product. Missing inputs, missing
        /// territory data or an empty list all return null.
        /// </summary>
        public static EmailPageAlert? CheckAllowedProduct(AccountEmailInfo accountInfo, MProduct product, object obj)
        {
            if (accountInfo == null || product == null || string.IsNullOrEmpty(product.name__v))
            {
                return null;
            }

            // The return value is ignored; the call is made before GetMTSF on the same fetcher.
            LookupDataFetcher.DataFetcher.GetAccountsSummaries();
                  
            var mtsfs = LookupDataFetcher.DataFetcher.GetMTSF(accountInfo.Account.id);
            var teritories = SeltaVo.Repository.RepoTerritory.GetAccountTerritoriesForUser(accountInfo.Account.id, true);
            if (mtsfs == null || teritories == null)
            {
                return null;
            }
            // Filters the list in place, keeping only records whose territory is one of the
            // account's territories for the current user.
            mtsfs.RemoveAll(x => !teritories.Any(at => at.id == x.territory__v));
            // Sorting by territory name fixes which record decides. With territories East and
            // North, only East's allowed list is consulted, even if North's would allow the
            // product.
            var sortedMtsf = mtsfs.OrderBy(x => x.territory_name__v);
            if (sortedMtsf.Count() == 0)
            {
                return null;
            }
            var firstMtsf = sortedMtsf.ElementAt(0);
            if (string.IsNullOrEmpty(firstMtsf.allowed_products__v))
            {
                return null;
            }
            // Entries are separated by a double semicolon, so "A;;B;;" yields A and B, with empty
            // entries dropped.
            var allowedProducts = firstMtsf.allowed_products__v.Split(";;", StringSplitOptions.RemoveEmptyEntries);
            if (allowedProducts.Length == 0)
            {
                return null;
            }
            // The match ignores case under the current culture.
            var containTheProduct = allowedProducts.Any(x => string.Compare(x, product.name__v, StringComparison.CurrentCultureIgnoreCase) == 0);
            if (containTheProduct)
            {
                return null;
            }

            string message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_RESTRICTED_PRODUCT_WARNING,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "This account is restricted from {0}");
            message = string.Format(message, product.name__v);
            return new EmailPageAlert(accountInfo.Account.id, message, EmailAlertLevel.Error, EmailAlertType.AccountProductRestriction);
        }

        /// <summary>
        /// Returns an Error alert when the product's name is listed in the account's restricted
        /// products. Medical inquiry, remote meeting, MSTeams and event management entry points
        /// skip the check entirely.
        /// </summary>
        public static EmailPageAlert? CheckRestrictedProduct(AccountEmailInfo accountInfo, MProduct product, object obj)
        {
            if (accountInfo == null || product == null || string.IsNullOrEmpty(product.name__v))
            {
                return null;
            }
            
            if (obj is ApprovedEmailEntryModule)
            {
                if ((obj as ApprovedEmailEntryModule).EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry ||
                    (obj as ApprovedEmailEntryModule).EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting ||
                    (obj as ApprovedEmailEntryModule).EntryPoint == ApprovedEmailEntryPoint.MSTeams ||
                    (obj as ApprovedEmailEntryModule).EntryPoint == ApprovedEmailEntryPoint.EventManagement)
                {
                    return null;
                }
            }

            var acct = accountInfo.Account;
            
            if (acct != null && !string.IsNullOrWhiteSpace(acct.restricted_products__v))
            {
                var entries = acct.restricted_products__v.Split(
                    ";;",
                    StringSplitOptions.RemoveEmptyEntries);
                // Array Contains uses default string equality, so this match is case-sensitive,
                // unlike the comparison in CheckAllowedProduct.
                var containTheProduct = entries.Contains(product.name__v);
                if (containTheProduct)
                {
                    string message = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_RESTRICTED_PRODUCT_WARNING,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                        "This account is restricted from {0}");
                    message = string.Format(message, product.name__v);
                    return new EmailPageAlert(accountInfo.Account.id, message, EmailAlertLevel.Error, EmailAlertType.AccountProductRestriction);
                }
            }
                
            return null;
        }

        /// <summary>
        /// Returns null when there is no account info or no segment to check. Otherwise it returns
        /// an Error alert when the account's segmentations lack the segment, compared ignoring
        /// case.
        /// </summary>
        public static EmailPageAlert? CheckSegment(AccountEmailInfo accountInfo, string? keyMessageSegment)
        {
            if (accountInfo == null)
            {
                return null;
            }
            
            if (string.IsNullOrEmpty(keyMessageSegment))
            {
                return null;
            }
            if (accountInfo.Account != null && !accountInfo.Account.Segmentations.Contains(keyMessageSegment, StringComparer.OrdinalIgnoreCase))
            {
                var message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_ACCOUNT_SEGMENT_ERROR,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "This account is not in the appropriate segment.");
                return new EmailPageAlert(accountInfo.Account.id, message, EmailAlertLevel.Error, EmailAlertType.AccountSegmentRestriction);
            }
            return null;
        }
        public static EmailPageAlert? CheckUnsubscription(AccountEmailInfo accountInfo, MProduct product, object obj)
        {
            return null;
        }

        /// <summary>
        /// Returns an Error alert when the account's opt type is never__v, unless the caller is the
        /// event management entry module.
        /// </summary>
        public static EmailPageAlert? CheckOptTypeNever(AccountEmailInfo accountInfo, MProduct product, object obj)
        {
            var never = "never__v";
            if (accountInfo == null)
            {
                return null;
            }
            if (accountInfo.Account.approved_email_opt_type__v != never )
            {
                // type is not 'never'
                return null;
            }
            string message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_ACCOUNT_EMAIL_SUPPRESSED,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "{0} cannot receive email");
            message = string.Format(message, accountInfo.Account.formatted_name__v);
            
            // For event management the message built above is discarded and no alert is raised.
            if (obj != null && obj is ApprovedEmailEntryModule && (obj as ApprovedEmailEntryModule).EntryPoint == ApprovedEmailEntryPoint.EventManagement) {
                return null;
            }
            
            return new EmailPageAlert(accountInfo.Account.id, message, EmailAlertLevel.Error, EmailAlertType.None);
        }

        /// <summary>
        /// Delegates to the static agent, so the answer depends on whichever agent is currently
        /// set.
        /// </summary>
        public static bool IsExplictOptin(MAccount Account, MConsentType? consentType = null)
        {
            return toAgent().IsExplictOptin(Account, consentType);
        }

        /// <summary>
        /// Returns null when there is no usable address, the consent record is opted in, or the
        /// account's opt type or settings imply consent. Otherwise it returns an Error alert, with
        /// a resolver from GetOptinResolver, whose text depends on why consent is missing.
        /// </summary>
        public static EmailPageAlert? CheckOptInFromMultiChannelConsent(
            AccountEmailInfo accountInfo, MProduct? product, MContentType? contentType, object? obj,
            ApprovedEmailEntryModule entryModule)
        {
            if (accountInfo == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(accountInfo.SelectedEmail?.Email))
            {
                return null;
            }
            if (accountInfo.SelectedEmail?.Email == ApprovedEmailUtils.NoneText)
            {
                return null;
            }
            
            // Without a content type the name shown in the message always comes from the product,
            // even when the account is not in product mode.
            var isEmailBaseOnProduct = ApprovedEmailUtils.IsProductMode(accountInfo.Account);
            if (!isEmailBaseOnProduct && contentType == null)
            {
                isEmailBaseOnProduct = true;
            }
            
            bool isDoubleOptInChecked;
            // The helper sets isDoubleOptInChecked, which later selects the double opt-in message.
            var mc = ApprovedEmailUtils.getMCConsentforAccount(accountInfo.Account, accountInfo.SelectedEmail?.Email, product, contentType, obj, out isDoubleOptInChecked);
            bool hasNoConsentHeader = false;
            bool hasNoConsentType = false;
            // Mode 0 decides blank opt types from the explicit opt-in setting alone; any other
            // mode goes through the account's default consent header and its consent type.
            int consentCaptureMode = SeltaVo.Settings.TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v", null, null, 0, "approved_email_settings__v");
            // A consent record that is not opted in falls through to the alert.
            if (mc != null)
            {
                if(mc.opt_type__v == "opt_in__v")
                {
                    // opt-in already
                    return null;
                }
            }
            else
            {
                // no mc
                
                if (accountInfo.Account.approved_email_opt_type__v == "implicit_opt_in__v")
                {
                    // has a coded opted-in
                    return null;
                }
                // A non-empty opt type other than implicit_opt_in__v, such as never__v, skips
                // these checks and falls through to the alert.
                if (string.IsNullOrEmpty(accountInfo.Account.approved_email_opt_type__v))
                {
                    // no code, check setting
                    if(consentCaptureMode == 0)
                    {
                        // The setting defaults to true, and false means a blank opt type counts as
                        // opted in.
                        var multiChannelExplicitOptin = SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault("multichannel_explicit_opt_in__v", true, "approved_email_settings__v");
                        if (!multiChannelExplicitOptin)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        var consentHeader = ApprovedEmailUtils.getDefaultConsentHeader(accountInfo.Account);
                        if(consentHeader != null)
                        {
                            var consentType = ApprovedEmailUtils.getAEConsentType(consentHeader);
                            if (consentType == null)
                            {
                                hasNoConsentType = true;
                            }
                            else
                            {
                                // An implicit default consent type counts as opted in, and a blank
                                // one defers to the explicit opt-in setting; any other value falls
                                // through to the alert.
                                if (consentType.default_consent_type__v == "implicit__v")
                                {
                                    return null;
                                }
                                else if (string.IsNullOrEmpty(consentType.default_consent_type__v))
                                {
                                    var multiChannelExplicitOptin = SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault("multichannel_explicit_opt_in__v", true, "approved_email_settings__v");
                                    if (!multiChannelExplicitOptin)
                                    {
                                        return null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A missing header or consent type does not return early; it selects a
                            // setup message below.
                            hasNoConsentHeader = true;
                        }

                        
                    }
                    
                }
            }

            // Message priority runs from double opt-in pending, to missing consent header, to
            // missing consent type, and finally to the generic not-opted message.
            string message;
            if (isDoubleOptInChecked)
            {
                if (entryModule.EntryPoint == ApprovedEmailEntryPoint.EventManagement)
                {
                    message = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_DOUBLE_OPT_IN_HELP_EM,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                        "{0} must click the link in the confirmation email to verify consent.");
                }
                else
                {
                    message = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_HELP,
                        MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                        "Account must click link in confirmation email to verify consent");
                }
            }
            else if (hasNoConsentHeader)
            {
                message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_CONSENT_CAPTURE_HEADER_NOT_SETUP_APPROVED_EMAIL,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "There are no Consent_Header_vod records applicable for this Account.Please review your Consent Capture setup.");
            }
            else if (hasNoConsentType)
            {
                message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_CONSENT_CAPTURE_CONSENT_TYPE_NOT_SETUP_APPROVED_EMAIL,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "There are no Consent_Type_vod records applicable for this Account. Please review your Consent Capture setup.");
            }
            else
            {
                // When the product is restricted for the account, no opt-in alert is raised here.
                // CheckRestrictedProduct returns null for a null product, so the null-forgiving
                // operator does not hide a failure.
                var hasRestrictedProduct = CheckRestrictedProduct(accountInfo, product!, obj) != null;
                if (hasRestrictedProduct)
                {
                    return null;
                }
                
                message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_RECIPIENT_NOT_OPTED_WARNING,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "{0} is not opted to receive emails for {1}.");
            }
            // This value fills {1}; templates without {1} ignore it, and {0} receives the
            // account's formatted name.
            var productOrTemplateName = string.Empty;
            if (isEmailBaseOnProduct)
            {
                productOrTemplateName = (product == null) ? string.Empty : product.name__v;
                // The string form of obj is used as a product id. When it matches, the name is
                // appended; for example product Alpha plus obj naming product Beta gives "Alpha |
                // Beta".
                if (obj != null &&
                    !string.IsNullOrEmpty(obj.ToString()))
                {
                    var data = DataServiceFactory.GetInstance();
                    data.ObjectName = "product__v";
                    data.SelectFields = new HashSet<string>() { "name__v" };
                    data.WhereClause = $"id = ?";
                    data.SetBindVariables(new List<object>() { obj.ToString() });
                    data.Execute();
                    var item = data.GetSObjects().FirstOrDefault();
                    if (item != null)
                    {
                        productOrTemplateName = productOrTemplateName + " | " + item.name__v;
                    }
                }
            }
            else
            {
                productOrTemplateName = (contentType == null) ? string.Empty : contentType.name__v;
            }
            message = string.Format(message, accountInfo.Account.formatted_name__v, productOrTemplateName);
            // The resolver may be null, and the alert is created either way.
            var optinResolver = GetOptinResolver(accountInfo, entryModule);
            return new EmailPageAlert(accountInfo.Account.id, message, EmailAlertLevel.Error, optinResolver, EmailAlertType.None);
        }

        /// <summary>
        /// Builds the action offered on an opt-in alert and returns null unless
        /// HasMCConsentUpdateFLS is true. Consent mode 1 gets a consent capture resolver, and any
        /// other mode gets an opt-in signature flow.
        /// </summary>
        public static IEmaiPageAlertResolveAction? GetOptinResolver(AccountEmailInfo emailInfo, ApprovedEmailEntryModule? entryModule)
        {
            IEmaiPageAlertResolveAction? resolver = null;
            if (ApprovedEmailUtils.HasMCConsentUpdateFLS())
            {
                var manageContent = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_CHANGE_OPT_PREFERENCES,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "Change Opt Preferences");
                
                var consentMode = SeltaVo.Settings.TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v", null, null, 0, "approved_email_settings__v");
                if (consentMode != 1)
                {
                    // From My Accounts the signature resolver is used directly with the panel
                    // refresh callback and no popup.
                    if (entryModule != null && entryModule.EntryPoint == ApprovedEmailEntryPoint.MyAccounts)
                    {
                        var call = ApprovedEmailUtils.ApprovedEmailRecipientPanel_RefreshActionAfterResolved(emailInfo.Account.id);
                        resolver = new EmailPageOptInSignature(manageContent, emailInfo.Account, true, call);
                    }
                    else
                    {
                        // The event management entry point leaves the popup null, yet still gets a
                        // resolver carrying the button text and refresh callback.
                        Popup? popup = null;
                        if (entryModule != null)
                        {
                            if (entryModule.EntryPoint != ApprovedEmailEntryPoint.EventManagement)
                            {
                                popup = ApprovedEmailUtils.OptInSignaturePopup(emailInfo.Account, false, emailInfo.SelectedEmail, entryModule.SafeToQueueAndSend);
                            }
                        }
                        else
                        {
                            // With no entry module, queueing and sending are allowed by default.
                            popup = ApprovedEmailUtils.OptInSignaturePopup(emailInfo.Account, false, emailInfo.SelectedEmail, true);
                        }
                        var call = ApprovedEmailUtils.ApprovedEmailRecipientPanel_RefreshActionAfterResolved(emailInfo.Account.id);
                        resolver = new EmaiPageAlertResolveWithPopup(manageContent, popup, call, true);
                    }
                }
                else
                {
                    var call = ApprovedEmailUtils.ApprovedEmailRecipientPanel_RefreshActionAfterResolved(emailInfo.Account.id);

                    // The account id stays null for event management, and safeToQueue keeps its
                    // default of true when there is no entry module.
                    string? accountId = null;
                    bool safeToQueue = true;
                    if (entryModule != null)
                    {
                        if (entryModule.EntryPoint != ApprovedEmailEntryPoint.EventManagement)
                        {
                            accountId = emailInfo.Account.id;
                        }

                        safeToQueue = entryModule.SafeToQueueAndSend;
                    }
                    else
                    {
                        accountId = emailInfo.Account.id;
                    }
                    resolver = new EmailPageAlertConsentCapture(manageContent, accountId, call, safeToQueue);
                }
            }
            return resolver;
        }

        /// <summary>
        /// Warns when obj is a list of more than one recipient whose languages differ from the
        /// first recipient's. For example, languages en, en, fr give a warning attached to
        /// accountInfo's account rather than to the recipient that differs.
        /// </summary>
        public static EmailPageAlert? CheckAllRecipientsHaveSamePreferredLanguage(AccountEmailInfo accountInfo, MProduct product, object obj)
        {
            // Only when multiple recipients
            if (!(obj is IEnumerable<AccountEmailInfo>))
            {
                return null;
            }
            // Only for first one
            if (accountInfo == null)
            {
                return null;
            }
            // Only when more than one.
            var recipients = obj as IEnumerable<AccountEmailInfo>;
            // Count, ElementAt and All each enumerate the sequence separately.
            if (recipients.Count() <= 1)
            {
                return null;
            }
            // Compare
            string firstAccountLanguage = recipients.ElementAt(0).Language;
            bool isSame = recipients.All(x => x.Language == firstAccountLanguage);
            if (isSame)
            {
                return null;
            }
            string message = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_CONFLICT_WARNING,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "Recipients have conflicting preferred languages. Consider sending email separately to each recipient.");
            return new EmailPageAlert(accountInfo.Account.id, message, EmailAlertLevel.Warning, EmailAlertType.None);
        }
        
        /// <summary>
        /// Reads the period in days and the sent limit from approved email settings and returns
        /// null if either is zero or negative.
        /// </summary>
        private static Tuple<int,int>? PeriodDurationAndSentLimit()
        {
            var duration = SeltaVo.Settings.TortenexSettings.GetIntegerWithDefault("approved_email_duration_limit__v", string.Empty, string.Empty, 0, "approved_email_settings__v");
            var count = SeltaVo.Settings.TortenexSettings.GetIntegerWithDefault("approved_email_count_limit__v", string.Empty, string.Empty, 0, "approved_email_settings__v");
            if (duration <= 0 || count <= 0)
            {
                return null;
            }
            return new Tuple<int,int>(duration, count);
        }

        /// <summary>
        /// Counts sent email records for the account within the window. A record counts if it was
        /// sent in the window, or created in the window while still pending or pending approval,
        /// or, when the review field exists, rejected with a review time in the window.
        /// </summary>
        private static int EMailAlreadySentCount(AccountEmailInfo accountInfo, DateTime start, DateTime end){
            // The start is cut to midnight while the end keeps its time. Both are formatted with
            // the invariant culture and then passed through convertDatetimeToDB.
            var beginDate = start.Date.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture);
            beginDate = LocalizationUtils.convertDatetimeToDB(beginDate);
            var endDate = end.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture);
            endDate = LocalizationUtils.convertDatetimeToDB(endDate);
            
            string where = string.Empty;
            // When the account also has a mobile id, records saved under either id are counted.
            if (string.IsNullOrEmpty(accountInfo.Account.mobile_id__v))
            {
                where = string.Format("account__v = '{0}'", accountInfo.Account.id);
            }
            else
            {
                where = $"(account__v = '{accountInfo.Account.id}' OR account__v = '{accountInfo.Account.mobile_id__v}')";
            }

            var hasReviewDate = MetadataProvider.DoesFieldExist("sent_email__v", "review_datetime__v");
            var reviewDateCondition = string.Empty;
            if (hasReviewDate)
            {
                // Its {0} and {1} are filled when timeFilter is built, and formatting an empty
                // string leaves nothing to add.
                reviewDateCondition = " OR (review_datetime__v >= '{0}' AND review_datetime__v <= '{1}' AND sent_email_status__v = 'rejected__v')";
            }
            var timeFilter = $"((email_sent_date__v >= '{beginDate}' AND email_sent_date__v <= '{endDate}') OR (created_date__v >= '{beginDate}' AND created_date__v <= '{endDate}' AND (sent_email_status__v = 'pending__v' OR sent_email_status__v = 'pending_approval__v')){string.Format(reviewDateCondition, beginDate, endDate)})";

            // Email receipts and sends from case, remote meeting, MSTeams and wholesaler
            // notification entry points are excluded, each only when its object type id is found.
            var emailReceiptType = SentEmailEmailReceiptType();
            if (!string.IsNullOrEmpty(emailReceiptType))
            {
                timeFilter += string.Format(" AND object_type__v != '{0}'", emailReceiptType);
            }
            
            var sendEmailRecordTypeCase = ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.Case);
            if (!string.IsNullOrEmpty(sendEmailRecordTypeCase))
            {
                timeFilter += string.Format(" AND object_type__v != '{0}'", sendEmailRecordTypeCase);
            }
            
            var sendEmailRecordTypeMeeting = ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.RemoteMeeting);
            if (!string.IsNullOrEmpty(sendEmailRecordTypeMeeting))
            {
                timeFilter += string.Format(" AND object_type__v != '{0}'", sendEmailRecordTypeMeeting);
            }
            var sendEmailRecordTypeTeams = ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.MSTeams);
            if (!string.IsNullOrEmpty(sendEmailRecordTypeTeams))
            {
                timeFilter += string.Format(" AND object_type__v != '{0}'", sendEmailRecordTypeTeams);
            }

            var sendEmailRecordTypeNotification = ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.WholesalerOrderNotification);
            if (!string.IsNullOrEmpty(sendEmailRecordTypeNotification))
            {
                timeFilter += string.Format(" AND object_type__v != '{0}'", sendEmailRecordTypeNotification);
            }
            
            // The account clause and the time filter are joined with AND, so both must hold.
            var newWhere = string.Format("{0} AND {1}", where, timeFilter);
           
            IList<SObject> sEmails = DataServiceUtils.GetObjectsByQuery("sent_email__v", new HashSet<string> { "id" }, newWhere);
            // A null query result counts as zero sent emails.
            return sEmails == null ? 0 : sEmails.Count;
        }

        /// <summary>
        /// Looks up the object type id of the Email_Receipt_vod type on sent_email__v once and
        /// caches it; it returns null while no such row exists.
        /// </summary>
        public static string? SentEmailEmailReceiptType()
        {
            if (string.IsNullOrEmpty(_SentEmailEmailReceiptType))
            {
                var objectType = DataServiceFactory.GetInstance();
                objectType.ObjectName = "object_type__v";
                objectType.SelectFields = new HashSet<string> { "id" };
                objectType.WhereClause = "object_name__v = 'sent_email__v' AND api_name__v = 'Email_Receipt_vod'";
                objectType.Execute();
                var item = objectType.GetSObjects().FirstOrDefault();
                if (item != null)
                {
                    _SentEmailEmailReceiptType = item.id;
                }
            }

            return _SentEmailEmailReceiptType;
        }

        /// <summary>
        /// Returns the capture time of the consent record, or DateTime.MinValue when there is no
        /// record or no capture time.
        /// </summary>
        public static DateTime MCC_CaptureDateTime(MMultiChannelConsent? mmc)
        {
            DateTime captureDateTime = DateTime.MinValue;
            if (mmc != null)
            {
                if (mmc.capture_datetime__v != null)
                {
                    return mmc.capture_datetime__v.Value;
                }
            }
            return captureDateTime;
        }
        
        /// <summary>
        /// A No flag on the template always disables the check. A Yes flag enables it except for
        /// receipt and double opt-in emails. Without either flag, seven entry points including
        /// Email skip it and all others, such as My Accounts, check consent.
        /// </summary>
        public static bool ShouldCheckConsent(MApprovedDocument template, ApprovedEmailEntryPoint approvedEmailEntryPoint)
        {
            if (template.IsCheckConsent_No) return false;
            if (template.IsCheckConsent_Yes)
            {
                // only checked for 'Yes'
                if(approvedEmailEntryPoint == ApprovedEmailEntryPoint.ReceiptEmail || approvedEmailEntryPoint == ApprovedEmailEntryPoint.DoubleOptIn)
                {
                    return false;
                }
                return true;
            }
            if(approvedEmailEntryPoint == ApprovedEmailEntryPoint.ReceiptEmail ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.MedicalInquiry ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.DoubleOptIn ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.Case ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.RemoteMeeting ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.MSTeams ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.Email)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Unlike ShouldCheckConsent, a Yes flag enables this check for every entry point. Without
        /// either flag the Email entry point is not excluded, so it is checked here while
        /// ShouldCheckConsent skips it.
        /// </summary>
        public static bool ShouldCheckOptType(MApprovedDocument template, ApprovedEmailEntryPoint approvedEmailEntryPoint)
        {
            if (template.IsCheckConsent_No) return false;
            if (template.IsCheckConsent_Yes) return true;
            if(approvedEmailEntryPoint == ApprovedEmailEntryPoint.ReceiptEmail ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.MedicalInquiry ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.DoubleOptIn ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.Case ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.RemoteMeeting ||
               approvedEmailEntryPoint == ApprovedEmailEntryPoint.MSTeams)
            {
                return false;
            }
            
            return true;
        }
    }
    
}
