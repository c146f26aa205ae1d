/*
 * Static helpers for suggestion records. They cache a custom suggestions report, recognise launch
 * parameters from the home page widget, check object metadata, write suggestion feedback together
 * with a flag on the suggestion in one transaction, and run smart-link actions (execute, launch,
 * complete, dismiss). The execute, complete and dismiss actions all build their view model through
 * GetSmartLinkSuggestionVM. The report cache lives in two static fields that ClearCache resets.
 * Metadata and view model builders are fetched from the service locator on each use.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.Utils
{
	public class SuggestionUtils
	{
		/// <summary>
		/// Can stay null after a lookup that found no report, so the flag below separates "not
		/// looked up yet" from "looked up, none found".
		/// </summary>
		private static OrderReport? _customSuggestionsReportOverride;
		private static bool _attemptedSuggestionsReportRetrieval;

		public const string ReportParameterName = "Report";

		/// <summary>
		/// After the first call, this returns the cached value, even when that value is null. The
		/// first call sorts the reports of type suggestions__v with SortByXPageOrder, takes the
		/// first one and wraps it in an OrderReport.
		/// </summary>
		public static OrderReport? GetCustomSuggestionsReportOverride()
		{
			if (_attemptedSuggestionsReportRetrieval)
			{
				return _customSuggestionsReportOverride;
			}

			var report = HTMLReportsUtils.SortByXPageOrder(RepoHTMLReports.GetReportsForType(HTMLReportTypes.suggestions__v)).FirstOrDefault();

			if (report != null)
			{
				_customSuggestionsReportOverride = new OrderReport(report);
			}

			// Set even when no report was found, so a missing report is not queried again until
			// ClearCache runs.
			_attemptedSuggestionsReportRetrieval = true;
			return _customSuggestionsReportOverride;
		}

		/// <summary>
		/// Clears the cached field used by <see cref="GetCustomSuggestionsReportOverride"/>. 
		/// This allows <see cref="GetCustomSuggestionsReportOverride"/> to run again an a re-calculate the the cached values.
		/// </summary>
		public static void ClearCache()
		{
			_customSuggestionsReportOverride = null;
			_attemptedSuggestionsReportRetrieval = false;
		}

		public const string LaunchedFromHomePageWidget = "LaunchedFromHomePageWidget";
		/// <summary>
		/// Returns true when param is exactly the marker string, or is a Dictionary&lt;string,
		/// object&gt; that has the marker as a key; the key's value is ignored. Any other type,
		/// including null, gives false. For example, a dictionary holding
		/// {"LaunchedFromHomePageWidget": null} returns true.
		/// </summary>
		public static bool IsFromHomePageWidget(object param)
		{
			var strTarget = param as string;
			if (strTarget is not null && strTarget == LaunchedFromHomePageWidget)
			{
				return true;
			}
			else
			{
				var dictTarget = param as Dictionary<string, object>;
				if (dictTarget is not null)
				{
					if (dictTarget.Keys.Contains(LaunchedFromHomePageWidget))
					{
						return true;
					}
				}
			}

			return false;
		}

		private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

		/// <summary>
		/// Returns true only when metadata describes the object and marks it queryable; an object
		/// with no describe result gives false.
		/// </summary>
		public static bool IsObjectDefined(string objectName)
		{
			var isObjectQueryable = false;

			var objectResult = MetadataProvider.GetDescribeObjectResult(objectName);

			if  (objectResult != null)
			{
				isObjectQueryable = objectResult.Queryable;
			}

			return isObjectQueryable;
		}

		/// <summary>
		/// isDismiss chooses the feedback object type: null means activity execution, true means
		/// dismiss and false means mark as complete. Returns false when suggestion is null or when
		/// the builder gives no MSuggestionFeedback model; otherwise it returns the outcome of the
		/// transactional save below.
		/// </summary>
		public static bool CreateSuggestionFeedbackRecord(SuggestionRecordType type, MSuggestion suggestion, Dictionary<string, SuggestionFeedback>? suggestionFeedbacks = null, bool? isDismiss = null, string id = "")
		{
			var isSaved = false;

			if (suggestion == null)
			{
				return isSaved;
			}

			string objectTypeId = string.Empty;

			if (isDismiss == null)
			{
				objectTypeId = MetadataProvider.GetObjectTypeIdByApi("activity_execution__v", "suggestion_feedback__v");
			}
			else if (isDismiss != null && isDismiss.Value == true)
			{
				objectTypeId = MetadataProvider.GetObjectTypeIdByApi("dismiss__v", "suggestion_feedback__v");
			}
			else if (isDismiss != null && isDismiss.Value == false)
			{
				objectTypeId = MetadataProvider.GetObjectTypeIdByApi("mark_as_complete__v", "suggestion_feedback__v");
			}

			var suggestionFeedbackVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "suggestion_feedback__v", objectTypeId, eObjectState.New);

			if (suggestionFeedbackVM != null &&
				suggestionFeedbackVM.Model != null &&
				suggestionFeedbackVM.Model is MSuggestionFeedback)
			{
				var mSuggestionFeedback = suggestionFeedbackVM.Model as MSuggestionFeedback;
				mSuggestionFeedback.object_type__v = objectTypeId;
				mSuggestionFeedback.suggestion__v = suggestion.id;
				mSuggestionFeedback.account__v = suggestion.account__v;

				if (isDismiss == null)
				{
					// Used only for activity execution. Call and CallObjective link id only when
					// it is non-empty, while Email assigns id even when it is empty. Insight and
					// None set no execution fields.
					switch (type)
					{
						case SuggestionRecordType.Call:
							mSuggestionFeedback.activity_execution_type__v = "call__v";
							if (!string.IsNullOrEmpty(id))
							{
								mSuggestionFeedback.call2__v = id;
							}
							break;
						case SuggestionRecordType.CallObjective:
							mSuggestionFeedback.activity_execution_type__v = "call_objective__v";
							if (!string.IsNullOrEmpty(id))
							{
								mSuggestionFeedback.call_objective__v = id;
							}
							break;
						case SuggestionRecordType.Email:
							mSuggestionFeedback.activity_execution_type__v = "email__v";
							mSuggestionFeedback.sent_email__v = id;
							break;
						default:
							break;
					}
				}

				// Maps dismiss answers by key: Q1 to Q4 go to dismissfeedback1__v to
				// dismissfeedback4__v, and other keys are ignored. IsYes true becomes "true__v",
				// false becomes "false__v" and null leaves an empty string. For example, {"Q2":
				// IsYes=false} sets dismissfeedback2__v to "false__v".
				if (isDismiss != null && isDismiss.Value == true && suggestionFeedbacks != null && suggestionFeedbacks.Count > 0)
				{
					foreach (var item in suggestionFeedbacks)
					{
						var suggestionFeedback = item.Value;
						var value = string.Empty;

						if (suggestionFeedback.IsYes != null)
						{
							if (suggestionFeedback.IsYes.Value)
							{
								value = "true__v";
							}
						}

						if (suggestionFeedback.IsYes != null)
						{
							if (suggestionFeedback.IsYes.Value == false)
							{
								value = "false__v";
							}
						}

						switch (item.Key)
						{
							case "Q1":
								mSuggestionFeedback.dismissfeedback1__v = value;
								break;
							case "Q2":
								mSuggestionFeedback.dismissfeedback2__v = value;
								break;
							case "Q3":
								mSuggestionFeedback.dismissfeedback3__v = value;
								break;
							case "Q4":
								mSuggestionFeedback.dismissfeedback4__v = value;
								break;

							default:
								break;
						}
					}
				}

				// Lists every field this method may set, including fields left unset in this call.
				var sfSelectFields = new HashSet<string> { NameConstants.dismissfeedback1__v, NameConstants.dismissfeedback2__v, NameConstants.dismissfeedback3__v, NameConstants.dismissfeedback4__v, NameConstants.activity_execution_type__v, NameConstants.call2__v, NameConstants.call_objective__v, NameConstants.sent_email__v, NameConstants.object_type__v, NameConstants.suggestion__v, NameConstants.account__v };

				suggestionFeedbackVM.DataSvc.SelectFields.UnionWith(sfSelectFields);

				// The suggestion is loaded by id. The flag matching isDismiss is then set to 1
				// (actioned, dismissed or marked as complete), and the record is marked as
				// changed.
				var suggestionVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(suggestion.id, NameConstants.suggestion__v, null, eObjectState.NeedsLoad);

				if (suggestionVM != null && suggestionVM.Model != null)
				{
					var actualSuggestion = suggestionVM.Model as MSuggestion;

					if (actualSuggestion != null)
					{
						if (isDismiss == null)
						{
							actualSuggestion.actioned__v = 1;
						}
						else if (isDismiss != null && isDismiss.Value == true)
						{
							actualSuggestion.dismissed__v = 1;

						}
						else if (isDismiss != null && isDismiss.Value == false)
						{
							actualSuggestion.marked_as_complete__v = 1;
						}

						actualSuggestion.IsChanged_vod = true;

						var suggSelectFields = new HashSet<string> { NameConstants.actioned__v, NameConstants.dismissed__v, NameConstants.marked_as_complete__v };

						suggestionVM.DataSvc.SelectFields.UnionWith(new HashSet<string> { NameConstants.id, NameConstants.object_type__v });
						suggestionVM.DataSvc.SelectFields.UnionWith(suggSelectFields);
						// The flag fields are listed in ReadOnlyFieldsToSave as well as in
						// SelectFields.
						suggestionVM.DataSvc.ReadOnlyFieldsToSave.UnionWith(suggSelectFields);
					}
				}

				// Both saves share one pooled connection, held under its lock, in a single
				// transaction. The suggestion is saved only after the feedback save succeeds. The
				// finally block commits only when isSaved is still true and rolls back otherwise,
				// including after an exception. If the suggestion view model or its model is
				// missing, the feedback alone is committed.
				var conn = DbFunc.NewPooledConn;

				using (conn.Lock())
				{
					try
					{
						conn.BeginTransaction();

						isSaved = suggestionFeedbackVM.DataSvc.Save(mSuggestionFeedback, null, conn);

						if (isSaved && suggestionVM != null && suggestionVM.Model != null && suggestionVM.Model is MSuggestion)
						{
							var mSuggestionToSave = suggestionVM.Model as MSuggestion;

							isSaved = suggestionVM.DataSvc.Save(mSuggestionToSave, null, conn);
						}
					}
					catch (Exception)
					{
						isSaved = false;
					}
					finally
					{
						if (isSaved == true)
						{
							conn.Commit();
						}
						else
						{
							conn.Rollback();
						}
					}
				}
			}

			return isSaved;
		}

		/// <summary>
		/// Returns false when no suggestion is found for the id. Otherwise it runs the suggestion's
		/// action anchored on the smart-link button and returns true once ExecuteAction returns,
		/// whatever that action did.
		/// </summary>
		public static bool ExecuteSmartLinkSuggestion(string suggestionId, Action<SmartLinkCallbackResult>? smartLinkSuggestionCallback)
		{
			var isSuccess = false;
			var suggestionVM = GetSmartLinkSuggestionVM(suggestionId, smartLinkSuggestionCallback);

			if (suggestionVM != null)
			{
				var frameworkElement = GetSmarklinkFlyoutTarget();

				suggestionVM.ExecuteAction(frameworkElement!);
				isSuccess = true;
			}

			return isSuccess;
		}

		/// <summary>
		/// Navigates to SuggestionDetail only when the suggestion object is queryable. It does not
		/// check that a record with this id exists.
		/// </summary>
		public static bool LauchSmartLinkSuggestion(string suggestionId)
		{
			bool isSuccess = false;
			var objectDefinition = MetadataProvider.GetDescribeObjectResult(NameConstants.suggestion__v);

			if (objectDefinition is not null && objectDefinition.Queryable == true)
			{
				var eaVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(suggestionId, NameConstants.suggestion__v);
				ServiceLocator.Current.GetInstance<INavigationService>().Navigate("SuggestionDetail", eaVM);

				isSuccess = true;
			}

			return isSuccess;
		}

		/// <summary>
		/// Returns false when the suggestion is not found, when the mark_as_complete__v feedback
		/// type is not in metadata, or when there is no SuggestionModel; otherwise it calls
		/// MarkComplete and returns true.
		/// </summary>
		public static bool CompleteSmartLinkSuggestion(string suggestionId, Action<SmartLinkCallbackResult>? smartLinkSuggestionCallback)
		{
			var suggestionVM = GetSmartLinkSuggestionVM(suggestionId, smartLinkSuggestionCallback);

			if (suggestionVM == null)
			{
				return false;
			}
			if (IsSmarkLinkSuggestionMarkCompleteDefined() == true && suggestionVM.SuggestionModel != null)
			{
				suggestionVM.MarkComplete();
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same checks as completion, but it requires the dismiss__v feedback type and calls
		/// DismissSuggestion.
		/// </summary>
		public static bool DismissSmartLinkSuggestion(string suggestionId, Action<SmartLinkCallbackResult>? smartLinkSuggestionCallback)
		{
			var suggestionVM = GetSmartLinkSuggestionVM(suggestionId, smartLinkSuggestionCallback);

			if (suggestionVM == null)
			{
				return false;
			}
			if (IsSmarkLinkSuggestionDismissDefined() == true && suggestionVM.SuggestionModel != null)
			{
				suggestionVM.DismissSuggestion();
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Wraps the repository's smart-link suggestion in a single-item block and forwards the
		/// callback. The account comes from References under account__vr when that entry is an
		/// MAccount, and is null otherwise.
		/// </summary>
		private static VMSuggestionBlock? GetSmartLinkSuggestionVM(string suggestionId, Action<SmartLinkCallbackResult>? smartLinkSuggestionCallback)
		{
			var suggestionRef = RepoSuggestions.GetSuggestionForSmartLink(suggestionId);

			if (suggestionRef == null)
			{
				return null;
			}

			MAccount? accountRef = null;

			if (suggestionRef.References is not null && suggestionRef.References.ContainsKey(NameConstants.account__vr))
			{
				accountRef = suggestionRef.References[NameConstants.account__vr] as MAccount;
			}

			var suggestionVM = new VMSuggestionBlock(suggestionRef, accountRef, smartLinkSuggestionCallback)
			{
				IsSingleItem = true
			};

			// When object_type__v is empty, SuggestionType keeps whatever the constructor set.
			// Object type names that are not mapped below become None.
			if (suggestionRef.object_type__v.IsSomething())
			{
				var objectTypeName = MetadataProvider.GetObjectTypeApiNameById(suggestionRef.object_type__v, NameConstants.suggestion__v);

				switch (objectTypeName)
				{
					case NameConstants.call__v:
						suggestionVM.SuggestionType = SuggestionRecordType.Call;
						break;
					case NameConstants.insight__v:
						suggestionVM.SuggestionType = SuggestionRecordType.Insight;
						break;
					case NameConstants.email__v:
						suggestionVM.SuggestionType = SuggestionRecordType.Email;
						break;
					case NameConstants.call_objective__v:
						suggestionVM.SuggestionType = SuggestionRecordType.CallObjective;
						break;
					default:
						suggestionVM.SuggestionType = SuggestionRecordType.None;
						break;
				}
			}

			return suggestionVM;
		}

		/// <summary>
		/// Looks through the current frame's Page for the first Button named SmartLinkBtn and
		/// returns null when there is none.
		/// </summary>
		private static FrameworkElement? GetSmarklinkFlyoutTarget()
		{
			var page = ServiceLocator.Current.GetInstance<INavigationService>().Frame.Content as Page;
			var smartLinkBtn = page.GetDescendantsOfType<Button>().FirstOrDefault(x => x.Name == "SmartLinkBtn");

			if (smartLinkBtn != null)
			{
				return smartLinkBtn;
			}

			return null;
		}

		/// <summary>
		/// Checks the same dismiss__v feedback type that CreateSuggestionFeedbackRecord uses when
		/// isDismiss is true, searching with ObjectTypeFilter.All.
		/// </summary>
		private static bool IsSmarkLinkSuggestionDismissDefined()
		{
			return MetadataProvider.GetObjectTypeByApiName("dismiss__v", "suggestion_feedback__v", ObjectTypeFilter.All) != null;
		}

		/// <summary>
		/// Checks the mark_as_complete__v feedback type that CreateSuggestionFeedbackRecord uses
		/// when isDismiss is false.
		/// </summary>
		private static bool IsSmarkLinkSuggestionMarkCompleteDefined()
		{
			return MetadataProvider.GetObjectTypeByApiName("mark_as_complete__v", "suggestion_feedback__v", ObjectTypeFilter.All) != null;
		}
	}
}
