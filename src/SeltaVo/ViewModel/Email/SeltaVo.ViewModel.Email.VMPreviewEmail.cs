/*
 * Saves the accounts in the preview as one group of sent-email records, either as drafts or ready
 * to send, and reports the outcome. The BCC check, the required-field alerts and each account's
 * validation rules run first, and a failure at any of these stages stops the save. Existing
 * records whose account was removed are marked discarded. Accounts that were added get new records
 * copied from the group's first record, and every kept record is then refilled from the template
 * and the user's input. The records are saved together and an automatic send is queued, and a
 * separate handler sends WebView2 pop-up requests to the system launcher.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Helpers;
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor.Common;
using Tortenex.CrmDesktop.SynoTor.Common.Document;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.Validation;
using SeltaVo.View.Controls.Email;
using Windows.UI;
using Windows.UI.WebUI;
using PicklistEntry = global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry;

namespace SeltaVo.ViewModel.Email;

public partial class VMPreviewEmail : TortenexObservableObject
{
	private async Task<SaveSentEmailResult> SaveSentEmailAsync(bool isDraft)
	{
		ActivityLog.updateActionLog("Send Email", null, $"Updating {EmailList.Count} new emails from template {TemplateId}", ActivityLog.logid.None);
		// A null return means the save was abandoned before anything was written. Callers must
		// tell it apart from a result that carries errors.
		CheckBccCommand.Execute(true);
		if (!_isBccEmailValid)
		{
			return null;
		}

		await TriggerToGetCtlsData();

		var updatedEmails = new List<SObject>();
		var newEmails = new List<SObject>();
		ProcessAdminBcc();

		if (!isDraft)
		{
			// Only a real send reloads the alerts, once for each account in the list. If any
			// required-field alert remains, the save stops, while drafts skip this gate.
			foreach (AccountEmailInfo _ in EmailList)
			{
				LoadEmailAlerts();
			}
			if (RequiredFieldAlerts.Count > 0)
			{
				return null;
			}
		}

		// The group comes from the currently saved email. Its first record later serves as the
		// pattern for records created for newly added accounts.
		List<MSentEmail> groupEmails = GetEmailsInSameGroup(_savedEmail.id);
		MSentEmail firstEmail = groupEmails.FirstOrDefault();
		HashSet<string> currentAccountIds = EmailList.Select(e => e.Account.id).ToHashSet();
		HashSet<string> originalAccountIds = groupEmails.Select(se => se.account__v).ToHashSet();

		// If the group holds accounts A and B and the list now holds B and C, A's record is marked
		// discarded here and C counts as added.
		List<MSentEmail> discardedEmails = groupEmails.Where(se => !currentAccountIds.Contains(se.account__v)).ToList();
		foreach (MSentEmail discarded in discardedEmails)
		{
			discarded.sent_email_status__v = MSentEmail.STATUS_DISCARDED;
			updatedEmails.Add(discarded);
		}

		List<AccountEmailInfo> addedAccounts = EmailList.Where(info => !originalAccountIds.Contains(info.Account.id)).ToList();
		IDataService dataService = DataServiceFactory.GetInstance();
		dataService.ObjectName = "sent_email__v";
		List<ValidationRule> rules = RepoValidationRules.GetValidationRules("sent_email__v", string.Empty);
		var errorBlock = new EmailValidationErrorBlock();
		bool rescheduled = false;

		foreach (AccountEmailInfo emailAccount in EmailList)
		{
			// An account that failed validation is left out of the save. Its alerts, plus any
			// alerts with no account, become its error entry, and if there are no such messages it
			// is skipped without an error.
			if (!isDraft && !_validEmailAccounts.Contains(emailAccount.Account.id))
			{
				var accountErrors = new MELREZAMailValidationErrorInfo { AccountName = emailAccount.Account.formatted_name__v };
				foreach (EmailPageAlert alert in emailAccount.DisplayAlerts.Union(_errorMessages)
					.Where(alert => alert.AlertAcctId == null || alert.AlertAcctId == emailAccount.Account.id))
				{
					accountErrors.ValidationErrors.Add(alert.AlertMessage);
				}
				if (accountErrors.ValidationErrors.Count > 0)
				{
					errorBlock.Errors.Add(accountErrors);
				}
				continue;
			}

			MSentEmail sentEmail = groupEmails.FirstOrDefault(se => se.account__v == emailAccount.Account.id);
			bool isNew = sentEmail == null && addedAccounts.Any(info => info.Account.id == emailAccount.Account.id);
			if (isNew)
			{
				// A new record copies the group id, tracking mode and template from the first
				// record. The consent capture time is set only when the entry point requires a
				// consent check.
				sentEmail = SObjectBuilder.CreateNewInstance("sent_email__v", firstEmail.object_type__v) as MSentEmail;
				sentEmail.account__v = emailAccount.Account.id;
				sentEmail.email_group_id__v = firstEmail.email_group_id__v;
				sentEmail.activity_tracking_mode__v = firstEmail.activity_tracking_mode__v;
				sentEmail.approved_email_template__v = firstEmail.approved_email_template__v;
				sentEmail.capture_datetime__v = DateTime.UtcNow;
				if (_entryPointModule != null && EmailValidation.ShouldCheckConsent(_EmailTemplate, _entryPointModule.EntryPoint))
				{
					sentEmail.mc_capture_datetime__v = GetMCCaptureDateTime(emailAccount);
				}
			}

			// A configured test address replaces both the account's selected address and its
			// source.
			string testEmailAddress = getTestEmailAddress();
			sentEmail.account_email__v = string.IsNullOrEmpty(testEmailAddress) ? emailAccount.SelectedEmail?.Email : testEmailAddress;
			sentEmail.email_source__v = string.IsNullOrEmpty(testEmailAddress) ? emailAccount.SelectedEmail?.Source : getTestEmailSource();

			if (emailAccount.RSFvm != null)
			{
				// A picklist answer is stored by its entry name, and any other selected item is
				// stored as it is.
				foreach (KeyValuePair<string, RField> response in emailAccount.RSFvm.FieldsResponses)
				{
					var entry = response.Value.Cb.SelectedItem as PicklistEntry;
					if (entry != null)
					{
						sentEmail.CustomFields[response.Key] = entry.Name;
					}
					else
					{
						sentEmail.CustomFields[response.Key] = response.Value.Cb.SelectedItem;
					}
				}
			}

			sentEmail.approved_email_template__v = _EmailTemplate.id;
			// A from-address that matches the command pattern is resolved per account through
			// GetTokenText, so the sender can differ between recipients.
			if (_commandParser.IsMatch(_EmailTemplate.email_from_address__v))
			{
				string command = _commandParser.Match(_EmailTemplate.email_from_address__v).Groups["Command"].Value;
				sentEmail.sender_email__v = GetTokenText(command, emailAccount.Account, null);
			}
			else
			{
				sentEmail.sender_email__v = _EmailTemplate.email_from_address__v;
			}

			if (_SelectedFragments.Count > 0)
			{
				// When no fragments are selected, a record keeps the fragment ids it already had.
				sentEmail.email_fragments__v = string.Join(",", _SelectedFragments.Select(fragment => fragment.Id));
			}

			UpdateIncludesClmField(sentEmail);
			UpdateAiAssistedEmailField(sentEmail);
			await SetEmailConfigValuesAsync(sentEmail, emailAccount.Account);

			sentEmail.subject__v = GetEmailSubjectValue(emailAccount.Account);
			sentEmail.user_input_text__v = GetUserTextValues();
			sentEmail.product__v = _EmailTemplate.product__v;
			sentEmail.detail_group__v = _EmailTemplate.detail_group__v;
			sentEmail.content_type__v = _EmailTemplate.content_type__v;
			sentEmail.last_device__v = "winmodern__v";

			if (IsUserBccEnabled)
			{
				// Blank, repeated and admin BCC entries are dropped. The list a, a, x (admin), b
				// is stored as "a,b".
				var bccBuilder = new StringBuilder();
				var addedBcc = new HashSet<string>();
				foreach (VMBccInfo bcc in BCCAddresses)
				{
					if (string.IsNullOrEmpty(bcc.DisplayInfo))
					{
						continue;
					}
					string bccAddr = bcc.DisplayInfo;
					if (addedBcc.Contains(bccAddr))
					{
						continue;
					}
					if (_BCCAdminAddresses != null && _BCCAdminAddresses.Any(b => b.DisplayInfo == bccAddr))
					{
						continue;
					}
					addedBcc.Add(bccAddr);
					if (bccBuilder.Length > 0)
					{
						bccBuilder.Append(",");
					}
					bccBuilder.Append(bccAddr);
				}
				sentEmail.bcc__v = bccBuilder.ToString();
			}

			if (isDraft)
			{
				sentEmail.sent_email_status__v = "draft__v";
			}
			else
			{
				// Review takes priority over scheduling. A scheduled time that is already past is
				// saved as "saved__v", not scheduled.
				bool isScheduled = _ScheduledTime.HasValue && _ScheduledTime.Value > DateTime.Now;
				sentEmail.sent_email_status__v = RequiresReview ? "pending__v" : isScheduled ? "scheduled__v" : "saved__v";
			}

			// The previous schedule is read before it is overwritten. Because the flag is
			// reassigned for each account, it reflects the last account processed.
			DateTime? previousSchedule = sentEmail?.scheduled_send_datetime__v;
			DateTime? newSchedule = isDraft ? null : _ScheduledTime;
			rescheduled = previousSchedule.HasValue && newSchedule.HasValue && previousSchedule.Value != newSchedule.Value;
			sentEmail.scheduled_send_datetime__v = isDraft ? null : _ScheduledTime;
			sentEmail.capture_datetime__v = DateTime.UtcNow;
			sentEmail.valid_consent_exists__v = true;

			if (IsTerritoryAvailable())
			{
				// Only the first territory returned for the account is stored.
				List<ITerritoryObject> territories = RepoTerritory.GetAccountUserTerrs(emailAccount.Account.id, true);
				if (territories.Count > 0)
				{
					sentEmail.territory__v = territories[0].Name;
				}
			}

			if (ApprovedEmailUtils.IsKeyMessageEnabledForSentEmail)
			{
				AddKeyMessageToSentEmail(sentEmail);
			}

			var errorInfo = new MELREZAMailValidationErrorInfo { AccountName = emailAccount.Account.formatted_name__v };
			// Every rule runs, so the error entry lists all failures for the account and not only
			// the first one.
			foreach (ValidationRule rule in rules)
			{
				string error = ValidationHelpers.RunValidationRule(rule, sentEmail, null);
				if (!string.IsNullOrEmpty(error))
				{
					errorInfo.ValidationErrors.Add(error);
				}
			}

			if (errorInfo.ValidationErrors.Count > 0)
			{
				errorBlock.Errors.Add(errorInfo);
			}
			else if (isNew)
			{
				newEmails.Add(sentEmail);
			}
			else
			{
				updatedEmails.Add(sentEmail);
			}
		}

		EmailRecordStatus GetStatus()
		{
			if (isDraft)
			{
				return EmailRecordStatus.Draft;
			}
			return _ScheduledTime.HasValue && IsScheduledDateAvailable() ? EmailRecordStatus.Scheduled : EmailRecordStatus.Sent;
		}

		// A single failing account stops the whole save: nothing is written, SuccessCount is 0,
		// and EmailSaveCompleted is not raised.
		if (errorBlock != null && errorBlock.Errors.Any())
		{
			var failedResult = new SaveSentEmailResult
			{
				DocumentName = _EmailTemplate.name__v,
				TotalCount = EmailList.Count,
				SuccessCount = 0,
				ErrorBlock = errorBlock,
				ScheduledDate = ScheduledTime
			};
			failedResult.Status = GetStatus();
			failedResult.Operation = rescheduled ? EmailSaveOperation.Reschedule : EmailSaveOperation.Create;
			NotificationCoordinator.HandleSaveResult(failedResult);
			return failedResult;
		}

		if (newEmails.Count > 0)
		{
			// New and updated records are saved in separate calls. Discarded records are saved
			// with the updated ones because they were added to updatedEmails.
			dataService.Save(newEmails, null);
		}
		if (updatedEmails.Count > 0)
		{
			dataService.Save(updatedEmails, null);
		}
		if (updatedEmails.Count > 0 || newEmails.Count > 0)
		{
			// The general auto-send runs when there is no entry point or when that entry point
			// allows queueing. Otherwise only sent emails are pushed.
			if (_entryPointModule == null || _entryPointModule.SafeToQueueAndSend)
			{
				RealTimeSyncUtils.TriggerAutoSend();
			}
			else
			{
				RealTimeSyncUtils.TriggerSentEmailAutoSend();
			}
		}

		var result = new SaveSentEmailResult
		{
			DocumentName = _EmailTemplate.name__v,
			TotalCount = EmailList.Count,
			SuccessCount = updatedEmails.Count + newEmails.Count - discardedEmails.Count,
			ErrorBlock = errorBlock,
			ScheduledDate = ScheduledTime
		};
		result.Status = GetStatus();
		result.Operation = rescheduled ? EmailSaveOperation.Reschedule : EmailSaveOperation.Create;
		NotificationCoordinator.HandleSaveResult(result);
		// The completion event fires only after the notification has been handled and a 250 ms
		// pause has passed.
		await Task.Delay(250);
		EmailSaveCompleted.Invoke(this, new EmailSaveCompletedEventArgs(result.Operation));
		return result;
	}

	// WebView2 new-window requests are opened in the default browser instead.
	internal async void Webviewer_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args)
	{
		// Marking the request handled keeps WebView2 from opening its own window. The Uri
		// constructor throws if args.Uri is not an absolute URI.
		args.Handled = true;
		await Windows.System.Launcher.LaunchUriAsync(new Uri(args.Uri));
	}
}
