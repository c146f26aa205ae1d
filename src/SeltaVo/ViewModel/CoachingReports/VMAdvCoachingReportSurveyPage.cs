/*
 * Drives the coaching report page for one survey target record. Initialize builds the layout
 * sections from page metadata and then loads questions, either from saved question responses or
 * from the survey's questions, depending on report status. Commands move the report between
 * statuses: in progress, then under employee review, then completed, with recall and clone as side
 * paths. The recall and send commands raise a private flag for the length of the command.
 * SurveyCustomValidations and DoSave read that flag to pick extra checks and field updates. Button
 * visibility comes from the report status, the buttons on the layout, and whether the current user
 * is the record's employee.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Controller;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.Survey;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Expander = SeltaVo.View.Controls.Expander;

namespace SeltaVo.ViewModel.CoachingReports
{
    class VMAdvCoachingReportSurveyPage : VMSurveyTarget
    {
        /// <summary>
        /// Resolved once per instance; supplies field definitions, layout checks and the current
        /// user id used throughout.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        MSurvey _parentSurvey;
        /// <summary>
        /// Set only while the recall or send-to-employee command runs, then reset;
        /// SurveyCustomValidations and DoSave branch on them.
        /// </summary>
        bool _fromRecall = false;
        bool _fromSendToEmployee = false;
        /// <summary>
        /// Lazily queries the parent survey by the target's survey__v id and caches it. When no row
        /// comes back, an empty MSurvey is cached instead, so the query doesn't repeat and callers
        /// see null dates and status.
        /// </summary>
        public MSurvey ParentSurvey
        {
            get
            {
                if (_parentSurvey == null)
                {
                    IDataService dataService = DataServiceFactory.GetInstance();
                    dataService.ObjectName = ObjectDef.Name.survey;
                    dataService.SelectFields = new HashSet<string>
                    {
                        ObjectDef.Survey.id,
                        ObjectDef.Survey.start_date__v,
                        ObjectDef.Survey.end_date__v,
                        ObjectDef.Survey.survey_status__v
                    };
                    // Single quotes are doubled so the id can't end the literal early, for example
                    // a'b becomes a''b.
                    dataService.WhereClause = "id='" + SurveyTargetModel.survey__v?.Replace("'", "''") + "'";
                    dataService.Execute();
                    IList<SObject> parentSurveyRecords = dataService.GetSObjects();
                    if (parentSurveyRecords != null && parentSurveyRecords.Count > 0)
                    {
                        _parentSurvey = parentSurveyRecords[0] as MSurvey;
                    }
                    else
                    {
                        _parentSurvey = new MSurvey();
                    }
                    return _parentSurvey;
                }
                else
                {
                    return _parentSurvey;
                }
            }
        }

        /// <summary>
        /// Initialize appends to this list in place; only assigning a whole new list raises the
        /// change notification.
        /// </summary>
        List<FrameworkElement> _detailSections = new List<FrameworkElement>();
        public List<FrameworkElement> DetailSections
        {
            get { return _detailSections; }
            set { _detailSections = value; RaisePropertyChanged(nameof(DetailSections)); }
        }

        public string TitleText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_TAB_NAME", MessageCatalogConstants.MSG_CAT_SURVEYS, "Coaching Reports");
            }
        }

        /// <summary>
        /// Runs a query on every read, so callers should avoid reading it repeatedly. It returns
        /// true as soon as any question_response row references this target.
        /// </summary>
        public bool HasExistingQuestionResponses
        {
            get
            {
                string whereClause = "survey_target__v = '" + SurveyTargetModel.id?.Replace("'", "''") + "'";
                // When survey targets carry a mobile_id__v field and this record has one,
                // responses that reference either the server id or the mobile id both count.
                if (_metadataProvider.GetFieldDefn("survey_target__v", "mobile_id__v") != null && !String.IsNullOrEmpty(SurveyTargetModel.mobile_id__v))
                {
                    whereClause = $"(survey_target__v ='{SurveyTargetModel.id?.Replace("'", "''")}' OR survey_target__v ='{SurveyTargetModel.mobile_id__v.Replace("'", "''")}')";
                }


                IDataService questionResponseDataService = DataServiceFactory.GetInstance();
                questionResponseDataService.ObjectName = ObjectDef.Name.question_response;
                questionResponseDataService.SelectFields = new HashSet<string>
                {
                    "id"
                };
                questionResponseDataService.WhereClause = whereClause;
                questionResponseDataService.Execute();
                IList<SObject> questionResponseRecords = questionResponseDataService.GetSObjects();
                if (questionResponseRecords != null && questionResponseRecords.Count > 0)
                {
                    return true;
                }
                return false;

            }
        }
        public bool ScrollToRepComment { get; set; }
        public TortenexPage DetailPage { get; private set; }

        /// <summary>
        /// Cancel and Save are offered only while the report is still in progress.
        /// </summary>
        public Visibility CancelBtnVis
        {
            get
            {
                if (SurveyTargetModel.report_status__v == SurveyUtils.IN_PROGRESS_REPORT_STATUS)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility SaveBtnVis
        {
            get
            {
                if (SurveyTargetModel.report_status__v == SurveyUtils.IN_PROGRESS_REPORT_STATUS)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shown only when all of these hold: the report is under employee review, both comment
        /// fields are defined, the comment field is on the layout, the current user is the record's
        /// employee, and comments are set to optional or required.
        /// </summary>
        public Visibility SaveCommentBtnVis
        {
            get
            {
                bool isCommentFieldOnLayout = _metadataProvider.IsFieldOnLayout(ObjectDef.Name.survey_target, SurveyTargetModel.object_type__v, ObjectDef.SurveyTarget.employee_comment__v, false);
                Field employeeComment = _metadataProvider.GetObjectField(ObjectDef.SurveyTarget.employee_comment__v, ObjectDef.Name.survey_target);
                Field enableEmployeeComment = _metadataProvider.GetObjectField(ObjectDef.SurveyTarget.enable_employee_comment__v, ObjectDef.Name.survey_target);

                bool isRecordOwnedByRep = SurveyTargetModel.employee__v == _metadataProvider.GetUserInfo().userId;

                if ((SurveyTargetModel.report_status__v == SurveyUtils.UNDER_EMPLOYEE_REVIEW_STATUS
                    && employeeComment != null && enableEmployeeComment != null)
                    && isCommentFieldOnLayout
                    && isRecordOwnedByRep)
                {
                    if (SurveyTargetModel.enable_employee_comment__v == EnableEmployeeCommentValues.COMMENT_OPTIONAL ||
                    SurveyTargetModel.enable_employee_comment__v == EnableEmployeeCommentValues.COMMENT_REQUIRED)
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sending needs an in-progress report and the send_to_employee__v button on the layout for
        /// this record type.
        /// </summary>
        public Visibility SendToEmployeeBtnVis
        {
            get
            {
                if (SurveyTargetModel.report_status__v == SurveyUtils.IN_PROGRESS_REPORT_STATUS && AdvCoachingReportUtils.HasButtonOnLayout(Model.SObjName, "send_to_employee__v", Model.object_type__v))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility CompleteBtnVis
        {
            get
            {
                // Completion is offered only to the employee while the report is under review. The
                // layout check looks for the complete__v button.
                if (SurveyTargetModel.report_status__v == SurveyUtils.UNDER_EMPLOYEE_REVIEW_STATUS
                    && AdvCoachingReportUtils.HasButtonOnLayout(Model.SObjName, "complete__v", Model.object_type__v)
                    && SurveyTargetModel.employee__v == _metadataProvider.GetUserInfo().userId)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Recall is offered to anyone but the employee, only while under review, and only once: a
        /// set recalled_datetime__v hides it.
        /// </summary>
        public Visibility RecallBtnVis
        {
            get
            {
                if (SurveyTargetModel.report_status__v == SurveyUtils.UNDER_EMPLOYEE_REVIEW_STATUS
                    && AdvCoachingReportUtils.HasButtonOnLayout(Model.SObjName, "recall__v", Model.object_type__v)
                    && !SurveyTargetModel.recalled_datetime__v.HasValue
                    && SurveyTargetModel.employee__v != _metadataProvider.GetUserInfo().userId)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Cloning is allowed on completed or recalled reports for users other than the employee,
        /// and only while the parent survey is published. Today must also fall within its start and
        /// end dates.
        /// </summary>
        public Visibility CloneBtnVis
        {
            get
            {
                var userToday = UserDateUtils.UserToday;
                if ((SurveyTargetModel.report_status__v == SurveyUtils.COMPLETED_REPORT_STATUS ||
                        SurveyTargetModel.report_status__v == SurveyUtils.RECALLED_REPORT_STATUS) &&
                        SurveyTargetModel.employee__v != _metadataProvider.GetUserInfo().userId &&
                        AdvCoachingReportUtils.HasButtonOnLayout(Model.SObjName, AdvCoachingReportUtils.COPY_BUTTONFIELD, Model.object_type__v) &&
                        ParentSurvey.survey_status__v == SurveyUtils.PUBLISHED_SURVEY_STATUS)
                {
                    // Both bounds are inclusive: a today equal to the survey's start or end date
                    // still shows the button.
                    if (ParentSurvey.start_date__v.Value.Date.CompareTo(userToday) <= 0 &&
                        userToday.CompareTo(ParentSurvey.end_date__v.Value.Date) <= 0)
                        return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public VMAdvCoachingReportSurveyPage()
        {
        }


        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);
        }

        /// <summary>
        /// The title is the label of the record's object type.
        /// </summary>
        public override string GetTitle()
        {
            return ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectTypeLabelById(this.Model.object_type__v, this.Model.SObjName, ObjectTypeFilter.ALL);
        }


        /// <summary>
        /// InitInstance runs first so Model and VMState are in place before the page config is
        /// built from them. Sections are rendered in SortingIndex order, and the field map is
        /// handed to SetVMFields before questions load.
        /// </summary>
        public void Initialize(Dictionary<string, object> initParams)
        {
            InitInstance(initParams);

            DescribePageConfigBase pageConfig = DescribePageBuilder.CreatePageConfig(ObjectDef.Name.survey_target, Model.object_type__v, VMState);
            DetailPage = pageConfig.CreateTortenexPage(this);
            DetailPage.SetDataContext(this);
            DetailPage.InitControls(false);
            DetailPage.PageWidth = ViewUtils.GetVerticalPageWidth();

            InitBoundCustomProperties(DetailPage.DescribePage.BoundCustomProperties);

            Dictionary<string, VMField> fldsDict = new Dictionary<string, VMField>();
            // Union drops elements found in both lists, and items without a describe section are
            // skipped so the sort key is never null.
            var tortenexCntrlsCollection = DetailPage.VSections.Union(DetailPage.VControls).Where(x => x.DescribeSection?.DescrSection != null).OrderBy(x => x.DescribeSection.DescrSection.SortingIndex);
            foreach (TortenexSection section in tortenexCntrlsCollection)
            {
                // Collapsed sections contribute neither a control nor their fields.
                if (section.ToRender() != Visibility.Collapsed)
                {
                    FrameworkElement sctionCntrl = section.BuildToggleSection(new Thickness(16, 0, 16, 0), this, true);

                    foreach (var keyPrValue in section.VMFields)
                    {
                        // Keyed by field name; a later section with the same field overwrites the
                        // earlier entry.
                        fldsDict[keyPrValue.DescribeControl.DefnField.Name] = keyPrValue;
                    }
                    foreach (var keyPrValue in section.AddedVMFields)
                    {
                        fldsDict[keyPrValue.DescribeControl.DefnField.Name] = keyPrValue;
                    }
                    if (sctionCntrl != null)
                    {
                        // Expanders are styled in place with a white background and a 9-pixel
                        // bottom gap.
                        if (sctionCntrl is Expander)
                        {
                            (sctionCntrl as Expander).Background = new SolidColorBrush(Microsoft.UI.Colors.White);
                            Thickness margin = (sctionCntrl as Expander).Margin;
                            margin.Bottom = 9;
                            (sctionCntrl as Expander).Margin = margin;
                        }
                        else if (sctionCntrl is Grid)
                        {
                            // Grids are wrapped in a new white Grid that carries the margin
                            // instead, so the section's own margin stays as it is.
                            sctionCntrl = new Grid
                            {
                                Margin = new Thickness(0, 0, 0, 9),
                                Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                                Children = { sctionCntrl }
                            };
                        }
                        DetailSections.Add(sctionCntrl);
                    }
                }
            }

            SetVMFields(fldsDict);

            LoadSurveyQuestions();
        }


        void LoadSurveyQuestions()
        {
            // In-progress reports open editable. They reuse saved answers if any exist, otherwise
            // they start from the survey's questions.
            if (SurveyTargetModel.report_status__v == "in_progress__v")
            {
                IsCoachingReportEditMode = true;
                if (HasExistingQuestionResponses)
                {
                    IsDataLoadedFromQuestionResponseObject = true;
                    InitializeDataFromQuestionResponseObject();
                }
                else
                {
                    InitializeDataFromSurveyQuestionObject();
                }
            }
            else
            {
                // Every other status is read-only and always loads from saved responses.
                IsDataLoadedFromQuestionResponseObject = true;
                IsCoachingReportViewMode = true;
                InitializeDataFromQuestionResponseObject();
            }
        }

        /// <summary>
        /// Returns true when completion must stop because completed_datetime__v is missing or not
        /// editable. The error is added only once, even on repeated clicks.
        /// </summary>
        bool RunCompleteValidation()
        {
            bool shouldStopSaveAndNavigation = false;
            var completedDateTimeField = _metadataProvider.GetObjectField(ObjectDef.SurveyTarget.completed_datetime__v, ObjectDef.Name.survey_target);
            if (completedDateTimeField == null || !completedDateTimeField.Editable)
            {
                string errMsg = MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_NO_COMPLT_PERM", MessageCatalogConstants.MSG_CAT_SURVEYS, "You do not have permission to mark this Coaching Report as complete.");
                if (!RecordErrors.Contains(errMsg))
                    RecordErrors.Add(errMsg);

                shouldStopSaveAndNavigation = true;
            }

            return shouldStopSaveAndNavigation;
        }

        /// <summary>
        /// Returns true when completion must wait. An empty optional comment opens a confirmation
        /// anchored above the button and returns true. Its Complete choice later calls
        /// ExecuteCompleteAction, and Go Back scrolls to the comment. A required comment runs full
        /// validation instead. A disabled, empty or unknown setting, or any status other than under
        /// review, returns false so completion proceeds.
        /// </summary>
        bool RunCompleteValidationForRepComment(Button button)
        {
            bool shouldStopSaveAndNavigation = false;

            // Employee comment related validation
            Field employeeComment = _metadataProvider.GetFieldDefn(ObjectDef.Name.survey_target, ObjectDef.SurveyTarget.employee_comment__v);
            Field enableEmployeeCommentField = _metadataProvider.GetFieldDefn(ObjectDef.Name.survey_target, ObjectDef.SurveyTarget.enable_employee_comment__v);

            if (employeeComment != null && enableEmployeeCommentField != null && SurveyTargetModel.report_status__v == SurveyUtils.UNDER_EMPLOYEE_REVIEW_STATUS && !String.IsNullOrEmpty(SurveyTargetModel.enable_employee_comment__v))
            {
                if (SurveyTargetModel.enable_employee_comment__v != EnableEmployeeCommentValues.DISABLED)
                {
                    if (SurveyTargetModel.enable_employee_comment__v == EnableEmployeeCommentValues.COMMENT_OPTIONAL)
                    {
                        if (String.IsNullOrEmpty(SurveyTargetModel.employee_comment__v))
                        {
                            string msg = MessageManager.getMessageCatalogWithDefault("ENHCD_COACHING_EMPTY_COMMENT_CONFIRMATION", MessageCatalogConstants.MSG_CAT_SURVEYS, "Are you sure you want to complete this form without entering a comment?");
                            string goBackContent = MessageManager.getMessageCatalogWithDefault("GOBACK", MessageCatalogConstants.MSG_CAT_COMMON, "Go Back");
                            string completeAnywayContent = MessageManager.getMessageCatalogWithDefault("COMPLETE", MessageCatalogConstants.MSG_CAT_COMMON, "Complete");
                            var popover = new TortenexWarning(msg, completeAnywayContent, goBackContent, RepCommentCompleteOK, RepCommentCompleteCancel);
                            popover.Show(button, Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top);
                            shouldStopSaveAndNavigation = true;
                        }
                    }
                    else if (SurveyTargetModel.enable_employee_comment__v == EnableEmployeeCommentValues.COMMENT_REQUIRED)
                    {
                        // Errors are cleared first so only this validation's messages are shown.
                        this.RecordErrors.Clear();
                        if (!this.Validate())
                        {
                            ShowError = true;
                            shouldStopSaveAndNavigation = true;
                        }
                        else
                        {
                            return shouldStopSaveAndNavigation;
                        }
                    }
                }
            }
            return shouldStopSaveAndNavigation;
        }

        /// <summary>
        /// Numbers are always validated. The send and recall checks run only while the matching
        /// command has set its flag. Their return values are discarded; errors surface through
        /// RecordErrors.
        /// </summary>
        internal override void SurveyCustomValidations()
        {
            ValidateNumbers();
            if (_fromSendToEmployee)
            {
                RunValidation();
                RunSendToEmployeeValidation();
            }
            else if (_fromRecall)
            {
                RunRecallValidation();
            }
        }

        /// <summary>
        /// Applies the status transition for the active command before the base save. Sending hands
        /// ownership to the employee, and recall hands it back to the coach. Both use local
        /// DateTime.Now for their timestamps.
        /// </summary>
        public override bool DoSave(bool allowAutoSend = true)
        {
            if (_fromSendToEmployee)
            {
                SurveyTargetModel.sent_to_employee_datetime__v = DateTime.Now;
                SurveyTargetModel.ownerid__v = SurveyTargetModel.employee__v;
                SurveyTargetModel.report_status__v = SurveyUtils.UNDER_EMPLOYEE_REVIEW_STATUS;
            }
            else if (_fromRecall)
            {
                SurveyTargetModel.ownerid__v = SurveyTargetModel.coach__v;
                SurveyTargetModel.recalled_datetime__v = DateTime.Now;
                SurveyTargetModel.report_status__v = SurveyUtils.RECALLED_REPORT_STATUS;
            }
            return base.DoSave(allowAutoSend);
        }

        void RepCommentCompleteOK(object s, RoutedEventArgs e)
        {
            ExecuteCompleteAction();
        }

        void RepCommentCompleteCancel(object s, RoutedEventArgs e)
        {
            AppMessage.ACRRepCommentScrollIntoView.Send(0);
        }

        /// <summary>
        /// Blocks recall with a single error when recalled_datetime__v is missing or not editable.
        /// </summary>
        bool RunRecallValidation()
        {
            bool ret = false;
            var recalledDateTimeField = _metadataProvider.GetObjectField(ObjectDef.SurveyTarget.recalled_datetime__v, ObjectDef.Name.survey_target);
            if (recalledDateTimeField == null || !recalledDateTimeField.Editable)
            {
                string errMsg = MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_NO_RECALL_PERM", MessageCatalogConstants.MSG_CAT_SURVEYS, "You do not have permission to recall this Coaching Report.");
                if (!RecordErrors.Contains(errMsg))
                    RecordErrors.Add(errMsg);

                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Gathers all three send errors independently, so a user can see permission,
        /// missing-employee and expiry messages at once.
        /// </summary>
        bool RunSendToEmployeeValidation()
        {
            bool ret = false;

            var sentToEmployeeDateTimeField = _metadataProvider.GetObjectField(ObjectDef.SurveyTarget.sent_to_employee_datetime__v, ObjectDef.Name.survey_target);
            if (sentToEmployeeDateTimeField == null || !sentToEmployeeDateTimeField.Editable)
            {
                string errMsg = MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_NO_SEND_PERM", MessageCatalogConstants.MSG_CAT_SURVEYS, "You do not have permission to send this Coaching report to the employee.");
                if (!RecordErrors.Contains(errMsg))
                    RecordErrors.Add(errMsg);

                ret = true;
            }

            if (String.IsNullOrEmpty(SurveyTargetModel.employee__v))
            {
                string errMsg = MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_EMPLY_REQUIRED", MessageCatalogConstants.MSG_CAT_SURVEYS, "An employee must be selected prior to sending to the employee.");
                if (!RecordErrors.Contains(errMsg))
                    RecordErrors.Add(errMsg);

                ret = true;
            }

            // The day count is truncated toward zero. An end date 12 hours in the past gives
            // TotalDays of -0.5, which casts to 0, so the report is not yet treated as expired.
            if (!SurveyTargetModel.end_date__v.HasValue || ((int)(SurveyTargetModel.end_date__v.Value - UserDateUtils.UserNow).TotalDays) < 0)
            {
                string errMsg = MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_EXPIRED_MSG", MessageCatalogConstants.MSG_CAT_SURVEYS, "Cannot send an expired Coaching Report to the employee.");
                if (!RecordErrors.Contains(errMsg))
                    RecordErrors.Add(errMsg);

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Each read builds a new command. On success the page saves with auto-send allowed and
        /// navigates back.
        /// </summary>
        public override RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.RecordErrors.Clear();
                    if (!this.Validate())
                    {
                        ShowError = true;
                    }
                    else
                    {
                        DoSave(true);
                        ShowError = false;
                        this.NavigationService.GoBack();
                    }
                });
            }
        }

        /// <summary>
        /// Saves only the comment through its own data service instead of DoSave, leaving status
        /// and owner unchanged. Auto-send is triggered only when the save reports success, and the
        /// page goes back either way.
        /// </summary>
        public RelayCommand SaveCommentCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.RecordErrors.Clear();
                    if (!this.Validate())
                    {
                        ShowError = true;
                    }
                    else
                    {
                        IDataService dataService = DataServiceFactory.GetInstance();
                        dataService.ObjectName = ObjectDef.Name.survey_target;
                        dataService.SelectFields = new HashSet<string> { ObjectDef.SurveyTarget.employee_comment__v };
                        if (dataService.Save(SurveyTargetModel))
                            RealTimeSyncUtils.TriggerAutoSend();

                        this.NavigationService.GoBack();
                    }
                });
            }
        }

        /// <summary>
        /// The permission check runs first, and the comment check runs only if it passes. When the
        /// confirmation popover is shown, completion is left to its Complete callback.
        /// </summary>
        public RelayCommand<Button> Commandcomplete__v
        {
            get
            {
                return new RelayCommand<Button>(button =>
                {
                    var shouldStopSaveAndNavigation = RunCompleteValidation();
                    if (shouldStopSaveAndNavigation)
                    {
                        ShowError = true;
                    }
                    else if (!RunCompleteValidationForRepComment(button))
                    {
                        ExecuteCompleteAction();
                    }

                });
            }
        }

        /// <summary>
        /// Stamps the report completed, saves and leaves the page. Reached directly or from the
        /// empty-comment confirmation.
        /// </summary>
        void ExecuteCompleteAction()
        {
            ShowError = false;
            RecordErrors.Clear();
            SurveyTargetModel.report_status__v = SurveyUtils.COMPLETED_REPORT_STATUS;
            SurveyTargetModel.completed_datetime__v = DateTime.Now;
            DoSave(true);
            this.NavigationService.GoBack();
        }

        public RelayCommand<SObject> Commandrecall__v
        {
            get
            {
                return new RelayCommand<SObject>(selected =>
                {
                    // Set before CustomValidations and kept through DoSave, so both the recall
                    // check and the recall field updates apply. It is cleared at the end so later
                    // saves behave normally.
                    _fromRecall = true;
                    RecordErrors.Clear();
                    CustomValidations();
                    // Success is judged by RecordErrors alone, which was emptied just before the
                    // validations ran.
                    if (RecordErrors.Count > 0)
                    {
                        ShowError = true;
                    }
                    else
                    {
                        ShowError = false;
                        DoSave(true);
                        this.NavigationService.GoBack();
                    }
                    _fromRecall = false;
                });
            }
        }

        public RelayCommand<SObject> Commandsend_to_employee__v
        {
            get
            {
                return new RelayCommand<SObject>(selected =>
                {
                    RecordErrors.Clear();
                    // Stays set through DoSave so the send-to-employee transition is applied, then
                    // is cleared on both outcomes.
                    _fromSendToEmployee = true;

                    if (!this.Validate())
                    {
                        ShowError = true;
                    }
                    else
                    {
                        ShowError = false;
                        RecordErrors.Clear();
                        DoSave(true);
                        this.NavigationService.GoBack();
                    }
                    _fromSendToEmployee = false;
                });
            }
        }
        public RelayCommand Commandclonethis__v
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // A null copy aborts the clone with no feedback and no navigation.
                    MSurveyTarget clonedSurveyTargetModel = CopySurveyTarget(); 
                    if (clonedSurveyTargetModel == null)
                        return;

                    // The copy restarts as an in-progress, saved report with all workflow
                    // timestamps cleared. It keeps a reference to the source id so its responses
                    // can be tied back to the original.
                    clonedSurveyTargetModel.survey_target_status__v = SurveyUtils.SAVED_SURVEY_TARGET_STATUS;
                    clonedSurveyTargetModel.report_status__v = SurveyUtils.IN_PROGRESS_REPORT_STATUS;
                    clonedSurveyTargetModel.sent_to_employee_datetime__v = null;
                    clonedSurveyTargetModel.completed_datetime__v = null;
                    clonedSurveyTargetModel.recalled_datetime__v = null;
                    clonedSurveyTargetModel.review_date__v = null;
                    clonedSurveyTargetModel.UpdateResponseSurveyTargetReference = SurveyTargetModel.id;

                    var initParams = new Dictionary<string, object>()
                {
                   { "Model", clonedSurveyTargetModel }
                };

                    // The new view model is created in the New state and told to load questions
                    // for a cloned report. GetDataService is called before Initialize.
                    var detailVM = new VMAdvCoachingReportSurveyPage
                    {
                        LoadForClonedCoachingReportQuestions = true,
                        Model = clonedSurveyTargetModel,
                        SObjectName = clonedSurveyTargetModel.SObjName,
                        RecordTypeId = clonedSurveyTargetModel.object_type__v,
                        VMState = Metadata.eObjectState.eObjectState_New
                    };
                    detailVM.GetDataService();
                    detailVM.Initialize(initParams);

                    // The current page is popped before navigating, so going back from the clone
                    // skips the source report.
                    this.NavigationService.Pop();
                    this.NavigationService.Navigate("AdvCoachingReportSurveyPage", detailVM);
                });
            }
        }
    }
}
