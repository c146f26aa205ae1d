/*
 * Manages an email being composed: it reads the tokens in the subject and body, works out the test
 * recipient, and saves, discards, unschedules or records emails. ParseAndProcessSubjectInfo and
 * GetTokensForEmail both scan template text with _commandParser. They fill class fields that later
 * steps read: the subject tokens, _UsedTokens, the date formats and the fragment limits. Draft and
 * send requests go to PreviewClickedAction, and a scheduled draft is confirmed first. Discard and
 * unschedule load every email in the same group, mark them discarded, save them in one call and
 * start a sync. SaveReceiptEmail awaits GetTokensForEmail before it builds and saves a new
 * sent-email record.
 */
using CommonServiceLocator;
using HtmlAgilityPack;
using Metadata.SeltaVo.Metadata;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Views;
using MelneDor.Common.Applications.Services;
using SeltaVo.Exceptions;
using SeltaVo.HtmlSanitization;
using SeltaVo.Model;
using SeltaVo.Network.Response;
using SeltaVo.Network.Response.MobileAPI;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Virtualization;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Email
{
	public partial class VMPreviewEmail : TortenexObservableObject
	{
		/// <summary>
		/// Scans the subject for commands. A customText command decides how the subject is shown
		/// and returns at once. Other commands are sorted into tokens to resolve or tokens to
		/// clear, and date tokens also record their format. If there is no customText, the raw
		/// subject becomes the selected subject at the end.
		/// </summary>
		private void ParseAndProcessSubjectInfo()
		{
			if (_EmailTemplate == null)
				return;

			string subject = _EmailTemplate.email_subject__v;

			// Both lists are cleared so that running this again does not pile up tokens.
			// _dateFmtDictionary is not cleared, so its formats build up across calls.
			_SubjectTokens.Clear();
			_ClearSubjectTokens.Clear();

			MatchCollection matches = _commandParser.Matches(subject);

			for (int i = 0; i < matches.Count; i++)
			{
				Match command = matches[i];
				string commandValue = command.Groups["Command"].Value;
				string maxLengthMatch = command.Groups["MaxLength"].Value;
				string defaultTextMatch = command.Groups["DefaultText"].Value;
				string expressionsMatch = command.Groups["Expressions"].Value;

				if (!string.IsNullOrEmpty(commandValue))
				{
					if (commandValue == "customText")
					{
						if (!string.IsNullOrEmpty(expressionsMatch))
						{
							// For example, Expressions "A|B" gives two items and a pick list with
							// "A" selected, while "A" alone gives one item and read-only text.
							string[] items = expressionsMatch.Split('|');
							if (items.Length > 1)
							{
								_subjectList.Clear();
								foreach (string item in items)
								{
									// BaseValue keeps the raw option text. FormattedValue is the
									// same text with its embedded tokens replaced through
									// replaceEmbeddedTokens.
									_subjectList.Add(new VMSubjectInfo {
										BaseValue = item,
										FormattedValue = _embeddedTokenRegex.Replace(item, replaceEmbeddedTokens)
									});
								}
								_selectedSubject = _subjectList[0];
								_SubjectStyle = SubjectStyle.PickList;
							}
							else
							{
								_selectedSubject = new VMSubjectInfo { BaseValue = items[0] };
								_SubjectStyle = SubjectStyle.ReadOnlyText;
							}
						}
						else
						{
							if (!string.IsNullOrEmpty(maxLengthMatch))
							{
								// If the text is not numeric, TryParse leaves the max length at 0.
								_subjectMaxLength = 0;
								int.TryParse(maxLengthMatch, out _subjectMaxLength);
							}
							// The editable case changes the existing _selectedSubject in place, so
							// a subject object must already exist by this point.
							_selectedSubject.BaseValue = defaultTextMatch;
							_selectedSubject.ValidationAction = RunValidation;
							_SubjectStyle = SubjectStyle.EditableText;
						}

						// Clearing here drops tokens gathered from earlier matches. The return
						// skips the last assignment, so the chosen style and subject are kept.
						_SubjectTokens.Clear();
						_ClearSubjectTokens.Clear();
						return;
					}

					// A command that is neither a subject token nor an event-management token is
					// marked to be cleared. The continue skips the date-format step for it.
					if (!IsSubjectToken(commandValue) && !IsEeventManagementToken(commandValue))
					{
						_ClearSubjectTokens.Add(commandValue);
						continue;
					}

					_SubjectTokens.Add(commandValue);

					if (IsDateTimeToken(commandValue))
					{ 
						// Each date token maps to a set of formats taken from the DefaultText
						// group. Two uses with the same format store one entry, and different
						// formats store one entry each.
						if (_dateFmtDictionary.ContainsKey(commandValue))
						{
							_dateFmtDictionary[commandValue].Add(defaultTextMatch ?? string.Empty);
						}
						else
						{
							var fmtSet = new HashSet<string>() { defaultTextMatch ?? string.Empty };
							_dateFmtDictionary[commandValue] = fmtSet;
						}
					}
				}
			}
			
			// This runs only when no customText command was found, so the base value is the whole
			// subject with its tokens still in it.
			_selectedSubject = new VMSubjectInfo { BaseValue = subject };
		}

		
		/// <summary>
		/// Builds one list from the template HTML, each selected fragment's HTML and the template's
		/// fragment attachment file. It scans every piece for commands and keeps limits from the
		/// first insertEmailFragments command only. Config and event-management tokens are
		/// collected with their URL languages, phone languages and date formats.
		/// </summary>
		private async Task GetTokensForEmail()
		{
			// We don't want to continually add tokens for potentially the same account/email.
			_UsedTokens.Clear();

			if (_EmailTemplate == null)
				return;

			// The HTML is loaded only when needed. The second check stops here if loading still
			// produced nothing.
			if (_html == null)
				await GetHtml(false);

			if (_html == null)
				return;

			List<string> htmlPlusFragments = new List<string>();
			htmlPlusFragments.Add(_html);
			htmlPlusFragments.AddRange(from x in _SelectedFragments select x.EmailFragmentHTML);

			if (_EmailTemplate.email_template_fragment_html_file__v != null) 
			{
				// The attachment text is fetched from the template's fragment HTML file field. A
				// null or empty result adds nothing.
				string attachmentFieldStr = await GetAttachmentFieldValue(AttachmentFields.approved_document__v, _EmailTemplate.id, AttachmentFields.email_template_fragment_html_file__v, _EmailTemplate.email_template_fragment_html_file__v);
				if (!string.IsNullOrEmpty(attachmentFieldStr))
				{
					htmlPlusFragments.Add(attachmentFieldStr);
				}
			}

			// This flag spans all HTML pieces, so a second insertEmailFragments, even in a
			// fragment, cannot change limits already set.
			bool foundFragmentTag = false;
			for (int htmlIdx = 0; htmlIdx < htmlPlusFragments.Count; htmlIdx++)
			{
				string html = htmlPlusFragments[htmlIdx].Replace("{{customRichText}}", "{{customRichText}} ");		//added space in custom token to distinguish as custom token and not as custom{custom}

				if (_commandParser.IsMatch(html))
				{
					// first get the fragment token values that we need
					MatchCollection matches = _commandParser.Matches(html);

					for (int i = 0; i < matches.Count; i++)
					{
						Match command = matches[i];
						string commandValue = command.Groups["Command"].Value;

						string maxLengthMatch = command.Groups["MaxLength"].Value;
						string defaultTextMatch = command.Groups["DefaultText"].Value;
						string expressionsMatch = command.Groups["Expressions"].Value;

						if (!string.IsNullOrEmpty(commandValue))
						{
							// This command is compared without regard to case, while every other
							// command check here is an exact match.
							if (string.Compare(commandValue, "insertEmailFragments", StringComparison.CurrentCultureIgnoreCase) == 0)
							{
								if (!foundFragmentTag)
								{
									foundFragmentTag = true;
									_MaximumFragments = 0;
									_MinimumFragments = 0;
									HasEmailFragTag = true;

									// Examples: "1,3" gives minimum 1 and maximum 3. "5" gives
									// maximum 5 and minimum 0. "a,3" or "1," fails a parse and
									// resets both to 0. An empty expression leaves both at 0.
									if (!string.IsNullOrEmpty(expressionsMatch))
									{
										if (expressionsMatch.Contains(","))
										{
											string[] items = expressionsMatch.Split(',');

											if (items.Length > 1)
											{
												if (!(uint.TryParse(items[0], out _MinimumFragments) && uint.TryParse(items[1], out _MaximumFragments)))
												{
													_MaximumFragments = 0;
													_MinimumFragments = 0;
												}

											}
										}
										else if (!uint.TryParse(expressionsMatch, out _MaximumFragments))
										{
											_MaximumFragments = 0;
										}
									}
								}
							}
							else if (IsConfigToken(commandValue) || IsEeventManagementToken(commandValue))
							{
								// URL languages are added for every occurrence in any piece, even
								// empty ones. Phone languages come only from the main template
								// (piece 0) and only when an expression is present.
								if (commandValue == "insertEngageAndZoomJoinURL")
								{
									_urlLanguages.Add(expressionsMatch);
								}
								if (commandValue == "insertZoomDialInNumbers" && htmlIdx == 0 && !string.IsNullOrEmpty(expressionsMatch))
								{
									_phoneLanguages.Add(expressionsMatch);
								}

								if (IsDateTimeToken(commandValue))
								{
									if (_dateFmtDictionary.ContainsKey(commandValue))
									{
										_dateFmtDictionary[commandValue].Add(defaultTextMatch ?? string.Empty);
									}
									else
									{
										var fmtSet = new HashSet<string>() { defaultTextMatch ?? string.Empty };
										_dateFmtDictionary[commandValue] = fmtSet;
									}
								}

								// Every matching occurrence is added. The collection is cleared at
								// the start of each call, so it reflects only the latest scan.
								_UsedTokens.Add(commandValue);
							}
						}
					}
				}
			}
			// This fires even when nothing matched.
			RaisePropertyChanged("ShowPreviewButton");
		}

		
		/// <summary>
		/// Passes Webviewer to the rich edit control so it can gather its control data. This does
		/// nothing when there is no rich edit control.
		/// </summary>
		public async Task TriggerToGetCtlsData()
		{
			if (_addRichEdit != null)
			{
				await _addRichEdit.TriggerToGetCtlsData(Webviewer);
			}
		}

		
		/// <summary>
		/// Order of choice: the configured test address first, then the current user's email if
		/// they are an approved-email admin, otherwise null.
		/// </summary>
		private string getTestEmailAddress()
		{
			string testEmailAddress = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");
			bool isUserApprovedEmailAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

			if (!string.IsNullOrEmpty(testEmailAddress))
			{
				return testEmailAddress;
			}
			else if (isUserApprovedEmailAdmin)
			{
				return _metadataProvider.GetUserInfo().userEmail;
			}
			else
			{
				return null;
			}
		}

		
		/// <summary>
		/// Uses the same order as getTestEmailAddress but returns where the address came from.
		/// SaveReceiptEmail uses both, so the two must stay in step.
		/// </summary>
		private string getTestEmailSource()
		{
			string testEmailAddress = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");
			bool isUserApprovedEmailAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

			if (!string.IsNullOrEmpty(testEmailAddress))
			{
				return "approved_email_settings__v.approved_email_test_address__v";
			}
			else if (isUserApprovedEmailAdmin)
			{
				return "User.Email";
			}
			else
			{
				return null;
			}
		}

		
		/// <summary>
		/// The comparison is strictly greater than, so a value exactly MaxUserInputLength long is
		/// still stored inline.
		/// </summary>
		private bool HasEmailConfigValueOverflow(string emailConfigValue) => emailConfigValue.Length > MaxUserInputLength;
		
		
		/// <summary>
		/// Stores the string's UTF-8 bytes as a txt attachment on the given record. The upload path
		/// is built from the device id and the field name. It returns that path on success and null
		/// on failure.
		/// </summary>
		private async Task<string> SaveAttachmentFields(string sObjectName, string objectId, string attachmentField, string strVal)
        {
			var attachFldService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
			var syncWebApiClient = ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();

			string deviceId = await syncWebApiClient.GetDeviceIDAsync(true);
			string uploadFilePath = attachFldService.GenerateUploadFilePath(deviceId, attachmentField, "txt");

			if (attachFldService.SaveAttachmentField(sObjectName, objectId, attachmentField, Encoding.UTF8.GetBytes(strVal), uploadFilePath))
			{
				return uploadFilePath;
			}
			return null;
        }

		
		/// <summary>
		/// Config values are computed as for the account-detail entry point. Values that are too
		/// long go to the attachment-file field and shorter ones go to the inline field, so only
		/// one of the two is set.
		/// </summary>
		private async Task SetEmailConfigValuesAsync(MSentEmail newEmail, MAccount account)
        {
			string emailConfigValue = await GetConfigValues(account, null, ApprovedEmailEntryPoint.AccountDetail);

			if (HasEmailConfigValueOverflow(emailConfigValue))
			{
				string uploadedFilePath = await SaveAttachmentFields(MSentEmail.SOBJECT_NAME, newEmail.id, AttachmentFields.email_config_values_file__v, emailConfigValue);
				newEmail.email_config_values_file__v = uploadedFilePath.ToString();
			}
			else
			{
				newEmail.email_config_values__v = emailConfigValue;
			}
		}
		
		public Task<SaveSentEmailResult> SaveAsDraftAsync() => SaveAsDraftAsync(false);
		/// <summary>
		/// When a scheduled time exists and the warning is not skipped, the returned task finishes
		/// only when the user answers the dialog. Save as Draft passes on
		/// PreviewClickedAction(true)'s result or its exception. Go Back finishes the task with
		/// null, which callers must treat as cancelled.
		/// </summary>
		public Task<SaveSentEmailResult> SaveAsDraftAsync(bool skipScheduledWarning)
		{
			// Warn if scheduled email will be removed
			if (_ScheduledTime != null && !skipScheduledWarning)
			{
				// The TaskCompletionSource turns the dialog's button callbacks into a task the
				// caller can await.
				var tcs = new TaskCompletionSource<SaveSentEmailResult>();

				ShowScheduledDraftWarning(
					onSaveAsDraft: async (sender, args) =>
					{
						try
						{
							var result = await PreviewClickedAction(true);
							tcs.SetResult(result);
						}
						catch (Exception ex)
						{
							tcs.SetException(ex);
						}
					},
					onGoBack: (sender, args) =>
					{
						tcs.SetResult(null); //no result
					}
				);

				return tcs.Task;
			}

			// Otherwise, save directly as draft
			return PreviewClickedAction(true);
		}

		private void ShowScheduledDraftWarning(
			RoutedEventHandler onSaveAsDraft,
			RoutedEventHandler onGoBack)
		{
			var confirm = new TortenexWarning(
				MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_DRAFT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Save as Draft"),
				MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DRAFT_REMOVE_SCHEDULED_DATETIME__V, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Saving this email as a draft will remove the scheduled send date and time."),
				MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_DRAFT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Save as Draft"),     
				MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_GO_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Go Back"),
				onSaveAsDraft,	// Save as Draft
				onGoBack,       // Go Back
				null,           // Additional controls
				true,           // Allow closing
				null            // Dialog size
			);
			confirm.Show();
		}

		/// <summary>
		/// Sending goes through the same action as drafts, with false instead of true.
		/// </summary>
		public Task<SaveSentEmailResult> SendEmailAsync()
		{
			return PreviewClickedAction(false);
		}
		/// <summary>
		/// Updates the given email's includes_clm__v field to match the computed DoesEmailIncludeClmPresentation value.
		/// </summary>
		private void UpdateIncludesClmField(MSentEmail sentEmail)
		{
			// The value changes only when the email has an object type and includes_clm__v is
			// editable for that type. It becomes true when ClmLinksFragments has at least one
			// item.
			if (sentEmail != null && !string.IsNullOrWhiteSpace(sentEmail.object_type__v))
			{
				var field = _metadataProvider.GetFieldDefnForObjectTypeId(sentEmail.SObjName, MSentEmail.FIELD_NAME_INCLUDES_CLM, sentEmail.object_type__v);

				if (field != null && field.Editable) 
				{
					sentEmail.includes_clm__v = ClmLinksFragments.ToList()?.Count > 0;
				}
			}
		}

		private void UpdateAiAssistedEmailField(MSentEmail sentEmail)
		{
			// This only ever sets the field to true, and only for an AI-assisted template whose
			// field is editable. It never resets the field to false.
			if (sentEmail != null && !string.IsNullOrWhiteSpace(sentEmail.object_type__v))
			{
				var isAiAssistedTemplate = _EmailTemplate?.ai_assisted__v ?? false;
				if (isAiAssistedTemplate)
				{
					var field = _metadataProvider.GetFieldDefnForObjectTypeId(sentEmail.SObjName, MSentEmail.FIELD_NAME_AI_ASSISTED_EMAIL, sentEmail.object_type__v);
					if (field != null && field.Editable)
					{
						sentEmail.ai_assisted_email__v = true;
					}
				}
			}
		}

		private void DiscardEmail()
		{
			ShowDiscardConfirmation();
		}

		private void ShowDiscardConfirmation()
		{
			// The group is loaded once, so the message and the discard act on the same list. The
			// title is for a scheduled email first, then for a draft, otherwise empty. Go Back
			// does nothing.
			var emails = GetEmailsInSameGroup(SavedEmailSummary.id); 
			string body = GetDiscardMessage(emails, EmailList.FirstOrDefault()?.Account?.formatted_name__v);

			var confirm = new TortenexWarning(
				SavedEmailSummary?.IsScheduled == true 
					? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD_SCHEDULED_EMAIL, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard Scheduled Email")
					: SavedEmailSummary?.IsDraft == true 
						? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD_DRAFT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard Draft")
						: string.Empty,
				body,
				MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard"),
				MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_GO_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Go Back"),
				delegate (object sender, RoutedEventArgs args)
				{
					ExecuteDiscard(emails);
				},
				delegate (object sender, RoutedEventArgs args)
				{

				}
			);
			confirm.Show();
		}

		// Finds all emails that share the group id of the given email
		private List<MSentEmail> GetEmailsInSameGroup(string sentEmailId)
		{
			var databaseService = ServiceLocator.Current.GetInstance<IDataBaseService>();
			// Single quotes are doubled so the id can sit inside the SQL string literal. The inner
			// query matches on either the server id or the mobile id. If no row matches, the inner
			// query returns NULL, which equals nothing, so the result is an empty list.
			string escapedId = sentEmailId?.Replace("'", "''");

			string sql =
				$"SELECT * " +
				$"FROM {MSentEmail.SOBJECT_NAME} " +
				$"WHERE {MSentEmail.FIELD_NAME_EMAIL_GROUP_ID__V} = (" +
				$"     SELECT {MSentEmail.FIELD_NAME_EMAIL_GROUP_ID__V} " +
				$"     FROM {MSentEmail.SOBJECT_NAME} " +
				$"     WHERE {FieldNames.Id} = '{escapedId}' OR " +
				$"           {FieldNames.MobileId} = '{escapedId}'" +
				$" )";
			return databaseService.Query<MSentEmail>(databaseService.MainDbConn, sql).ToList();
		}

		private string GetDiscardMessage(List<MSentEmail> emails, string accountName)
		{
			// The text depends on the first email's status and the number of emails. For example,
			// one scheduled email gives "Scheduled email will be discarded for {0}." with the
			// account name filled in, while three drafts give the all-recipients text. Any other
			// status gives an empty string.
			if (emails == null || emails.Count == 0)
				return string.Empty;

			bool isSingle = emails.Count == 1;
			string statusString = emails.First().sent_email_status__v;

			// scheduled
			if (statusString == MSentEmail.STATUS_SCHEDULED)
			{
				if (isSingle)
				{
					return string.Format(
						MessageManager.getMessageCatalogWithDefault(
							MessageCatalogConstants.MSG_DISCARD_SCHEDULED_SINGLE_RECIPIENT_DESCRIPTION,
							MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
							"Scheduled email will be discarded for {0}."),
						accountName
					);
				}
				else
				{
					return MessageManager.getMessageCatalogWithDefault(
						MessageCatalogConstants.MSG_DISCARD_SCHEDULED_MULTIPLE_RECIPIENTS_DESCRIPTION,
						MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
						"Scheduled email will be discarded for all recipients.");
				}
			}

			// draft
			if (statusString == MSentEmail.STATUS_DRAFT)
			{
				if (isSingle)
				{
					return string.Format(
						MessageManager.getMessageCatalogWithDefault(
							MessageCatalogConstants.MSG_DISCARD_DRAFT_SINGLE_RECIPIENT_DESCRIPTION,
							MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
							"Draft will be discarded for {0}."),
						accountName
					);
				}
				else
				{
					return MessageManager.getMessageCatalogWithDefault(
						MessageCatalogConstants.MSG_DISCARD_DRAFT_MULTIPLE_RECIPIENTS_DESCRIPTION,
						MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
						"Drafts will be discarded for all recipients.");
				}
			}

			return string.Empty;
		}

		private void ExecuteDiscard(List<MSentEmail> emails)
		{
			// The emails are saved and the sync is started before listeners are told the discard
			// is done.
			SaveDiscardedEmailsAndSync(emails);
			EmailSaveCompleted(this, new EmailSaveCompletedEventArgs(EmailSaveOperation.Discard));
		}

		private void SaveDiscardedEmailsAndSync(IEnumerable<MSentEmail> emails)
		{
			// Apply the status updates and save
			foreach (var e in emails)
				e.sent_email_status__v = MSentEmail.STATUS_DISCARDED;

			var dataService = DataServiceFactory.GetInstance();
			dataService.ObjectName = MSentEmail.SOBJECT_NAME;
			dataService.Save(emails.Cast<SObject>().ToList());

			// A full auto-send runs when there is no entry-point module or it reports
			// SafeToQueueAndSend. Otherwise only sent emails are sent.
			if (_entryPointModule == null || _entryPointModule.SafeToQueueAndSend)
			{
				RealTimeSyncUtils.TriggerAutoSend();
			}
			else
			{
				RealTimeSyncUtils.TriggerSentEmailAutoSend();
			}
		}

		public async Task UnscheduleEmail()
		{
			// The scheduled time is always cleared. Only an email that is already saved and is not
			// a draft has its group discarded. The result then reports every email as a success
			// with status Sent and operation Unschedule, and the composer resets to creating a new
			// email.
			ScheduledTime = null;
			// If this is already saved, discard the saved emails of the same group
			if (IsEditSaved && !IsDraft)
			{
				List<MSentEmail> savedEmails = GetEmailsInSameGroup(SavedEmail.id);
				SaveDiscardedEmailsAndSync(savedEmails);

				EmailValidationErrorBlock errorBlock = new EmailValidationErrorBlock();
				SaveSentEmailResult result = new SaveSentEmailResult
				{
					DocumentName = _EmailTemplate.name__v,
					TotalCount = savedEmails.Count,
					SuccessCount = savedEmails.Count,
					ErrorBlock = errorBlock,
					ScheduledDate = null,
					Status = EmailRecordStatus.Sent,
					Operation = EmailSaveOperation.Unschedule
				};
				NotificationCoordinator.HandleSaveResult(result);
				ComposerContext = EmailComposerContext.CreateNew;
			}
		}
		private string getActivityString(string sentEmailRecId, MAccount account, string selectedEmail)
		{
			string value = null;

			// Medical inquiry, remote meeting and MS Teams entry points never get a tracking mode.
			if (_entryPointModule != null &&
				(_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry ||
				_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting ||
				_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MSTeams))
				return value;

			var mcConsentfield = _metadataProvider.GetFieldDefn(MultichannelConsent.NAME__V, MultichannelConsent.ACTIVITY_TRACKING__V);
			var sentEmailfield = _metadataProvider.GetFieldDefn(MSentEmail.SOBJECT_NAME, MSentEmail.FIELD_NAME_ACTIVITY_TRACKING_MODE__V);

			// The consent mode defaults to 0 when it is not set. Tracking applies only when it is
			// 1, both fields are described and the layout field is editable.
			int mcConsentMode = TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v", null, null, 0);
			if (mcConsentfield != null && sentEmailfield != null && mcConsentMode == 1)
			{
				var activityTrackingModeField = _metadataProvider.GetFieldOnLayout(MSentEmail.FIELD_NAME_ACTIVITY_TRACKING_MODE__V, MSentEmail.SOBJECT_NAME, sentEmailRecId);
				var isActivityTrackingEditable = activityTrackingModeField?.Editable ?? false;
				if (isActivityTrackingEditable)
				{
					var mcConsent = getRelatedMCConsent(account, selectedEmail);
					if (mcConsent != null)
					{
						// With a consent record, an empty activity_tracking__v means anonymous
						// tracking and anything else means regular. Without a record, the result
						// stays null.
						if (string.IsNullOrEmpty(mcConsent.activity_tracking__v))
							value = MSentEmail.ACTIVITY_TRACKING_ANONYMOUS;
						else
							value = MSentEmail.ACTIVITY_TRACKING_REGULAR;
					}
				}
			}
			return value;
		}

		private MMultiChannelConsent getRelatedMCConsent(MAccount account, string selectedEmail)
		{
			MContentType content_type = null;
			// The content type is looked up only if its table is described. Only the first
			// associated product is used, and the consent flag returned is ignored.
			if (_metadataProvider.GetDescribeObjectResult(Constants.CONTENT_TYPE_TABLE_NAME, null) != null)
			{
				content_type = DataServiceUtils.GetObjectFromId(Constants.CONTENT_TYPE_TABLE_NAME, _EmailTemplate.content_type__v, null) as MContentType;
			}
			MProduct product = null;
			if (_assocProducts.Count > 0)
			{
				product = _assocProducts[0];
			}

			var emailConsentFlag = false;
			return ApprovedEmailUtils.getMCConsentforAccount(account, selectedEmail, product, content_type, _EmailTemplate.detail_group__v, out emailConsentFlag);
		}
		public void DisplayEmailAlert(List<RField> missingFieldswithAcc)
		{
			// Adds one error alert per missing field, labelled with the account's name and the
			// field's text. RequiredFieldAlerts.Contains skips alerts already listed.
			foreach (RField RSF in missingFieldswithAcc)
			{
				string message = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_MISSING, MessageCatalogConstants.MSG_CAT_CALLREPORT);
				string accId = RSF.Account.id;
				string alertMessage = RSF.Account.DisplayName + ": " + string.Format(message, RSF.Tb.Text);

				var alert = new EmailPageAlert(accId, alertMessage, EmailAlertLevel.Error, EmailAlertType.None);
				if (!RequiredFieldAlerts.Contains(alert))
				{
					RequiredFieldAlerts.Add(alert);
				}
			}
		}

		public void LoadEmailAlerts()
		{
			// Read-only views get no alerts. Otherwise the list is rebuilt from scratch from each
			// recipient that has a required-fields view model.
			if (IsReadonly)
				return;

			RequiredFieldAlerts.Clear();
			List<RField> missingFieldwithId;
			foreach (AccountEmailInfo AEItem in EmailList)
			{
				if (AEItem.RSFvm != null)
				{
					AEItem.RSFvm.RsfFieldsIncomplete(out missingFieldwithId);
					DisplayEmailAlert(missingFieldwithId);
				}
			}
		}
		/// <summary>
		/// Save Receipt Email
		/// </summary>
		public async Task<string> SaveReceiptEmail(MAccount account, EmailInfo emailInfo, string EntityType, string SourceId)
		{
			string recId = ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.ReceiptEmail);
			// Tokens are refreshed before the record is built, so the config values and subject
			// use the current scan.
			await GetTokensForEmail();

			MSentEmail newEmail = SObjectBuilder.CreateNewInstance(MSentEmail.SOBJECT_NAME, recId) as MSentEmail;

			newEmail.account__v = account.id;

			ProcessAdminBcc();

			// Check if test email address is set or if current user is admin, then logged emails
			// should reflect that info
            var testEmailAddress = getTestEmailAddress();
			// A test address, when one applies, replaces both the recipient's email and its
			// source.
			newEmail.account_email__v = string.IsNullOrEmpty(testEmailAddress) ? emailInfo?.Email : testEmailAddress;
			newEmail.email_source__v = string.IsNullOrEmpty(testEmailAddress) ? emailInfo?.Source : getTestEmailSource();

			// if from_address is a token, store the matched pattern
			// if from_address is a plain text, store the text as is
			if (_commandParser.IsMatch(_EmailTemplate.email_from_address__v))
			{
				// Only the first command found in the from-address is resolved. Plain text is
				// stored as it is.
				var fromAddressTemplate = _commandParser.Match(_EmailTemplate.email_from_address__v).Groups["Command"].Value;
				newEmail.sender_email__v = GetTokenText(fromAddressTemplate, account);
			}
			else
			{
				newEmail.sender_email__v = _EmailTemplate.email_from_address__v; // sender_email will include all Email tokens
			}
			
			// This will throw an exception if the email configuration values cannot be computed.
			await SetEmailConfigValuesAsync(newEmail, account);
			newEmail.subject__v = GetEmailSubjectValue(account);

			newEmail.user_input_text__v = GetUserTextValues();

			newEmail.approved_email_template__v = _EmailTemplate.id;
			newEmail.receipt_entity_type__v = EntityType;
			newEmail.receipt_record_id__v = SourceId;
			// Templates that need review start as pending__v, and all others as saved__v.
			newEmail.sent_email_status__v = RequiresReview ? "pending__v" : "saved__v";
			newEmail.capture_datetime__v = DateTime.UtcNow;
			newEmail.valid_consent_exists__v = true;
			newEmail.last_device__v = "winmodern__v";
			UpdateIncludesClmField(newEmail);
			UpdateAiAssistedEmailField(newEmail);

			// Saving the email to sent_email table
			IDataService dataService = DataServiceFactory.GetInstance();
			dataService.ObjectName = MSentEmail.SOBJECT_NAME;
			// Only these columns are written by this save, so a value set on the email but missing
			// here is not stored. includes_clm__v and ai_assisted_email__v are set above but not
			// listed.
			dataService.SelectFields = new HashSet<string> { "account__v", "account_email__v", "email_source__v",
				"email_config_values__v", "email_config_values_file__v", "sender_email__v", "approved_email_template__v",
				"receipt_entity_type__v", "receipt_record_id__v", "sent_email_status__v", "capture_datetime__v",
				"valid_consent_exists__v", "name__v", "last_device__v",
				"subject__v", "user_input_text__v"};
			dataService.Save(newEmail);

			// The caller gets the record's mobile id, not its server id.
			return newEmail.mobile_id__v;
		}
	}
}
