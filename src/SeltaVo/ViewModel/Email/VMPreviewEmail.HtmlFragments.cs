/*
 * Builds the HTML that the approved-email preview shows and checks email content against rules.
 * GetHtml loads the static template once and caches it in _html, trying inline content first, then
 * a Base64 attachment, then the approved document's HTML file. It then puts a doctype, script
 * libraries, a jQuery UI sortable setup and text helper functions in front of that template, and
 * only afterwards runs token processing. BuildSelectedFragmentsHTML renders _SelectedFragments
 * either as preview rows or as an editable sortable list that reports reorder and remove actions
 * through window.external.notify. The two Process methods fill _SelectedFragments. The token
 * predicates decide which tokens count as config, subject, date-time or reference tokens for the
 * current entry point.
 */
using AutoMapper;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Collections;
using CommunityToolkit.WinUI.Controls;
using CommunityToolkit.WinUI.Extensions;
using CommunityToolkit.WinUI.Helpers;
using CommunityToolkit.WinUI.UI;
using CommunityToolkit.WinUI.UI.Controls;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Models.ThrowawayModels;
using SeltaVo;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.ConfigProviders;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Controls.AccountListPane;
using SeltaVo.View.Controls.Email;
using SeltaVo.ViewModel;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        /// <summary>
        /// Returns one Error alert for each cleaned-up match of the RestrictedWords pattern in the
        /// text, with the match placed into the catalog message at {0}. An empty list means no
        /// restricted word or phrase was found.
        /// </summary>
        private List<EmailPageAlert> ValidateTextAgainstRestricted(string text)
        {
            var validationAlerts = new List<EmailPageAlert>();

            // An empty pattern returns no alerts without running the match at all.
            if (string.IsNullOrEmpty(RestrictedWords.ToString()))
            {
                return validationAlerts;
            }

            var wordMatches = RestrictedWords.Matches(text);
            var messageFormat = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_RESTRICTED_WORDS_WARNING, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "'{0}' is a restricted word or phrase and cannot be sent in email.");
            // Alerts come from the output of CleanUpRestrictedWordMatches, not from the raw match
            // collection, so the cleanup decides which matches are reported and in what form.
            var cleanedWordMatches = ApprovedEmailUtils.CleanUpRestrictedWordMatches(wordMatches);

            foreach (var match in cleanedWordMatches)
            {
                validationAlerts.Add(new EmailPageAlert(null, string.Format(messageFormat, match), EmailAlertLevel.Error, EmailAlertType.None));
            }

            return validationAlerts;
        }

        /// <summary>
        /// Adds at most one Error alert, for the first CLM key message whose user products lack the
        /// template's product. Returns an empty list when there is no template, when the template
        /// allows any product fragment, when no CLM link fragments are selected, or when the
        /// template has no product.
        /// </summary>
        private List<EmailPageAlert> ValidateClmLinksTemplateProductDetailGroup()
        {
            var validationAlerts = new List<EmailPageAlert>();
            var emailTemplate = _EmailTemplate;

            if (emailTemplate == null)
            {
                return validationAlerts;
            }
            if (emailTemplate.allow_any_product_fragment__v)
            {
                return validationAlerts;
            }
            if (SelectedClmLinkFragmentCount <= 0)
            {
                return validationAlerts;
            }

            // The detail group may be blank; in that case only the product check can fail.
            var templateProduct = _EmailTemplate.product__v;
            var templateDetailGroup = _EmailTemplate.detail_group__v;

            if (string.IsNullOrWhiteSpace(templateProduct))
            {
                return validationAlerts;
            }

            foreach (var clmKeyMessage in ClmLinksKeyMessages)
            {
                // matchProduct is true when no user product on the key message has the template
                // product as its id. matchDetailGroup is true when none has the template detail
                // group as its ProductGroupId.
                var matchProduct = !string.IsNullOrWhiteSpace(templateProduct)
                    && !clmKeyMessage.UserProducts.Any(x => x.id == templateProduct);
                var matchDetailGroup = !string.IsNullOrWhiteSpace(templateDetailGroup)
                    && !clmKeyMessage.UserProducts.Any(x => x.ProductGroupId == templateDetailGroup);

                // A missing product alone triggers the alert; a missing detail group only extends
                // the message text. Example: product P1 and group G1 both missing gives "<name of
                // P1> | <name of G1>". P1 missing while G1 is present gives just the name of P1.
                // Both ids are resolved through ProductId2Name.
                if (matchProduct)
                {
                    var databaseUtils = ServiceLocator.Current.GetInstance<IDataBaseUtils>();
                    var productName = databaseUtils.ProductId2Name(templateProduct);
                    var errorValue = productName;

                    if (matchDetailGroup)
                    {
                        errorValue = $"{productName} | {databaseUtils.ProductId2Name(templateDetailGroup)}";
                    }

                    var errorMessageFormat = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_INCLUDED_CONTENT_ERROR, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email can only include content for {0}.");
                    validationAlerts.Add(new EmailPageAlert(null, string.Format(errorMessageFormat, errorValue), EmailAlertLevel.Error, EmailAlertType.None));
                    // Stops at the first mismatch, so several mismatching key messages still yield
                    // a single alert.
                    break;
                }
            }

            return validationAlerts;
        }

        /// <summary>
        /// A plain wrapper over _webviewer; setting it raises no property change notification.
        /// </summary>
        public WebView2 Webviewer
        {
            get => _webviewer;
            set => _webviewer = value;
        }

        /// <summary>
        /// Loads the script tags and icons only while they are still empty, so repeated GetHtml
        /// calls reuse them. The icons are reloaded when either one of them is missing.
        /// </summary>
        private async Task initJavascriptForEmailFragments()
        {
            if (string.IsNullOrEmpty(_javascriptLib))
            {
                _javascriptLib = await loadJsFiles();
            }
            if (string.IsNullOrEmpty(_reorderIcon) || string.IsNullOrEmpty(_removeIcon))
            {
                await loadIcons();
            }
        }

        /// <summary>
        /// Returns script tags for jQuery, jQuery UI and the touch-punch plugin, each wrapped in
        /// newlines. They stay in this order because both later scripts extend jQuery and need it
        /// loaded first.
        /// </summary>
        private async Task<string> loadJsFiles()
        {
            string strJavascriptLib = "";

            try
            {
                strJavascriptLib = strJavascriptLib + "\n<script src='http://HomeFolder/Assets/jquery.js'></script>\n";
                strJavascriptLib = strJavascriptLib + "\n<script src='http://HomeFolder/Assets/jquery-ui.js'></script>\n";
                strJavascriptLib = strJavascriptLib + "\n<script src='http://HomeFolder/Assets/jquery.ui.touch-punch.min.js'></script>\n";
            }
            catch (Exception ex)
            {
                Logger.WriteException("loadJsFiles", ex);
            }

            return strJavascriptLib;
        }

        /// <summary>
        /// The first call builds the template and caches it in _html; later calls reuse that cache.
        /// The result is returned raw, scripts included, when processHTML is false or the entry
        /// point is EMPreviewEmailTemplate. Otherwise it goes through getTokenProcessedHtml.
        /// </summary>
        public async Task<string> GetHtml(bool processHTML = true)
        {
            var html = "";

            // This must run first so that _javascriptLib is filled before the script prefix step
            // below checks it.
            await initJavascriptForEmailFragments();

            // Sources are tried in order: inline content, then an attachment, then the approved
            // document. Each later step checks _html == null, so the first source that succeeds
            // wins.
            if (_html == null)
            {
                //look for inline html
                if (!string.IsNullOrEmpty(InputHtmlContent))
                {
                    html = InputHtmlContent;
                    _html = InputHtmlContent;
                }
                //look for attachment by TEMPLATE name
                if (!string.IsNullOrEmpty(TemplateName) && _html == null)
                {
                    // Queries attachment__sys rows whose ParentId is _templateId, newest
                    // modified_date__v first, and takes only the first row.
                    var attachmentDS = DataServiceFactory.GetInstance();
                    attachmentDS.ObjectName = "attachment__sys";
                    attachmentDS.SelectFields = new HashSet<string> { "id", "name__v", "Body" };
                    attachmentDS.WhereClause = "ParentId = ? order by modified_date__v DESC";
                    var bindVars = new List<object>{_templateId };
                    attachmentDS.SetBindVariables(bindVars);
                    attachmentDS.Execute(true);
                    var attachmentObj = attachmentDS.GetSObjects().FirstOrDefault();
                    if (attachmentObj != null)
                    {
                        var body = attachmentObj.GetValue("Body") as string;
                        if (!string.IsNullOrEmpty(body))
                        {
                            try
                            {
                                // The Body field holds Base64 text that decodes to UTF-8 HTML. If
                                // decoding throws, the exception is swallowed and _html stays
                                // null, so the template-id lookup below still runs.
                                byte[] tempData = Convert.FromBase64String(body);
                                body = Encoding.UTF8.GetString(tempData, 0, tempData.Length);
                                html = body;
                                _html = html;
                            }
                            catch (Exception) { }
                        }
                    }
                }
                //look for attachment by TEMPLATE ID
                if (!string.IsNullOrEmpty(TemplateId) && _html == null)
                {
                    // Loads the approved document by TemplateId and reads its email_html_file__v
                    // file handle. The HTML itself is fetched through the attachment field
                    // service.
                    var docDS = DataServiceFactory.GetInstance();
                    docDS.ObjectName = "approved_document__v";
                    docDS.SelectFields = new HashSet<string> { "id", "name__v", "email_html_file__v" };
                    docDS.WhereClause = "id = ?";
                    docDS.SetBindVariables(new List<object> { TemplateId });
                    docDS.Execute(true);
                    var docObj = docDS.GetSObjects().FirstOrDefault();
                    if (docObj != null)
                    {
                        try
                        {
                            string fileHandle = docObj.GetValue("email_html_file__v") as string;
                            if (!string.IsNullOrEmpty(fileHandle))
                            {
                                html = await GetAttachmentFieldValue("approved_document__v", TemplateId, "email_html_file__v", fileHandle);
                            }
                            else
                            {
                                Logger.Warn("email_html_file__v", $"email_html_file__v was null or empty for TemplateId = {TemplateId}");
                            }
                        }
                        catch (Exception) { }
                    }

                    // This assignment is unconditional. An empty string (missing handle) marks the
                    // cache as filled, so later calls skip every lookup. A null from
                    // GetAttachmentFieldValue leaves _html null, so the next call tries again.
                    _html = html;

                }
                // ensure javascript function libraries are added to any static html content we have
                if (_html != null && !string.IsNullOrEmpty(_javascriptLib))
                {
                    string functionlib = "<!DOCTYPE html>";
                    functionlib = functionlib + _javascriptLib;
                    // When the user drags items in #sortable, update posts "updateDocOrder_" plus
                    // the comma-joined element ids in their new order. Example:
                    // "updateDocOrder_f2,f1". Those ids are the fragment ids that
                    // BuildSelectedFragmentsHTML writes into each li.
                    functionlib = functionlib + "<script>$(function() {$( \"#sortable\" ).sortable({update: function(event, ui) {window.external.notify('updateDocOrder_' + $(this).sortable('toArray').toString());}});$( \"#sortable\" ).disableSelection();}); </script>";
                    functionlib = functionlib + "<script>";
                    functionlib = functionlib + CLEARTEXTFUNCT;
                    functionlib = functionlib + ERRORTEXTFUNCT;
                    functionlib = functionlib + VALIDATETEXTFUNCT;
                    functionlib = functionlib + ADJUSTTEXTAREAFUNCTION;
                    functionlib = functionlib + "</script>";
                    // The prefix goes in front of the content, so the doctype ends up as the first
                    // thing in the document.
                    html = functionlib + html;
                    _html = html;
                }
            }
            else
            {
                html = _html;
            }

            //Here we need to go build the summary objects
            if (!string.IsNullOrEmpty(_html))
            {
                // Token summaries are rebuilt from _html on every call whenever it is non-empty,
                // not only on the first build.
                await GetTokensForEmail();
            }

            if (!processHTML || (_entryPointModule != null && _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.EMPreviewEmailTemplate))
            {
                return html;
            }
            else
            {
                html = await getTokenProcessedHtml(html);
            }
            return html;
        }

        /// <summary>
        /// Returns the attachment field content as a string. Returns null when resolving the
        /// service or the call throws; the failure is logged with the object, id and field.
        /// </summary>
        public async Task<string> GetAttachmentFieldValue(string objectName, string objectId, string fieldName, string fileHandle)
        {
            try
            {
                var attachmentService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
                return await attachmentService.GetAttachmentFieldString(objectName, objectId, fieldName, fileHandle);
            }
            catch (Exception ex)
            {
                Logger.WriteException($"GetAttachmentFieldValue failed. Object: {objectName} Id: {objectId} Field: {fieldName}", ex);
            }

            return null;
        }

        /// <summary>
        /// Hands the HTML to ExternalAnchorLink together with the account id (empty when there is
        /// no account) and the current user's id, and returns the rewritten HTML.
        /// </summary>
        private string PrepareExternalLinks(string inputHtml, MAccount acct)
        {
            string accountId = acct == null ? string.Empty : acct.id;
            return new ExternalAnchorLink(inputHtml, accountId, _metadataProvider.GetUserInfo().userId).GetHtml();
        }

        /// <summary>
        /// Builds an inline CSS string for a text area: fixed font and line height, 318px width,
        /// auto height with no resize or scrollbars, and a light rounded border. For errors a
        /// thicker colored border-bottom is appended after the base border, so it overrides only
        /// that edge.
        /// </summary>
        private string ApplyCustomTextStyle(bool isError, string text)
        {
            var length = text.Length;
            StringBuilder style = new StringBuilder(
                $"font-family:'Segoe UI','Segoe UI Variable',system-ui,sans-serif; " +
                $"font-size:14px; font-style:normal; font-weight:400; line-height:20px; " +
                $"width:318px; height:auto; resize:none; overflow:hidden; " +
                $"border-radius:4px; border:1px solid rgba(0, 0, 0, 0.06); background:rgba(255, 255, 255, 0.70);"
            );

            if (isError)
            {
                style.Append(
                    $" border-bottom:2px solid #C42B1C;"
                );
            }

            return style.ToString();
        }

        /// <summary>
        /// Recomputes each FormattedValue from its BaseValue by passing every _embeddedTokenRegex
        /// match through replaceEmbeddedTokens. BaseValue is never changed, so repeated calls give
        /// fresh results instead of nesting replacements.
        /// </summary>
        private void UpdateSubjectList()
        {
            foreach (VMSubjectInfo subjectInfo in SubjectList)
            {
                subjectInfo.FormattedValue = _embeddedTokenRegex.Replace(subjectInfo.BaseValue, replaceEmbeddedTokens);
            }
        }

        /// <summary>
        /// A null record gives null. Otherwise the account__v value, which may itself be null, is
        /// handed to the lookup fetcher.
        /// </summary>
        private MAccount EMTryGetMAccount(SObject sObj)
        {
            if (sObj == null)
            {
                return null;
            }
            var accountId = sObj.GetValue("account__v") as string;
            return LookupDataFetcher.DataFetcher.GetMAccount(accountId);
        }

        /// <summary>
        /// Returns the capture_datetime__v of the consent record related to this account and email
        /// address. Returns null when the account is missing, the email is empty, or no such record
        /// exists.
        /// </summary>
        private DateTime? EMGetMCCaptureDateTime(MAccount account, string emailAddress)
        {
            if (account == null || string.IsNullOrEmpty(emailAddress))
            {
                return null;
            }
            var mcRecord = getRelatedMCConsent(account, emailAddress);
            if (mcRecord != null)
            {
                return mcRecord.capture_datetime__v;
            }

            return null;
        }

        /// <summary>
        /// Always asks for config values with the AccountDetail entry point, whatever the current
        /// entry point is. Any exception produces an empty string.
        /// </summary>
        private async Task<string> EMGetConfigValues(MAccount macct, IEnumerable<SObject> eventManagementObjs)
        {
            try
            {
                return await GetConfigValues(macct, eventManagementObjs, ApprovedEmailEntryPoint.AccountDetail);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private string GetTokenTextFromSObject(string tokenContents, IEnumerable<SObject> sObjs)
        {
            return string.Empty;
        }

        /// <summary>
        /// tokenContents is a ";;"-separated list of "object.field" parts; parts without exactly
        /// one dot are ignored. Returns the label of the first field listed for the first record
        /// whose SObjName appears in that list. Example: "account__v.name__v;;call2__v.status__v"
        /// with only a call2__v record returns the label of status__v.
        /// </summary>
        private string GetTokenTextLabelFromSObject(string tokenContents, IEnumerable<SObject> sObjs)
        {
            if (sObjs == null || string.IsNullOrEmpty(tokenContents))
            {
                return string.Empty;
            }

            var sObjFieldDict = new Dictionary<string, List<string>>();

            string[] tokenReps = tokenContents.Split(new string[] { ";;" }, StringSplitOptions.None);
            foreach (string rep in tokenReps)
            {
                var interimTokenContents = rep.Split('.');
                if (interimTokenContents.Length == 2)
                {
                    if (!sObjFieldDict.ContainsKey(interimTokenContents[0]))
                    {
                        sObjFieldDict.Add(interimTokenContents[0], new List<string>());
                    }
                    // Repeated object names share one list, with fields kept in the order they
                    // appear in the token.
                    sObjFieldDict[interimTokenContents[0]].Add(interimTokenContents[1]);
                }
            }
            foreach (SObject sObj in sObjs)
            {
                if (sObj == null || !sObjFieldDict.ContainsKey(sObj.SObjName))
                {
                    continue;
                }
                foreach (string sObjFieldName in sObjFieldDict[sObj.SObjName])
                {
                    Field fieldDef = _metadataProvider.GetFieldDefn(sObj.SObjName, sObjFieldName, true);
                    // Returns on the first listed field, so later fields and records are never
                    // consulted. A missing definition gives an empty string rather than a search
                    // of the next field.
                    return fieldDef?.Label ?? string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Parses tokens exactly like GetTokenTextLabelFromSObject. Returns true only when that
        /// same first field of the first matching record has a definition, so the two methods agree
        /// on which field they examine.
        /// </summary>
        private bool IsTokenTextLabelFromSObjectValid(string tokenContents, IEnumerable<SObject> sObjs)
        {
            if (sObjs == null || string.IsNullOrEmpty(tokenContents))
            {
                return false;
            }

            var sObjFieldDict = new Dictionary<string, List<string>>();

            string[] tokenReps = tokenContents.Split(new string[] { ";;" }, StringSplitOptions.None);
            foreach (string rep in tokenReps)
            {
                var interimTokenContents = rep.Split('.');
                if (interimTokenContents.Length == 2)
                {
                    if (!sObjFieldDict.ContainsKey(interimTokenContents[0]))
                    {
                        sObjFieldDict.Add(interimTokenContents[0], new List<string>());
                    }
                    sObjFieldDict[interimTokenContents[0]].Add(interimTokenContents[1]);
                }
            }
            foreach (SObject sObj in sObjs)
            {
                if (sObj == null || !sObjFieldDict.ContainsKey(sObj.SObjName))
                {
                    continue;
                }
                foreach (string sObjFieldName in sObjFieldDict[sObj.SObjName])
                {
                    Field fieldDef = _metadataProvider.GetFieldDefn(sObj.SObjName, sObjFieldName, true);
                    return fieldDef != null;
                }
            }
            return false;
        }

        private bool IsEeventManagementToken(string tokensContent)
        {
            return false;
        }

        /// <summary>
        /// In preview mode each fragment becomes a table row holding its token-processed HTML.
        /// Otherwise the fragments become items in the sortable list, or a message asking the user
        /// to select documents when none are selected and the template allows documents.
        /// customContentReplayIndices is passed through to each fragment's token processing.
        /// </summary>
        private async Task<string> BuildSelectedFragmentsHTML(Dictionary<string, int> customContentReplayIndices)
        {
            StringBuilder fragHtml = new StringBuilder();

            if (!IsPreviewMode)
            {
                if (_SelectedFragments.Count == 0 && _EmailTemplate != null && _EmailTemplate.email_allows_documents__v)
                {
                    fragHtml.Append("<div style=\"color:red;\">").Append(MessageManager.getMessageCatalogWithDefault("NO_DOCUMENTS", MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Select Documents to Share")).Append("</div>");
                }
                else
                {
                    fragHtml.Append("<tr><td>");
                    fragHtml.Append("<ul id='sortable' style=\"list-style-type: none;touch-action: none;padding-left: 0px; margin-left: 0px;\">");
                }
            }

            foreach (var _fragment in _SelectedFragments)
            {
                if (IsPreviewMode)
                {
                    fragHtml.Append("<tr><td>");
                    if (!string.IsNullOrEmpty(_fragment.EmailFragmentHTML))
                    {
                        // Fragment HTML is processed with the fragment's Id and the shared replay
                        // indices, so custom content inside fragments is resolved per fragment.
                        string clmFragHtml = await getTokenProcessedHtml(_fragment.EmailFragmentHTML, false, _fragment.Id, false, true, customContentReplayIndices);
                        fragHtml.Append(clmFragHtml);
                    }
                    else
                    {
                        fragHtml.Append("");
                    }
                    fragHtml.Append("</td></tr>");
                }
                else
                {
                    // Each li id is the fragment id, which the sortable update message reports
                    // back. The remove icon posts "RemoveFragmentClicked_" plus that id on
                    // mousedown. Both icons are embedded as Base64 PNG data URIs.
                    fragHtml.Append("<li id='").Append(_fragment.Id).Append("' class=\"ui-state-default\" ");
                    fragHtml.Append("style=\"border:2px solid;padding:5px;margin:2px;background-color:#F8F8F8;border-color:#7D7D7D;color:black;\">");
                    fragHtml.Append("<table><tr width=100%><td width=1%>");
                    fragHtml.Append("<img style=\"vertical-align:middle;margin-right: 10px;padding: 5px;\" onmousedown=\"window.external.notify('RemoveFragmentClicked_").Append(_fragment.Id).Append("')\" src=\"data:image/png;base64,").Append(_removeIcon).Append("\" />");
                    fragHtml.Append("</td>");
                    fragHtml.Append("<td nowrap><span style=\"color:black;font-size:12px;font-family:Segoe,'Segoe UI';overflow: hidden;text-overflow: ellipsis;\">").Append(_fragment.FragmentName).Append(". ");
                    fragHtml.Append(_fragment.Description).Append("</span></td>");
                    fragHtml.Append("<td width=1%>");
                    fragHtml.Append("<img style=\"vertical-align:middle;\" src=\"data:image/png;base64,").Append(_reorderIcon).Append("\" />");
                    fragHtml.Append("</td></tr></table>");
                    fragHtml.Append("</li>");
                }

            }
             
            // The list is closed only when at least one fragment was written into it.
            if (!IsPreviewMode && _SelectedFragments.Count > 0)
            {
                fragHtml.Append("</ul>");
                fragHtml.Append("</td></tr>");
            }
            return fragHtml.ToString();
        }

        /// <summary>
        /// Returns the picklist label for a picklist field value. For any other field type, or when
        /// no field definition is found, the raw value comes back unchanged.
        /// </summary>
        private string CheckPickListVal(string SObjectName, string fldName, string fldValue)
        {
            var fieldDefn = _metadataProvider.GetFieldDefn(SObjectName, fldName, true);
            string slObjectValueLabel = fldValue;
            if (fieldDefn != null && fieldDefn.Type == FieldType.Picklist)
            {
                slObjectValueLabel = ValueFormatter.ValueToPicklistLabel(fldValue, fieldDefn);
            }
            return slObjectValueLabel;
        }

        /// <summary>
        /// Replaces the current selection with fragments built from ClmPresentationShortLinks. The
        /// count is capped at _MaximumFragments when that value is positive; zero or less means no
        /// cap. Example: a cap of 2 with 3 links stops when i reaches 3, giving 2 fragments. The
        /// links are then cleared, including any beyond the cap, so a second call does nothing.
        /// </summary>
        public void ProcessClmPresentationFragments()
        {
            if(ClmPresentationShortLinks == null || ClmPresentationShortLinks.Count == 0)
            {
                return;
            }
            
            _SelectedFragments.Clear();
            int i = 0;
            foreach (var result in ClmPresentationShortLinks)
            {
                i++;
                if (_MaximumFragments > 0 && _MaximumFragments < i)
                {
                    break;
                }

                EmailClmPresentationFragmentSummary fragment = new EmailClmPresentationFragmentSummary
                {
                    ShortLinkInfo = result,
                    FragmentName = GetClmPresentationFragmentName(result.ClmPresentation),
                    Id = result.ShareablePresentationId,
                    IsActive = true,
                };
                // The link HTML is built after the other properties are set, because
                // BuildClmLinkHtml receives the whole fragment.
                fragment.EmailFragmentHTML = BuildClmLinkHtml(fragment, true);
                _SelectedFragments.Add(fragment);
            }
            ClmPresentationShortLinks.Clear();
        }

        private string GetClmPresentationFragmentName(LogicalPresentation clmPresentation)
        {
            if (clmPresentation == null)
            {
                return string.Empty;
            }

            // ExternalDisplayName is preferred; Name is used when it is blank or whitespace.
            return string.IsNullOrWhiteSpace(clmPresentation.ExternalDisplayName) ? clmPresentation.Name : clmPresentation.ExternalDisplayName;
        }

        /// <summary>
        /// Restores the selection from _preSelectedFragmentIds a single time and then nulls the
        /// list. Results are appended to _SelectedFragments in the order of the preselected ids,
        /// and ids that match nothing are skipped.
        /// </summary>
        public void ProcessPreSelectedFragments()
        {
            if (_preSelectedFragmentIds != null && _preSelectedFragmentIds.Count > 0)
            {
                // When creating a new email or editing a saved one, inactive, frozen and
                // hard-locked fragments are included so that earlier choices still resolve.
                var includeInactive = IsCreateNew || IsEditSaved;
                var includeFrozen = includeInactive;
                var includeHardLock = includeInactive;
                var currentFragments = VMAddFragments.GetFragments(_EmailTemplate, includeInactive, includeFrozen, includeHardLock) ?? new List<SObject>();

                var currentFragmentsList = new List<IEmailFragmentSummary>();
                int iSeqOut = 0;
                currentFragmentsList.AddRange(VMAddFragments.ToEmailFragmentSummary(currentFragments.Where(x => _preSelectedFragmentIds.Contains(x.id)).ToList(), new List<string>(), ref iSeqOut));

                if (!IsDraft)
                {
                    var clmPresentationIds = new List<string>();
                    if (ExistingConfig != null && ExistingConfig.TryGetValue(PresentationIdsConfigKey, out var existingPresentationIds))
                    {
                        var presentationIds = existingPresentationIds?.Value<string>();
                        if (presentationIds != null)
                        {
                            // Both config values are ";;"-separated lists, trimmed and with empty
                            // entries dropped. They pair up by position, so they are used only
                            // when the counts match. Example: two ids with two links give two
                            // fragments; one id with two links gives none.
                            clmPresentationIds = presentationIds.Split(";;", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
                        }
                    }

                    var clmWebLinks = new List<string>();
                    if (ExistingConfig != null && ExistingConfig.TryGetValue(ClmWebLinksConfigKey, out var existingClmWebLinks))
                    {
                        var webLinks = existingClmWebLinks?.Value<string>();
                        if (webLinks != null)
                        {
                            clmWebLinks = webLinks.Split(";;", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
                        }
                    }
                    if (clmPresentationIds.Count == clmWebLinks.Count)
                    {
                        for (int i = 0; i < clmPresentationIds.Count; i++)
                        {
                            var id = clmPresentationIds[i];
                            var html = clmWebLinks[i];
                            currentFragmentsList.Add(new EmailClmPresentationFragmentSummary
                            {
                                Id = id,
                                EmailFragmentHTML = html,
                            });
                        }
                    }
                }
                
                
                foreach (var preSelectedFragmentId in _preSelectedFragmentIds)
                {
                    // Template fragments were added before the CLM ones, so if an id appears in
                    // both, FirstOrDefault picks the template fragment.
                    var matchingFragment = currentFragmentsList.FirstOrDefault(x => x.Id == preSelectedFragmentId);
                    if (matchingFragment != null)
                    {
                        _SelectedFragments.Add(matchingFragment);
                    }
                }
                

                _preSelectedFragmentIds = null;
            }
        }

        /// <summary>
        /// Matching ignores case. The meeting tokens are allowed only for the RemoteMeeting and
        /// Email entry points. ADDTOCALENDAR is also allowed for MedicalEvent and MSTeams, and
        /// INSERTSIGNATURE only for MedicalEvent. Every other token falls through to IsSubjectToken
        /// with fromConfig set, which makes any valid reference token a config token.
        /// </summary>
        private bool IsConfigToken(string token)
        {
            var upperName = token.ToUpper();
            // Arbitrary Content: CUSTOMCONTENT, CUSTOMCONTENT_000, CUSTOMCONTENT_000_MM
            if (upperName.StartsWith("CUSTOMCONTENT"))
            {
                return true;
            }
            switch (upperName)
            {
                case "TIMEZONE":
                case "CUSTOMTEXT":
                case "CUSTOMRICHTEXT":
                case "REQUIRESREVIEW":
                case "USERPHOTO":
                case "PARENTCALLDATETIME":
                    return true;
                case "INSERTZOOMDIALINNUMBERS":
                case "INSERTENGAGEANDZOOMJOINURL":
                    // With no entry point module, ?. yields null, which never equals an enum
                    // value, so the result is false.
                    return _entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting || _entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.Email;
                case "ADDTOCALENDAR":
                    return AllowMedicalEventTokens() || _entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting || _entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.MSTeams || _entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.Email;
                case "INSERTSIGNATURE":
                    return AllowMedicalEventTokens();
                default:
                    return IsSubjectToken(token, fromConfig: true);
            }
        }

        private bool AllowMedicalEventTokens()
        {
            return _entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.MedicalEvent;
        }

        /// <summary>
        /// Returns true for reference tokens whose field is time-only, Date or DateTime, and for
        /// PARENTCALLDATETIME. A reference token whose field cannot be resolved returns false.
        /// </summary>
        private bool IsDateTimeToken(string token)
        {
            if (IsValidReferenceFormat(token))
            {
                Field fieldDef = FindFieldFromToken(token);
                if (fieldDef == null)
                {
                    return false;
                }
                // We pay attention to isTimeOnly and type to avoid calling IsDateTimeOnly and IsDateTime
                // just because they're evaluated from the actual field type
                if(fieldDef.IsTimeOnly)
                {
                    return true;
                }
                return (fieldDef.Type == FieldType.Date || fieldDef.Type == FieldType.DateTime);
            }
            else if(token.ToUpper() == "PARENTCALLDATETIME")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For reference-format tokens: true with fromConfig, without looking up the field; also
        /// true when the field cannot be resolved; otherwise true unless the field is LongText.
        /// Other tokens must appear in the fixed list below. Only bare CUSTOMCONTENT is listed
        /// here, so "CUSTOMCONTENT_001" returns false here even though IsConfigToken accepts it by
        /// prefix.
        /// </summary>
        private bool IsSubjectToken(string token, bool fromConfig = false)
        {
            if (IsValidReferenceFormat(token))
            {
                if (fromConfig)
                {
                    return true;
                }
                Field fieldDef = FindFieldFromToken(token);
                if (fieldDef == null)
                {
                    return true;
                }
                return fieldDef.Type != FieldType.LongText;
            }
            switch (token.ToUpper())
            {
                case "TIMEZONE":
                case "ACCTITLE":
                case "ACCFNAME":
                case "ACCLNAME":
                case "USERNAME":
                case "ACCCREDENTIALS":
                case "USEREMAILADDRESS":
                case "PARENTCALLDATETIME":
                case "CUSTOMCONTENT":
                    return true;
                default:
                    return false;
            }
        }

        private bool IsValidReferenceFormat(string token)
        {
            // Plain aliases come back unchanged from TranslateToken and match none of these
            // prefixes; other tokens are checked in their translated form.
            var tokenIn = TranslateToken(token).ToUpper();
            // The account, user, approved document and user detail prefixes are always accepted.
            // Medical inquiry needs the MedicalInquiry or Email entry point, and call2 needs CALL,
            // MSTeams, RemoteMeeting, CLM or Email. Event attendee and medical event need
            // MedicalEvent or Email. Without an entry point module, only the first four prefixes
            // are accepted.
            if (tokenIn.StartsWith("ACCOUNT__V.") || tokenIn.StartsWith("USER__SYS.")
                || tokenIn.StartsWith("APPROVED_DOCUMENT__V.") || tokenIn.StartsWith("USER_DETAIL__V.")
                || (_entryPointModule != null && (((_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry || _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email) && tokenIn.StartsWith("MEDICAL_INQUIRY__V."))
                    || ((_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.CALL || _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MSTeams || _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting || _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.CLM || _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email) && tokenIn.StartsWith("CALL2__V."))
                    || ((tokenIn.StartsWith("EVENT_ATTENDEE__V.") || tokenIn.StartsWith("MEDICAL_EVENT__V.")) && (AllowMedicalEventTokens() || _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email)))))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The listed plain tokens are returned unchanged, in their original casing; every other
        /// token is passed to TranslateObjectToken.
        /// </summary>
        private string TranslateToken(string token)
        {
            var upperName = token.ToUpper();
            if (upperName == "ACCTITLE" ||
                upperName == "ACCFNAME" ||
                upperName == "ACCLNAME" ||
                upperName == "ACCCREDENTIALS" ||
                upperName == "USERNAME" ||
                upperName == "USEREMAILADDRESS" ||
                upperName == "USERPHOTO" ||
                upperName == "TIMEZONE" ||
                upperName == "INSERTSIGNATURE" ||
                upperName == "INSERTZOOMDIALINNUMBERS" ||
                upperName == "INSERTENGAGEANDZOOMJOINURL" ||
                upperName == "PARENTCALLDATETIME")
            {
                return token;
            }
            return TranslateObjectToken(token);
        }
    }
}
