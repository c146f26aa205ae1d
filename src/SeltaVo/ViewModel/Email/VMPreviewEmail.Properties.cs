/*
 * Supplies the bindable state and helper logic for a screen that previews and sends an approved
 * email to one or more accounts. Labels come from the message catalog with English fallbacks, and
 * several of them embed the count of valid email accounts. Button visibility and send enablement
 * are derived from preview mode, template tokens, fragment selection, and the alert levels on the
 * page and on each account. The Bcc entry box turns typed text into address pills within a
 * 255-character total. The template record is loaded and then drives subject parsing, token
 * loading, product lookup and validation, while a saved email is either opened for editing or
 * answered with validation dialogs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using ReactiveUI.Fody.Helpers;
using SeltaVo.ViewModel.Common;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Email.Models;
using SeltaVo.Utils;
using MelneDor.Common;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.ApprovedEmails;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Universal;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI.Notifications;
using Microsoft.Windows.AppNotifications.Builder;
using Microsoft.Windows.AppNotifications;
using Newtonsoft.Json;
using VDocument.PurePdf;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils.Log;
using MelneDor.Common.Sync;
using Vanara.PInvoke;
using SeltaVo.View.Controls.Email;
using System.Collections.Immutable;
using static QRCoder.PayloadGenerator;
using SeltaVo.View;
using SeltaVo.ViewModel.CRM.VqlStudio;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        #region Properties

        /// <summary>
        /// Plain stored value with no change notification, so bindings are not refreshed when it is
        /// replaced.
        /// </summary>
        public JObject ExistingConfig
        {
            get { return _ExistingConfig; }
            set { _ExistingConfig = value; }
        }

        /// <summary>
        /// Read-only view of the subject style. SelectedSubject branches on it: Default replaces
        /// subject tokens, and PickList refreshes the subject list.
        /// </summary>
        public SubjectStyle SubjectStyle => _SubjectStyle;

        public ObservableCollection<VMSubjectInfo> SubjectList => _subjectList;

        public List<AccountEmailInfo> EmailList { get; set; }

        /// <summary>
        /// The value is always stored. Notifications for this property and its dependents (labels,
        /// glyph, Add Documents visibility, subject, subject validity, edit button) are raised only
        /// when _shouldRaisePropertyChanged is set, so the UI is not refreshed by assignments made
        /// while it is off.
        /// </summary>
        public bool IsPreviewMode
        {
            get
            {
                return _IsPreviewMode;
            }
            set
            {
                _IsPreviewMode = value;
                if (_shouldRaisePropertyChanged)
                {
                    RaisePropertyChanged("IsPreviewMode");
                    RaisePropertyChanged("PreviewLabel");
                    RaisePropertyChanged("PreviewGlyph");
                    RaisePropertyChanged("ShowAddDocument");
                    RaisePropertyChanged("SelectedSubject");
                    RaisePropertyChanged("IsValidSubject");
                    OnPropertyChanged(nameof(IsEditButtonVisible));
                }
            }
        }

        /// <summary>
        /// Notifies only on a real change, and also raises ShowAddDocument because that property
        /// reads the same field.
        /// </summary>
        protected bool HasEmailFragTag
        {
            get { return _hasEmailFragTag; }
            set
            {
                if (_hasEmailFragTag != value)
                {
                    _hasEmailFragTag = value;
                    RaisePropertyChanged("ShowAddDocument");
                    RaisePropertyChanged("HasEmailFragTag");
                }
            }
        }

        /// <summary>
        /// Each label getter asks the message catalog for the entry with the given key and category
        /// and falls back to the English literal when the catalog has no entry.
        /// </summary>
        public string AttachFileLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ATTACH_FILE, MessageCatalogConstants.MSG_CAT_COMMON, "Attach File");
            }
        }

        public string PreviewLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_PREVIEW_EMAIL, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Preview");
            }
        }

        /// <summary>
        /// Appends the valid-account count in parentheses, so three valid accounts give "Schedule
        /// Send (3)". Count() runs again on every read.
        /// </summary>
        public string ScheduleSendLabel
        {
            get
            {
                return
                    $"{MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_SCHEDULE_SEND, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Schedule Send")} ({_validEmailAccounts.Count()})";
            }
        }

        /// <summary>
        /// Returned unformatted: the {0} and {1} placeholders are left for the caller to fill.
        /// </summary>
        public string ScheduledForLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_SCHEDULED_INFOBOX, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Scheduled for {0} at {1}.");
            }
        }

        public string RescheduleLabel
        {
            get
            {
                return
                    $"{MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_RESCHEDULE_V, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Reschedule")} ({_validEmailAccounts.Count()})";
            }
        }

        public string CancelScheduledSendLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_CANCEL_SCHEDULE_V, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Cancel Schedule");
            }
        }

        public string UnscheduleLabel
        {
            get
            {
                return $"{MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_UNSCHEDULE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Unschedule")} ({_validEmailAccounts.Count()})";
            }
        }

        /// <summary>
        /// The text keeps its {0} placeholder. SendNowLabel fills it with the valid-account count.
        /// </summary>
        public string SendNowMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_SEND_NOW, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Send Now ({0})");
            }
        }

        public string SaveAsDraftLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_DRAFT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Save as Draft");
            }
        }

        /// <summary>
        /// Blocked only when the email is scheduled and has a scheduled time. Otherwise
        /// availability follows ApprovedEmailUtils.CheckSaveAsDraftAvailability.
        /// </summary>
        public bool IsSaveAsDraftAvailable
        {
            get
            {
                return !(ScheduledTime != null && IsScheduled) && ApprovedEmailUtils.CheckSaveAsDraftAvailability();
            }
        }

        /// <summary>
        /// Formats SendNowMessage with the valid-account count, so two valid accounts give "Send
        /// Now (2)" with the default text.
        /// </summary>
        public string SendNowLabel
        {
            get
            {
                return String.Format(SendNowMessage, _validEmailAccounts.Count());
            }
        }

        /// <summary>
        /// True only when the template has a fragment tag and the screen is not in preview mode.
        /// Both the IsPreviewMode and HasEmailFragTag setters raise it.
        /// </summary>
        public bool ShowAddDocument
        {
            get { return _hasEmailFragTag && !_IsPreviewMode; }
        }

        /// <summary>
        /// Returns true as soon as any of four conditions holds, in this order: a custom-text token
        /// is used, user Bcc is enabled, the template has a fragment tag, or the subject style is
        /// not Default.
        /// </summary>
        public bool ShowPreviewButton
        {
            get
            {
                // Token names are upper-cased before comparison, so "customText" and
                // "CustomRichText" both match.
                if (_UsedTokens.Any(x => x.ToUpper() == "CUSTOMTEXT" || x.ToUpper() == "CUSTOMRICHTEXT")) return true;

                if (IsUserBccEnabled) return true;

                if (HasEmailFragTag) return true;

                if (_SubjectStyle != SubjectStyle.Default) return true;

                return false;
            }
        }

        /// <summary>
        /// True only when no page-level alert is an Error and at least one account has no Error
        /// alert. A null or empty alert list counts as having none. Example: page alerts that are
        /// only warnings, one account with an Error and one with only warnings give true.
        /// </summary>
        public bool SendEnabled
        {
            get
            {
                bool validEmailAccounts = false;

                if (_errorMessages.All(x => x.Level != EmailAlertLevel.Error) & EmailList.Any(x => x.DisplayAlerts == null || x.DisplayAlerts.Count == 0 || x.DisplayAlerts.All(y => y.Level != EmailAlertLevel.Error)))
                    validEmailAccounts = true;

                return validEmailAccounts;
            }
        }

        /// <summary>
        /// Its own change is always raised, but FormattedEmail, which embeds the name, is raised
        /// only when _shouldRaisePropertyChanged is set.
        /// </summary>
        public string AccountName
        {
            get { return _accountName; }
            set
            {
                _accountName = value;
                RaisePropertyChanged("AccountName");
                if (_shouldRaisePropertyChanged)
                {
                    RaisePropertyChanged("FormattedEmail");
                }
            }
        }

        /// <summary>
        /// Raising SelectedSubject makes bindings read the getter again, which reruns token
        /// replacement against the new account.
        /// </summary>
        public MAccount Account
        {
            get { return _account; }
            set
            {
                _account = value;

                /// if the user changes the account, the subject needs to be updated to reflect the new account
                RaisePropertyChanged("SelectedSubject");
            }
        }

        /// <summary>
        /// The getter has side effects. With the Default style and at least one subject token,
        /// every read calls GetTokenReplacedSubject for the current Account. With PickList, every
        /// read calls UpdateSubjectList before returning the stored subject.
        /// </summary>
        public VMSubjectInfo SelectedSubject
        {
            get
            {
                /// When using the default subject type and there are subject tokens in the subject,
                /// the subject tokens need to be replaced with actual values.
                if (SubjectStyle == SubjectStyle.Default && _SubjectTokens.Count > 0)
                {
                    GetTokenReplacedSubject(Account);
                }
                if (SubjectStyle == SubjectStyle.PickList)
                {
                    UpdateSubjectList();
                }

                return _selectedSubject;
            }
            set
            {
                // With the Default style the assigned value is discarded and the stored subject
                // stays. The change notification and RunValidation still run for every style.
                if (SubjectStyle != SubjectStyle.Default)
                {
                    _selectedSubject = value;
                }

                RaisePropertyChanged("SelectedSubject");
                RunValidation();

            }
        }

        public int SubjectMaxLength => _subjectMaxLength;

        /// <summary>
        /// The account name is followed by the selected email in parentheses. _selectedEmail is not
        /// notified here; only AccountName raises this property.
        /// </summary>
        public string FormattedEmail
        {
            get
            {
                return String.Format("{0} ({1})", _accountName, _selectedEmail);
            }
        }

        public string AddDocumentLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_ADD_DOCUMENTS, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Add Documents");
            }
        }

        public string SlideToSendLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_SLIDE_TO_SEND_TEXT,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "Slide to send"
                );
            }
        }

        public String ToLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_TO, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "To");
            }
        }

        public string SubjectLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_SUBJECT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Subject");
            }
        }

        public string CancelLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        /// <summary>
        /// Null until GetTemplateDocument has found the template record.
        /// </summary>
        public String TemplateName
        {
            get
            {
                return (_EmailTemplate == null) ? null : _EmailTemplate.name__v;
            }
        }

        /// <summary>
        /// Gets the list of error messages.
        /// </summary>
        public ObservableCollection<EmailPageAlert> ErrorMessages
        {
            get { return _errorMessages; }
        }

        /// <summary>
        /// Notifies only on a real change. SearchCompleted sets it to false when the document
        /// picker finishes.
        /// </summary>
        public bool ShowFragmentsOpen
        {
            get { return _showFragmentsOpen; }
            set
            {
                if (_showFragmentsOpen != value)
                {
                    _showFragmentsOpen = value;
                    RaisePropertyChanged("ShowFragmentsOpen");
                }
            }
        }

        /// <summary>
        /// Three-state input. Null removes the last pill, but only when the entry box is empty and
        /// at least one pill exists. False does nothing. True commits the typed text through
        /// CreateBcc.
        /// </summary>
        private void CheckBcc(bool? checkit)
        {
            if (checkit == null)
            {
                if (BccEntry.Length == 0 && BCCAddresses.Count > 0)
                {
                    // Delete the last displayed email address.  This allows the removal of a pill
                    // with the backspace key.
                    BCCAddresses.RemoveAt(BCCAddresses.Count - 1);
                }
            }
            else
            {
                if (checkit == false)
                {
                    return;
                }
                CreateBcc();
            }
        }

        /// <summary>
        /// The total counts each pill's display length, plus one per pill, plus the entry, and the
        /// entry is cut so the total lands on 255. Example: pills of 3 and 2 characters and a
        /// 250-character entry give 3+2+2+250=257, so stringEnd is 250-2=248 and the new total is
        /// 255.
        /// </summary>
        private void TrimBccEntry()
        {
            int total = BCCAddresses.Sum(x => x.DisplayInfo.Length) + BCCAddresses.Count + _bccEntry.Length;
            var stringEnd = _bccEntry.Length - (total - 255);
            BccEntry = _bccEntry.Substring(0, stringEnd);
        }

        /// <summary>
        /// Clears the invalid flag first, so blank input leaves it valid and adds nothing.
        /// _isBccEmailValid becomes false only for non-blank text that is not a valid email.
        /// </summary>
        private void CreateBcc()
        {
            _isBccEmailValid = true;

            string email = BccEntry.Trim();

            // Remove ',' (comma) from the end of the string
            if (email.EndsWith(","))
            {
                // Only one trailing comma is removed, so text ending in two commas keeps one and
                // then fails the email check.
                email = email.Remove(email.Length - 1);
            }

            // Uses the same tally as TrimBccEntry but with a strict limit. Existing pills
            // totalling 240 with the separators plus a 15-character address reach 255 and are
            // refused.
            int total = BCCAddresses.Sum(x => x.DisplayInfo.Length) + BCCAddresses.Count + email.Length;
            if (total < 255)
            {
                if (StringUtils.IsValidEmail(email))
                {
                    // DisplayInfo will show up at each pill, TokenText will hold the actual [[token]] when it gets
                    // saved in the json config.
                    var info = new VMBccInfo();
                    info.DisplayInfo = email;
                    BCCAddresses.Add(info);
                    email = String.Empty;
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(email))
                    {
                        string invalid_email_message =
                            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.ERROR_INVALID_EMAIL,
                            MessageCatalogConstants.MSG_CAT_COMMON, "Error: Invalid email.");

                        // The offending text is quoted and shown as the first warning argument,
                        // with the catalog's invalid-email message as the second.
                        string buildErrorMessage = "\"" + email + "\"";

                        // Set before each warning so the Bcc box can regain focus after the popup.
                        _refocusBCC = true;
                        ShowPopupWarning(buildErrorMessage, invalid_email_message);

                        _isBccEmailValid = false;
                    }
                }
            }
            else
            {
                string bcc_limit_reacher =
                    MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_BCC_CHARACTER_LIMIT_REACHED_MESSAGE,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Character limit reached for Bcc recipients.");

                _refocusBCC = true;
                ShowPopupWarning(bcc_limit_reacher, null);
            }

            // On success this empties the box. After either warning it leaves the trimmed text,
            // without its trailing comma, for the user to correct.
            BccEntry = email;
        }

        /// <summary>
        /// Removes the pill only if it is still in the collection, so an item that is already gone
        /// is a no-op.
        /// </summary>
        private void DeleteBccItem(VMBccInfo item)
        {
            if (BCCAddresses.Contains(item))
            {
                BCCAddresses.Remove(item);
            }
        }

        /// <summary>
        /// False while the used-token list has not been loaded. Otherwise it reports whether the
        /// requires-review token is among the used tokens.
        /// </summary>
        public bool RequiresReview
        {
            get
            {
                if (_UsedTokens == null)
                    return false;
                return _UsedTokens.Contains(TOKEN_REQUIRES_REVIEW);
            }
        }

        /// <summary>
        /// Builds the view model for the document picker, or returns null when no slots remain. A
        /// maximum of zero is passed through unchanged. Otherwise CLM presentation fragments use up
        /// the limit first: a maximum of 5 with 2 CLM fragments lets the picker choose 3, and 2 CLM
        /// fragments against a maximum of 2 return null.
        /// </summary>
        public VMAddFragments getNewVMAddFragments()
        {
            UInt32 maximumFragments = _MaximumFragments;

            if (_MaximumFragments > 0)
            {
                if (SelectedClmLinkFragmentCount < _MaximumFragments)
                {
                    maximumFragments = _MaximumFragments - SelectedClmLinkFragmentCount;
                }
                else
                {
                    return null;
                }
            }

            // Passes the ids of approved-document fragments already chosen and the filters saved
            // by the previous SearchCompleted.
            VMAddFragments vmAddFragments = new VMAddFragments(
                _EmailTemplate,
                _SelectedFragments.Where(x => x.FragmentType == EmailFragmentType.ApprovedDocument).Select(x => x.Id),
                (int)maximumFragments, _PrevFilters);

            return vmAddFragments;
        }

        /// <summary>
        /// Converted to UInt32 so it can be compared with and subtracted from _MaximumFragments.
        /// </summary>
        public UInt32 SelectedClmLinkFragmentCount
        {
            get
            {
                return Convert.ToUInt32(_SelectedFragments.Count(x => x.FragmentType == EmailFragmentType.ClmPresentation));
            }
        }

        /// <summary>
        /// Fills the placeholder with the overall maximum, not with the slots left after CLM
        /// fragments.
        /// </summary>
        public string FragmentsLimitError
        {
            get
            {
                return String.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Select no more than {0} document(s)."), this._MaximumFragments);
            }
        }

        public string FragmentsLimitTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Limit Reached");
            }
        }

        public ObservableCollection<EmailPageAlert> RequiredFieldAlerts
        {
            get { return _RequiredFieldAlerts; }
            set { _RequiredFieldAlerts = value; RaisePropertyChanged("RequiredFieldAlerts"); }
        }

        public string RequiredFieldsError
        {
            get { return _RequiredFieldsError; }
            set { _RequiredFieldsError = value; RaisePropertyChanged("RequiredFieldsError"); }
        }

        /// <summary>
        /// Closes the picker and reads its view model from the view's DataContext. It keeps CLM
        /// fragments and replaces every approved-document fragment with the picker's selection. It
        /// then validates before re-rendering the HTML, so the send state reflects the new
        /// selection.
        /// </summary>
        public async Task SearchCompleted(VAddDocumentView vAddDocumentView)
        {
            ShowFragmentsOpen = false;
            var vm = vAddDocumentView.DataContext as VMAddFragments;

            // Saves each filter's chosen label under its field name for the next picker. A later
            // filter with the same field name overwrites an earlier one.
            _PrevFilters = new Dictionary<string, string>();
            foreach (var filter in vm.Filters)
            {
                _PrevFilters[filter.FieldName] = filter.SelectedItem.Label;
            }

            // Dropping the previous document fragments first means that documents deselected in
            // the picker disappear from the email.
            _SelectedFragments.Remove(x => x.FragmentType == EmailFragmentType.ApprovedDocument);

            foreach (var frag in vm.SelectedFragments)
            {
                // Skips any id already in the list, such as one matching a kept CLM fragment or a
                // duplicate in the picker result.
                if (_SelectedFragments.All(x => x.Id != frag.Id))
                {
                    _SelectedFragments.Add(frag);
                }
            }
            // need to run validation to disable the send button if we exceeded the limit
            RunValidation();
            await UpdateHtml();
        }

        /// <summary>
        /// Rebuilds _assocProducts from the template's product and every selected fragment. CLM
        /// fragments add all their key-message products, and the other fragment types add their
        /// single product. The HashSet removes duplicates, so template P1, a document for P1 and a
        /// CLM fragment with P2 and P3 give three ids and "id in (?,?,?)".
        /// </summary>
        private void UpdateAssociatedProducts()
        {
            // reset
            _assocProducts.Clear();

            HashSet<string> productIds = new HashSet<string>();
            productIds.Add(_EmailTemplate.product__v);
            // get product for each selected fragment
            foreach (var frag in _SelectedFragments)
            {
                if (frag is EmailClmPresentationFragmentSummary clmFrag)
                {
                    productIds.UnionWith(clmFrag.KeyMessageProductIDs);
                }
                else
                {
                    productIds.Add(frag.ProductID);
                }
            }

            IDataService service = DataServiceFactory.GetInstance();
            service.ObjectName = "product__v";
            service.SelectFields = new HashSet<string>()
            {
                "name__v"
            };
            // One bind placeholder is generated per id, and the values are bound in the same set
            // order.
            service.WhereClause = $"id in ({String.Join(",", productIds.Select(x => "?"))})";
            service.SetBindVariables(productIds.Cast<object>().ToList());
            // querying for product should be fast, don't background thread it
            service.Execute(true);
            foreach (var obj in service.GetSObjects())
            {
                _assocProducts.Add(obj as MProduct);
            }
        }

        /// <summary>
        /// A saved view goes straight to the edit flow. Otherwise the preview mode is toggled and
        /// the HTML is re-rendered without being awaited.
        /// </summary>
        private async void SwitchEditMode()
        {
            if (IsViewSaved)
            {
                EditEmail();
                return;
            }

            IsPreviewMode = !IsPreviewMode;
            UpdateHtml();
        }

        /// <summary>
        /// Loads the sent-email record for the saved summary. Any error in the stored validation
        /// result shows dialogs instead of navigating.
        /// </summary>
        private void EditEmail()
        {
            var email = GetSentEmail(SavedEmailSummary.id).FirstOrDefault();
            if (_emailValidationResult.Errors.Any())
            {
                ShowValidationErrors(_emailValidationResult, email);
                return;
            }

            NavigateToEdit(email);
        }

        /// <summary>
        /// Shows one dialog per error code, in list order, and every dismiss handler does nothing.
        /// A missing or expired document, a product outside the user's setup, or no call access
        /// offer to discard the email. A newer document version offers to edit with the latest id.
        /// Expired or disallowed fragments are removed before the user is offered the edit page.
        /// </summary>
        private void ShowValidationErrors(EmailValidationResult result, MSentEmail email)
        {
            foreach (var error in result.Errors)
            {
                switch (error)
                {
                    case EmailValidationErrorCode.ApprovedDocumentNotFound:
                        _dialogService.ShowApprovedDocumentExpiredWarning(
                            (s, e) =>
                            {
                                DiscardEmail();
                            },
                            (s, e) =>
                            {
                            });
                        break;
                    case EmailValidationErrorCode.ApprovedDocumentExpired:
                        _dialogService.ShowApprovedDocumentExpiredWarning(
                            (s, e) =>
                            {
                                DiscardEmail();
                            },
                            (s, e) =>
                            {
                            });
                        break;
                    case EmailValidationErrorCode.ApprovedDocumentNewVersionAvailable:
                        _dialogService.ShowNewTemplateAvailableWarning(
                            (s, e) =>
                            {
                                NavigateToEdit(email, result.LatestAvailableApprovedDocumentId);
                            },
                            (s, e) =>
                            {
                            });
                        break;
                    case EmailValidationErrorCode.FragmentExpired:
                        RemoveFragments(result.UnavailableFragmentIds);
                        _dialogService.ShowFragmentsExpiredWarning(
                            (s, e) =>
                            {
                                NavigateToEdit(email);
                            },
                            (s, e) =>
                            {
                            });
                        break;
                    case EmailValidationErrorCode.FragmentNotAllowed:
                        RemoveFragments(result.UnavailableFragmentIds);
                        _dialogService.ShowFragmentsExpiredWarning(
                            (s, e) =>
                            {
                                NavigateToEdit(email);
                            },
                            (s, e) =>
                            {
                            });
                        break;
                    case EmailValidationErrorCode.ProductOrDetailGroupNotInMySetup:
                        _dialogService.ShowTemplateUnavailableWarning(
                            (s, e) =>
                            {
                                DiscardEmail();
                            },
                            (s, e) =>
                            {
                            });
                        break;
                    case EmailValidationErrorCode.NoAccessToCall:
                        _dialogService.ShowTemplateUnavailableWarning(
                            (s, e) =>
                            {
                                DiscardEmail();
                            },
                            (s, e) =>
                            {
                            });
                        break;
                }
            }
            return;
        }

        /// <summary>
        /// Null or empty input returns at once. Pre-selected fragments are reprocessed only when
        /// some ids remain after the removal.
        /// </summary>
        private void RemoveFragments(List<string> fragmentIds)
        {
            if (fragmentIds == null || !fragmentIds.Any())
                return;

            PreSelectedFragmentIds.RemoveAll(f => fragmentIds.Contains(f));

            if (PreSelectedFragmentIds.Any())
            {
                ProcessPreSelectedFragments();
            }
        }

        /// <summary>
        /// Reopens the email with the template it was saved with.
        /// </summary>
        private void NavigateToEdit(MSentEmail email)
        {
            NavigateToEdit(email, email.approved_email_template__v);
        }

        private void NavigateToEdit(MSentEmail email, string templateId)
        {
            // Splits the stored comma-separated ids, trims them and drops empty entries, so " a,
            // ,b" becomes ["a", "b"].
            var selectedFragmentIds =
                email.email_fragments__v.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim() ).ToList();

            // Passes the saved summary's id and object, the chosen template id, the parsed
            // fragment ids and the email's single product wrapped in a list.
            ApprovedEmailUtils.ToEditEmailPage(EmailList,
                new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.Email, null, null, true, null),
                SavedEmailSummary.id,
                SavedEmailSummary, null, true, templateId,
                selectedFragmentIds,
                new List<string>()
                {
                    email.product__v
                },
                null
            );
            return;
        }

        /// <summary>
        /// Queries approved_document__v by _templateId. If no record is found, nothing else runs.
        /// Otherwise the order matters: the subject is parsed, tokens are awaited, products are
        /// gathered from the template, and validation runs only once EmailList has been set.
        /// </summary>
        private async void GetTemplateDocument()
        {
            IDataService service = DataServiceFactory.GetInstance();
            service.ObjectName = "approved_document__v";
            // Selects every property declared directly on MApprovedDocument. DeclaredProperties
            // leaves out inherited properties.
            HashSet<string> fieldsToSelect = new HashSet<string>(typeof(MApprovedDocument).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
            service.SelectFields = fieldsToSelect;
            service.WhereClause = "id = ?";
            service.SetBindVariables(new List<object>() { _templateId });
            service.Execute(true);

            _EmailTemplate = service.GetSObjects().FirstOrDefault() as MApprovedDocument;
            if (_EmailTemplate != null)
            {
                ParseAndProcessSubjectInfo();
                await GetTokensForEmail();
                UpdateAssociatedProducts();
                if (EmailList != null)
                {
                    RunValidation();
                }
            }
        }

        /// <summary>
        /// Runs only when Bcc is enabled and the template has a non-empty bcc__v, and only then
        /// clears the previous admin list. Each comma-separated piece with no token match is kept
        /// as an address if it is a valid email. A piece with exactly one match is kept as a token
        /// if IsSubjectToken accepts it. Any other piece is dropped without a message.
        /// </summary>
        private void ProcessAdminBcc()
        {
            if (IsBccEnabled)
            {
                if (!string.IsNullOrEmpty(_EmailTemplate?.bcc__v))
                {
                    _BCCAdminAddresses.Clear();
                    string[] commaSplitTokens = _EmailTemplate.bcc__v.Split(',');
                    foreach (string email in commaSplitTokens)
                    {
                        var emailTokenTrimmed = email.Trim();
                        var matches = _commandParser.Matches(emailTokenTrimmed);
                        if (matches.Count == 0)
                        {
                            if (StringUtils.IsValidEmail(emailTokenTrimmed))
                            {
                                // DisplayInfo will show up at each pill, TokenText will hold the actual [[token]] when it gets
                                // saved in the json config.
                                var info = new VMBccInfo();
                                info.DisplayInfo = emailTokenTrimmed;
                                _BCCAdminAddresses.Add(info);
                            }
                        }
                        else if (matches.Count == 1)
                        {
                            // Takes the regex group named "Command" from the single match as the
                            // token name.
                            string token = matches[0].Groups["Command"].Value;
                            if (!string.IsNullOrEmpty(token) && IsSubjectToken(token, false))
                            {
                                var info = new VMBccInfo();
                                info.TokenText = token;
                                _BCCAdminAddresses.Add(info);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves each token-based admin Bcc pill to its value for the given account and writes
        /// it to DisplayInfo. Pills holding literal addresses are left unchanged.
        /// </summary>
        private void UpdateBccTokenInfo(MAccount account)
        {
            if (IsBccEnabled)
            {
                foreach (var emailInfo in _BCCAdminAddresses)
                {
                    if (!string.IsNullOrEmpty(emailInfo.TokenText))
                    {
                        var email = GetTokenText(emailInfo.TokenText, account);
                        emailInfo.DisplayInfo = email;
                    }
                }
            }
        }
        #endregion
    }
}
