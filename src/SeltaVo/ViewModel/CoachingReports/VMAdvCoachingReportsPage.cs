/*
 * Backs a list of coaching reports (survey_target__v records) and the actions taken on the
 * selected one. OriginalSourceColl holds the records that search reads, and
 * getSearchTextBoxResults refills SourceColl, the list on screen, with the records that match in
 * any page field. The New button opens a survey__v lookup; picking a survey copies its shared
 * fields into a new coaching_report__v survey target and opens the survey page in NEW state.
 * Complete, recall and clone work on CurrentlySelectedListViewItem. Complete and recall save it
 * and trigger a send, with auto-sync merging switched off around the save.
 */
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.PropertyViewModel.InputComponent;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.CoachingReports
{
	public class VMAdvCoachingReportsPage : VMBase
	{
		private SeltaVo.Model.MSurveyTarget _currentlySelectedListViewItem;

		/// <summary>
		/// The setter has no equality check, so every assignment raises change notifications for
		/// the item and for the three button-visibility properties, letting their bindings re-read
		/// them.
		/// </summary>
		public SeltaVo.Model.MSurveyTarget CurrentlySelectedListViewItem
		{
			get => _currentlySelectedListViewItem;
			set
			{
				_currentlySelectedListViewItem = value;
				RaisePropertyChanged("CurrentlySelectedListViewItem");
				RaisePropertyChanged("CompleteBtnVis");
				RaisePropertyChanged("RecallBtnVis");
				RaisePropertyChanged("CloneBtnVis");
			}
		}

		/// <summary>
		/// Runs a survey__v query on every read, selecting every metadata field of survey__v; with
		/// no selection or no matching row it returns a new empty MSurvey.
		/// </summary>
		public SeltaVo.Model.MSurvey ParentSurvey
		{
			get
			{
				if (this.CurrentlySelectedListViewItem == null)
					return new SeltaVo.Model.MSurvey();
				IEnumerable<Field> surveyFields = this.MetadataProvider.GetObjectFields("survey__v");
				HashSet<string> selFields = new HashSet<string>();
				foreach (Field fld in surveyFields)
					selFields.Add(fld.Name);
				SeltaVo.Repository.IDataService mdsvc = DataServiceFactory.GetInstance();
				mdsvc.ObjectName = "survey__v";
				mdsvc.SelectFields = selFields;
				// Single quotes are doubled for the query literal, so an id of a'b gives
				// id='a''b'; a null survey__v gives id=''.
				mdsvc.WhereClause = "id='" + this.CurrentlySelectedListViewItem.survey__v?.Replace("'", "''") + "'";
				mdsvc.Execute(true);
				IList<SeltaVo.Model.SObject> surveyRecords = mdsvc.GetSObjects();
				return surveyRecords == null || surveyRecords.Count <= 0 ? new SeltaVo.Model.MSurvey() : surveyRecords[0] as SeltaVo.Model.MSurvey;
			}
		}

		public string SearchWaterMark => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");

		private string _searchText = string.Empty;
		public string SearchText
		{
			get => _searchText;
			set => SetProperty(ref _searchText, value, "SearchText");
		}

		protected string[] _messageFields;

		/// <summary>
		/// Field configurations that define the searchable columns; getSearchTextBoxResults walks
		/// them in order.
		/// </summary>
		protected List<DescribeFieldConfig> _pageFields = new List<DescribeFieldConfig>();

		internal List<DescribeFieldConfig> PageFields => _pageFields;

		protected int _rowsCount;

		/// <summary>
		/// The setter raises a change only for CountText, the text that displays this value.
		/// </summary>
		public int RowsCount
		{
			get => this._rowsCount;
			set
			{
				this._rowsCount = value;
				this.RaisePropertyChanged("CountText");
			}
		}

		public string CountText => MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", this.RowsCount.ToString());

		internal RelatedlistSortCmdParam CurrentSortColumn;
		/// <summary>
		/// Unfiltered records that search reads; SourceColl holds only the current matches.
		/// </summary>
		internal List<SObject> OriginalSourceColl { get; } = new List<SObject>();

		protected ObservableCollection<SObject> _sourceColl = new ObservableCollection<SObject>();

		public ObservableCollection<SObject> SourceColl
		{
			get => this._sourceColl;
			set => SetProperty(ref _sourceColl, value, "SourceColl");
		}

		public string TitleText => MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_TAB_NAME", MessageCatalogConstants.MSG_CAT_SURVEYS, "Coaching Reports");

		public string NewLabel => CommonMessageManager.GetNewMessage();

		/// <summary>
		/// Evaluated on every read. The button shows only when mobile_id__v is editable, both
		/// object types are available to the user, and both objects allow create, edit and delete.
		/// </summary>
		public bool ShowNewButton {
			get {
				// If Mobile ID is not editable send a False back;
				Field mobile_id = this.MetadataProvider.GetObjectField("mobile_id__v", "survey_target__v");
				if (mobile_id == null || mobile_id.Editable == false)
					return false;

				// If the object type is not valid and available send a False back
				if (this.MetadataProvider.GetObjectTypeByApiName("coaching_report__v", "survey_target__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.UserAccess) == null)
					return false;

				// Coaching responses need the crm_coaching__v type on question_response__v as
				// well.
				if (this.MetadataProvider.GetObjectTypeByApiName("crm_coaching__v", "question_response__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.UserAccess) == null)
					return false;

				// A missing describe result for either object hides the button.
				DescribeObjectResult survey_target = MetadataProvider.GetDescribeObjectResult("survey_target__v");
				DescribeObjectResult question_response = MetadataProvider.GetDescribeObjectResult("question_response__v");
				return (question_response != null && question_response.Creatable && question_response.Editable && question_response.Deletable
						&& survey_target != null && survey_target.Creatable && survey_target.Editable && survey_target.Deletable);
			}
		}

		/// <summary>
		/// Case-insensitive substring search over every page field of every original record. The
		/// Contains checks add each record once, so results are ordered by the first field that
		/// matches: with fields A then B, a record matching only A comes before one matching only
		/// B. An empty search string matches every record whose checked value is present, because
		/// IndexOf of an empty string is 0.
		/// </summary>
		private void getSearchTextBoxResults(string searchString)
		{
			var searchResults = new ObservableCollection<SObject>();

			foreach (var describeFieldConfig in PageFields)
			{
				string fieldName = describeFieldConfig.GetFieldName();
				foreach (SObject mSurveyTarget in OriginalSourceColl)
				{
					// Reference fields match on the name__v of the related record, found under the
					// field's outbound relationship name.
					if (describeFieldConfig.BindProperty.StartsWith("References"))
					{
						string outbound_name = describeFieldConfig.DefnField.RelationshipOutboundName;
						if (mSurveyTarget.References[outbound_name].name__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 && !searchResults.Contains(mSurveyTarget))
							searchResults.Add(mSurveyTarget);
					}
					else
					{
						object fieldValue = mSurveyTarget.GetValue(fieldName);
						if (fieldValue != null)
						{
							// Dates are turned into the user's display format first, so the search
							// matches the text the user sees.
							if (describeFieldConfig.DefnField.Type == FieldType.Date || describeFieldConfig.DefnField.Type == FieldType.DateTime)
							{
								if (LocalizationUtils.convertDateFormatDbToUser(LocalizationUtils.DateToString(((DateTime?)fieldValue).Value)).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 && !searchResults.Contains(mSurveyTarget))
									searchResults.Add(mSurveyTarget);
							}
							else if (describeFieldConfig.DefnField.Type == FieldType.Picklist)
							{
								// Picklists match on the label of the active entry whose Name
								// equals the stored value; a stored value with no active entry
								// never matches.
								PicklistEntry value = describeFieldConfig.DefnField.ActivePicklistValues.FirstOrDefault(x => x.Name == fieldValue as string);
								if (value != null && value.Label.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 && !searchResults.Contains(mSurveyTarget))
									searchResults.Add(mSurveyTarget);
							}
							else if (((string)fieldValue).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 && !searchResults.Contains(mSurveyTarget))
								searchResults.Add(mSurveyTarget);
						}
					}
				}
			}

			// The existing collection is cleared and refilled rather than replaced, so anything
			// bound to this instance sees the change.
			SourceColl.Clear();
			foreach (var item in searchResults)
				SourceColl.Add(item);
		}

		/// <summary>
		/// Handles the survey lookup selection and uses only the first added item, which must be a
		/// GenericObjectSummary.
		/// </summary>
		private void CoachingReportLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count <= 0 || !(e.AddedItems[0] is GenericObjectSummary genericObjectSummary))
				return;

			// A null field list is treated as empty, which leaves nothing to copy.
			IEnumerable<Field> surveyFields = MetadataProvider.GetObjectFields("survey__v") ?? Array.Empty<Field>();

			var surveyTargetFields = MetadataProvider.GetObjectFields("survey_target__v") ?? Array.Empty<Field>();
			List<string> excludedFields = new List<string>() { "channels__v" };

			HashSet<string> selFields = new HashSet<string>();
			foreach (Field fld in surveyFields)
			{
				Field surveyTargetFld = surveyTargetFields.FirstOrDefault(x => x.Name == fld.Name);
				// A survey field is copied only if survey_target__v has a field of the same name
				// that is neither unique nor a dependent picklist and is not channels__v.
				if (surveyTargetFld != null && !surveyTargetFld.Unique && !surveyTargetFld.DependentPicklist && !excludedFields.Contains(surveyTargetFld.Name))
					selFields.Add(fld.Name);
			}

			SeltaVo.Repository.IDataService mdsvc = DataServiceFactory.GetInstance();
			mdsvc.ObjectName = "survey__v";
			mdsvc.SelectFields = selFields;
			mdsvc.WhereClause = "id='" + genericObjectSummary.Id?.Replace("'", "''") + "'";
			mdsvc.Execute(true);
			IList<SeltaVo.Model.SObject> surveyRecords = mdsvc.GetSObjects();
			SeltaVo.Model.MSurvey surveyRecord = new SeltaVo.Model.MSurvey();
			if (surveyRecords != null && surveyRecords.Count > 0)
				surveyRecord = surveyRecords[0] as SeltaVo.Model.MSurvey;

			// Without an accessible coaching_report__v type no record is built and no navigation
			// happens.
			ObjectType surveyTargetRecordType = MetadataProvider.GetObjectTypeByApiName("coaching_report__v", "survey_target__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.UserAccess);
			if (surveyTargetRecordType == null)
				return;

			MSurveyTarget surveyTargetRecord = SObjectBuilder.CreateNewInstance("survey_target__v", surveyTargetRecordType.Id) as MSurveyTarget;

			// Identity, audit, ownership, status and type fields are never copied, so the new
			// record keeps the values CreateNewInstance gave it.
			HashSet<string> excludedFields1 = new HashSet<string>() {
				"id",
				"external_id__v",
				"mobile_id__v",
				"created_date__v",
				"created_by__v",
				"modified_by__v",
				"modified_date__v",
				"SystemModstamp",
				"ownerid__v",
				"survey_target_status__v",
				"object_type__v",
				"RecordTypeName"
			};

			foreach (string fieldName in selFields)
			{
				if (!excludedFields1.Contains(fieldName))
					surveyTargetRecord.SetValue(fieldName, surveyRecord.GetValue(fieldName));
			}

			// Handling owner and coach for new record created by rep
			string currentUserId = MetadataProvider.GetUserInfo().userId;
			surveyTargetRecord.ownerid__v = currentUserId;
			surveyTargetRecord.coach__v = currentUserId;

			// A new report starts in progress and saved, and is linked to the chosen survey.
			surveyTargetRecord.report_status__v = "in_progress__v";
			surveyTargetRecord.survey_target_status__v = "saved__v";
			surveyTargetRecord.survey__v = surveyRecord.id;

			Dictionary<string, object> objParams = new Dictionary<string, object>();
			objParams.Add("Model", surveyTargetRecord);

			// The record reaches the page both through Model and through the Model entry in
			// objParams that Initialize receives.
			VMAdvCoachingReportSurveyPage model = new VMAdvCoachingReportSurveyPage();
			model.Model = surveyTargetRecord;

			model.SObjectName = surveyTargetRecord.SObjName;
			model.RecordTypeId = surveyTargetRecord.object_type__v;
			model.VMState = eObjectState.NEW;
			model.GetDataService();
			model.Initialize(objParams);

			CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate("AdvCoachingReportSurveyPage", model);
		}

		/// <summary>
		/// Returns true, meaning completion is blocked, only when survey_target__v has no
		/// completed_datetime__v field.
		/// </summary>
		private bool RunCompleteValidation()
		{
			bool preventUpdate = false;
			// Disable the Complete button when completed_datetime__v field is not available
			Field completeDateTime = MetadataProvider.GetObjectField("completed_datetime__v", "survey_target__v");
			if (completeDateTime == null)
				preventUpdate = true;

			return preventUpdate;
		}

		/// <summary>
		/// Static, and builds a new command on each read; it opens the report without scrolling to
		/// the rep comment.
		/// </summary>
		public static RelayCommand<SeltaVo.Model.SObject> CommandView {
			get => new RelayCommand<SeltaVo.Model.SObject>(selected => {
				OpenCoachingReport(selected, false);
			});
		}

		/// <summary>
		/// Only in_progress__v reports open editable; every other status opens read-only. The
		/// record is reloaded through the page's data service with its id as bind variable, and
		/// Model is set only when a row comes back. Unlike the new and clone paths, Initialize gets
		/// an empty parameter dictionary.
		/// </summary>
		private static void OpenCoachingReport(Model.SObject selected, bool scrollToRepComment = false)
		{
			MSurveyTarget surveyTargetRecord = selected as MSurveyTarget;
			Dictionary<string, object> objParams = new Dictionary<string, object>();
			VMAdvCoachingReportSurveyPage model = new VMAdvCoachingReportSurveyPage();
			model.SObjectName = surveyTargetRecord.SObjName;
			model.RecordTypeId = surveyTargetRecord.object_type__v;
			if (surveyTargetRecord.report_status__v == "in_progress__v")
				model.VMState = eObjectState.EDIT;
			else
				model.VMState = eObjectState.READONLY;

			model.GetDataService();
			model.DataSvc.SetBindVariables(new List<object> { surveyTargetRecord.id });
			model.DataSvc.Execute(true);

			var results = model.DataSvc.GetSObjects();
			if (results.Count > 0)
				model.Model = results[0];

			model.Initialize(objParams);
			// Set after Initialize, so the page reads the flag after it has set itself up.
			if (scrollToRepComment)
				model.ScrollToRepComment = true;
			CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate("AdvCoachingReportSurveyPage", model);
		}

		/// <summary>
		/// Each read builds a new command; the selection handler is attached before the lookup
		/// opens, so the first selection is caught.
		/// </summary>
		public RelayCommand CommandNewButton {
			get => new RelayCommand(() =>
			{
				Lookup c = new Lookup(MessageManager.getMessageCatalogWithDefault("SELECT_COACHING_REPORT", MessageCatalogConstants.MSG_CAT_SURVEYS, "Select Coaching Report"), "survey__v")
				{
					VMLinkLabel = new VMLinkLabel("survey__v", this, null)
				};
				c.SearchCompleted += new System.EventHandler<SelectionChangedEventArgs>(CoachingReportLookup_SearchCompleted);
				c.open();
			});
		}

		public RelayCommand Commandcomplete__v =>
			new RelayCommand(CommandCompleteHandler);

		/// <summary>
		/// Completes the selected report, or routes the employee to the comment section instead.
		/// </summary>
		private void CommandCompleteHandler()
		{
			// The report is looked up in SourceColl by id, so the selected item must still be in
			// the visible list.
			var curReport = SourceColl.FirstOrDefault(x => x.id == CurrentlySelectedListViewItem.id) as MSurveyTarget;

			// Handle automatic select case (required or optional)
			if (curReport.employee__v == MetadataProvider.GetUserInfo().userId && curReport.report_status__v == "under_employee_review__v" && !string.IsNullOrEmpty(curReport.enable_employee_comment__v))
			{
				// When the employee may or must comment, the report opens scrolled to the rep
				// comment instead of being completed.
				if (curReport.enable_employee_comment__v == "comment_required__v" || curReport.enable_employee_comment__v == "comment_optional__v")
				{
					OpenCoachingReport(curReport, true);
					return;
				}
			}

			// Auto-sync merging is off while the record changes and is saved, then restored from
			// the current navigation's merge status.
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
			CurrentlySelectedListViewItem.report_status__v = "completed__v";
			CurrentlySelectedListViewItem.completed_datetime__v = DateTime.Now;
			// Filtering runs again after the status change and before the save.
			getSearchTextBoxResults(this.SearchText);
			DataServiceFactory.GetInstance().Save(CurrentlySelectedListViewItem);
			Sync.RealTimeSyncUtils.TriggerAutoSend();
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
			RaisePropertyChanged("CompleteBtnVis");
		}

		public RelayCommand Commandrecall__v =>
			new RelayCommand(CommandRecallHandler);

		/// <summary>
		/// Recalls the selected report by giving ownership back to its coach and stamping the
		/// recall time, then saves and triggers a send like completion.
		/// </summary>
		private void CommandRecallHandler()
		{
			var curReport = SourceColl.FirstOrDefault(x => x.id == CurrentlySelectedListViewItem.id) as MSurveyTarget;
			CurrentlySelectedListViewItem.ownerid__v = curReport.coach__v;
			CurrentlySelectedListViewItem.recalled_datetime__v = DateTime.Now;
			getSearchTextBoxResults(this.SearchText);
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
			DataServiceFactory.GetInstance().Save(this.CurrentlySelectedListViewItem);
			Sync.RealTimeSyncUtils.TriggerAutoSend();
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
			RaisePropertyChanged("RecallBtnVis");
		}

		public RelayCommand Commandclonethis__v =>
			new RelayCommand(CommandCloneHandler);

		/// <summary>
		/// Builds an editable copy of the selected report and opens it without saving. The copy
		/// gets a new id, keeps the name, is owned by the current user, restarts as in progress and
		/// loses its sent, completed, recalled and review dates.
		/// </summary>
		private void CommandCloneHandler()
		{
			MSurveyTarget surveyTargetRecordClone = this.CurrentlySelectedListViewItem.Clone() as MSurveyTarget;
			surveyTargetRecordClone.SetNewId();
			surveyTargetRecordClone.name__v = this.CurrentlySelectedListViewItem.name__v;

			surveyTargetRecordClone.ownerid__v = this.MetadataProvider.GetUserInfo().userId;
			surveyTargetRecordClone.report_status__v = "in_progress__v";

			surveyTargetRecordClone.sent_to_employee_datetime__v = null;
			surveyTargetRecordClone.completed_datetime__v = null;
			surveyTargetRecordClone.recalled_datetime__v = null;
			surveyTargetRecordClone.review_date__v = null;

			// Points the clone's responses back to the source report, together with
			// LoadForClonedCoachingReportQuestions below.
			surveyTargetRecordClone.UpdateResponseSurveyTargetReference = this.CurrentlySelectedListViewItem.id;

			Dictionary<string, object> objParams = new Dictionary<string, object>();
			objParams.Add("Model", surveyTargetRecordClone);

			VMAdvCoachingReportSurveyPage model = new VMAdvCoachingReportSurveyPage();
			model.LoadForClonedCoachingReportQuestions = true;
			model.Model = surveyTargetRecordClone;
			model.SObjectName = surveyTargetRecordClone.SObjName;
			model.RecordTypeId = surveyTargetRecordClone.object_type__v;
			model.VMState = eObjectState.EDIT;
			model.GetDataService();
			model.Initialize(objParams);

			NavigationService.Navigate("AdvCoachingReportSurveyPage", model);
		}
	}
}
