/*
 * Turns a survey target record into an ordered list of SurveyQuestionItem rows for display and
 * editing, and writes the answers back before saving. Questions come either from
 * survey_question__v definitions, for new or late-updated answers that may reuse earlier
 * responses, or from the record's existing question_responses__vr children. Both paths append to
 * SurveyQuestions without clearing it, number each item and run a per-type setup.
 * LoadErrorMessages flags start-date, product, channel and account-type problems and sets HasError
 * or HasWarning, which makes the loaders build read-only items. Validation copies selections into
 * the response objects, checks them according to _statusOverride, and DoSave attaches every
 * response before the base save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Features;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using CommonServiceLocator;
using SeltaVo.Utils;
using SeltaVo.Repository;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.ViewModel.Survey
{
    public partial class VMSurveyTarget : VMBase
    {
        /// <summary>
        /// Resolved from the service locator when the instance is created. It turns the survey's
        /// product id into a product name for the restriction check in LoadErrorMessages.
        /// </summary>
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();

        /// <summary>
        /// When true, LoadErrorMessages requires the clm__v channel instead of crm__v.
        /// </summary>
        private bool _CLMOverlay = false;
        /// <summary>
        /// The loaders add items straight to this field. Replacing the whole collection through
        /// SurveyQuestions raises a change notification.
        /// </summary>
        private ObservableCollection<SurveyQuestionItem> _surveyQuestions = new ObservableCollection<SurveyQuestionItem>();
        private MSurveyTarget _surveyTargetModel;
        private bool _hideAccountTab;
        private bool _showError = false;
        /// <summary>
        /// Null until MaxDigits is first read, then cached for the life of the view model.
        /// </summary>
        private int? maxdigits;   //max digit for number question
        private bool _isSurveyExpired;
        /// <summary>
        /// Set to "saved__v" or "submitted__v" by the Save and Submit commands. It chooses the
        /// validation set, and DoSave writes it into the status and then clears it, so it affects a
        /// single save.
        /// </summary>
        protected string _statusOverride;

        /// <summary>
        /// When true, choice setup reads the answer choices and earlier selections from the
        /// response record instead of the survey question definition. The empty-response fallback
        /// sets it to false.
        /// </summary>
        public bool IsDataLoadedFromQuestionResponseObject { get; set; }

        public bool CLMOverlay
        {
            get { return _CLMOverlay; }
            set { SetProperty(ref _CLMOverlay, value); }
        }

        public bool QuestionsLoadedInOverlayMode { get; set; }

        public bool IsCoachingReportViewMode { get; set; }

        public bool IsCoachingReportEditMode { get; set; }

        public bool LoadForClonedCoachingReportQuestions { get; set; }

        public ObservableCollection<SurveyQuestionItem> SurveyQuestions
        {
            get => _surveyQuestions;
            set => SetProperty(ref _surveyQuestions, value);
        }


        /// <summary>
        /// User surveys show the linked user as last name, comma and space, first name, or an empty
        /// string when there is no user or it can't be loaded. Other surveys show the
        /// anonymous-response message when anonymous, otherwise the account display name.
        /// </summary>
        public string TabDisplayName
        {
            get
            {
                if (SurveyTargetModel.RecordTypeName == "user_survey__v")
                {
                    if (!string.IsNullOrEmpty(SurveyTargetModel.user__v))
                    {
                        MUser user = DataServiceUtils.GetObjectFromId("user__sys", SurveyTargetModel.user__v, new List<string>
                        {
                            "last_name__sys",
                            "first_name__sys"
                        }) as MUser;
                        if (user != null)
                        {
                            string[] param = new string[] { user.last_name__sys, user.first_name__sys };
                            return string.Join(", ", param);
                        }
                    }
                    return string.Empty;
                }
                else
                {
                    if (SurveyTargetModel.anonymous_response__v)
                    {
                        return CoreMessageManager.SurveyAnonymousResponseMessage;
                    }
                    else
                    {
                        return SurveyTargetModel.account_display_name__v;
                    }
                }
            }
        }

        /// <summary>
        /// Lazily casts Model on first read. While the cast gives null it is retried on each read.
        /// The setter replaces only this cached value, not Model.
        /// </summary>
        public MSurveyTarget SurveyTargetModel
        {
            get
            {
                if (_surveyTargetModel == null)
                {
                    _surveyTargetModel = Model as MSurveyTarget;
                }
                return _surveyTargetModel;
            }
            set
            {
                _surveyTargetModel = value;
                RaisePropertyChanged("SurveyTargetModel");
            }
        }

        public bool HideAccountTab
        {
            get => _hideAccountTab;
            set => SetProperty(ref _hideAccountTab, value);
        }

        public bool ShowError
        {
            get => _showError;
            set
            {
                _showError = value;
                RaisePropertyChanged("ShowError");
            }
        }

        //max digit for number question
        public int MaxDigits
        {
            // Uses the precision of question_response__v.number__v, or 18 when that field is
            // missing from metadata. The result is cached in maxdigits.
            get
            {
                if (maxdigits == null)
                {
                    Field @field = MetadataProvider.GetObjectField("number__v", "question_response__v");
                    if (@field == null)
                    {
                        maxdigits = 18;
                    }
                    else
                    {
                        maxdigits = @field.Precision;
                    }
                }
                return (int)maxdigits;
            }
        }

        public VMSurveyTarget()
        {
            // The clone-ignore entries keep the question list and the flip view out of view model
            // clones.
            DisableLink = true;
            SObjectName = "survey_target__v";
            CloneIgnoreFields.Add("VMSurveyTarget._vmCLMFlipview");
            CloneIgnoreFields.Add("VMSurveyTarget._surveyQuestions");
        }

        /// <summary>
        /// Makes sure the record is fetched with every survey_target__v field and every
        /// question_response__v field on its question_responses__vr child.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();
            HashSet<string> fields = new HashSet<string>();
            var objFields = MetadataProvider.GetObjectFields("survey_target__v");
            foreach (var objField in objFields)
            {
                fields.Add(objField.Name);
            }
            DataSvc.SelectFields.UnionWith(fields);
            var dataSvc = DataSvc.GetChild("question_responses__vr");
            var questionResponseFields = new HashSet<string>();
            var questionResponseObjFields = MetadataProvider.GetObjectFields("question_response__v");
            foreach (var objField in questionResponseObjFields)
            {
                questionResponseFields.Add(objField.Name);
            }
            // If there is no child service yet, one is created under a key built from the parent
            // service's key. Otherwise the response fields are merged into whatever it already
            // selects.
            if (dataSvc == null)
            {
                var childDataSvc = DataServiceFactory.GetInstance(DataSvc.Key + ".question_responses__vr");
                childDataSvc.ObjectName = "question_response__v";
                childDataSvc.SelectFields = questionResponseFields;
                DataSvc.AddChild("question_responses__vr", childDataSvc);
            }
            else // We need to explicitly define the fields to fetch from question_response__v
            {
                if (dataSvc.SelectFields == null)
                {
                    dataSvc.SelectFields = questionResponseFields;
                }
                else
                {
                    dataSvc.SelectFields.UnionWith(questionResponseFields);
                }
            }

            //Need account object for account attestation
            var parentDataSvc = DataSvc.GetParent("account__vr");
            // The tsf__v child is attached only when the account parent service exists. No new
            // parent is created here.
            if (parentDataSvc != null)
            {
                var fun = DataServiceFactory.GetInstance();
                fun.ObjectName = "tsf__v";
                fun.SelectFields = MetadataProvider.GetObjectFields("tsf__v").Select(x => x.Name).ToHashSet();
                parentDataSvc.AddChild("tsf__vr", fun);
            }
        }

        /// <summary>
        /// Builds items from the survey's question definitions, ordered by order__v. Single quotes
        /// in the survey id are doubled so the value stays inside the quoted where clause.
        /// </summary>
        public void InitializeDataFromSurveyQuestionObject()   // Only for new question responses
        {
            IDataService surveyQuestions = DataServiceFactory.GetInstance();
            surveyQuestions.ObjectName = "survey_question__v";
            surveyQuestions.SelectFields = new HashSet<string>();
            foreach (var field in MetadataProvider.GetObjectFields("survey_question__v"))
            {
                surveyQuestions.SelectFields.Add(field.Name);
            }
            surveyQuestions.WhereClause = "survey__v = '" + SurveyTargetModel.survey__v?.Replace("'", "''") + "'";
            surveyQuestions.Execute();

            // load existing response data if LoadForClonedCoachingReportQuestions is tru (cloning a corching report)
            var questionResponseDetailList = new List<MQuestionResponse>();
            // Earlier answers are loaded only in update mode or when cloning a coaching report,
            // using the original target id stored by UpdateCommand.
            if (SurveyTargetModel.IsUpdateModeActive || LoadForClonedCoachingReportQuestions)
            {
                var responseData = DataServiceFactory.GetInstance();
                responseData.ObjectName = "question_response__v";
                responseData.SelectFields = new HashSet<string>();
                var responseFields = MetadataProvider.GetObjectFields("question_response__v");
                foreach (var field in responseFields)
                {
                    responseData.SelectFields.Add(field.Name);
                }
                responseData.WhereClause = "survey_target__v = '" + SurveyTargetModel.UpdateResponseSurveyTargetReference?.Replace("'", "''") + "'";
                responseData.Execute();

                foreach (MQuestionResponse data in responseData.GetSObjects())
                {
                    questionResponseDetailList.Add(data);
                }
            }

            int count = 0;
            SurveyQuestionItem lastOne = null;
            // A description item gets no divider line and removes the divider from the item before
            // it, so no line separates a description from its neighbours.
            foreach (MSurveyQuestion sq in surveyQuestions.GetSObjects().OrderBy(x => (x as MSurveyQuestion).order__v))
            {
                SurveyQuestionItem item = new SurveyQuestionItem();
                item.SurveyQuestionData = sq;
                item.SurveyQuestionText = sq.text__v;
                item.Order = sq.order__v;
                item.IsRequired = sq.required__v;
                item.QuestionNumber = DetermineQuestionNumber(sq.order__v);
                if (item.IsDescription)
                {
                    item.HasDividerLine = false;
                    if (lastOne != null)
                    {
                        lastOne.HasDividerLine = false;
                    }
                }
                lastOne = item;
                // HasError and HasWarning set by LoadErrorMessages force the read-only branch even
                // when the record is in edit mode.
                if (SurveyTargetModel.isViewMode || SurveyTargetModel.HasError || SurveyTargetModel.HasWarning || IsCoachingReportViewMode)
                {
                    EnsureQuestionResponseInitialized(item, sq);
                    InitializeSurveyQuestionData(item);
                    item.IsEditable = false;
                }
                else if (SurveyTargetModel.isEditMode || IsCoachingReportEditMode)
                {
                    // An earlier response is reused only if its trimmed text and its type match
                    // the question and its choices match one by one, ignoring line-ending
                    // differences and weights. For example, choices "Yes;1;No;0" against
                    // "Yes;1;Maybe;0" give two choices each, but the second differs, so a blank
                    // response is created instead.
                    MQuestionResponse reponse = null;
                    if (SurveyTargetModel.IsUpdateModeActive || LoadForClonedCoachingReportQuestions)
                    {
                        reponse = questionResponseDetailList.FirstOrDefault(x => x.survey_question__v == sq.id);
                        if (reponse != null)
                        {
                            // If all the props are same 
                            if (reponse.question_text__v.Trim().ReplaceLineEndings().IsSameAs(sq.text__v.Trim().ReplaceLineEndings()) &&
                                reponse.type__v.Equals(sq.object_type__v))
                            {
                                ObservableCollection<AnswerChoice> sQAnswerChoices = ConvertToWeightsAndValues(sq.answer_choice__v?.Split(';', StringSplitOptions.TrimEntries) ?? Array.Empty<string>());
                                ObservableCollection<AnswerChoice> qRAnswerChoices = ConvertToWeightsAndValues(reponse.answer_choice__v?.Split(';', StringSplitOptions.TrimEntries) ?? Array.Empty<string>());

                                if (sQAnswerChoices.Count != qRAnswerChoices.Count)
                                {
                                    item.IsDataReusableForUpdateResponse = false;
                                }
                                else
                                {
                                    item.IsDataReusableForUpdateResponse = true;
                                    for (int i = 0; i < sQAnswerChoices.Count; i++)
                                    {
                                        if (sQAnswerChoices[i].Choice.ReplaceLineEndings() != qRAnswerChoices[i].Choice.ReplaceLineEndings())
                                        {
                                            item.IsDataReusableForUpdateResponse = false;
                                            break;
                                        }
                                    }
                                    if (item.IsDataReusableForUpdateResponse)     // only when all answer options are same will assign responses
                                    {
                                        // The reused answer is a clone with a new id that points
                                        // at the current target, so the earlier target's response
                                        // is left as it was.
                                        item.QuestionResponseData = (MQuestionResponse)reponse.Clone();
                                        item.QuestionResponseData.SetNewId();     // Set new Id
                                        item.QuestionResponseData.References["survey_target__vr"] = Model;     // Set reference
                                    }
                                }
                            }
                            else
                            {
                                item.IsDataReusableForUpdateResponse = false;

                            }
                        }
                    }
                    // Creates a blank response only when none was reused above.
                    EnsureQuestionResponseInitialized(item, sq);

                    // for CoachingReport, skip the question if not found
                    if (LoadForClonedCoachingReportQuestions && reponse == null)
                    {
                        continue;
                    }
                    InitializeSurveyQuestionData(item);
                    item.IsEditable = true;
                }
                // An item that matches neither the view nor the edit condition is still added, but
                // without choice or number setup.
                _surveyQuestions.Add(item);
                count++;
            }
        }

        /// <summary>
        /// Ensures that question response is set and appropriately associated with properties
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sq"></param>
        private void EnsureQuestionResponseInitialized(SurveyQuestionItem item, MSurveyQuestion sq)
        {
            // Does nothing when the item already has a response. Otherwise it creates one whose
            // object type depends on the context: crm_coaching__v for coaching report modes,
            // suggestions__v for coaching targets and crm__v for everything else. It then copies
            // the question's text, type, choices, order and required flag into it.
            if (item.QuestionResponseData == null)
            {
                var typeId = string.Empty;
                if (IsCoachingReportEditMode || IsCoachingReportViewMode)
                {
                    typeId = MetadataProvider.GetObjectTypeIdByApi("crm_coaching__v", "question_response__v", ObjectTypeFilter.None);
                }
                else if (SurveyTargetModel != null && SurveyTargetModel.SurveyTargetType == SurveyTargetType.Coaching)
                {
                    typeId = MetadataProvider.GetObjectTypeIdByApi("suggestions__v", "question_response__v", ObjectTypeFilter.None);
                }
                else
                {
                    typeId = MetadataProvider.GetObjectTypeIdByApi("crm__v", "question_response__v", ObjectTypeFilter.None);
                }
                MQuestionResponse responseData = (MQuestionResponse)SObjectBuilder.CreateNewInstance("question_response__v", typeId);
                responseData.question_text__v = sq.text__v;
                responseData.type__v = sq.object_type__v;
                responseData.survey_target__v = SurveyTargetModel.id;
                responseData.survey_question__v = sq.id;
                responseData.answer_choice__v = sq.answer_choice__v;
                responseData.order__v = sq.order__v;
                responseData.required__v = sq.required__v;

                item.QuestionResponseData = responseData;
                if (item.QuestionResponseData.References == null)
                {
                    item.QuestionResponseData.References = new Dictionary<string, SObject>();
                }
                item.QuestionResponseData.References["survey_target__vr"] = Model;

                // The response joins the model's child list only when that key already exists.
                // DoSave adds any responses still missing before saving.
                if (Model.Children != null && Model.Children.ContainsKey("question_responses__vr"))
                {
                    Model.Children["question_responses__vr"].Add(responseData);
                }
            }
        }

        /// <summary>
        /// The number is order plus one minus the descriptions already in the list, so it must be
        /// computed before the item is added. For orders 0, 1 (a description) and 2, the items get
        /// "1.", "2." and "2.". A result of zero or less gives an empty string.
        /// </summary>
        private string DetermineQuestionNumber(long orderVod)
        {
            long totalDescriptions = 0;
            foreach (SurveyQuestionItem x in _surveyQuestions)
                if (x.QuestionObjectTypeApiName == "description__v")
                    totalDescriptions++;

            long questionNumVod = orderVod + 1 - totalDescriptions;
            return (questionNumVod > 0) ? questionNumVod + "." : "";
        }

        /// <summary>
        /// Builds items from saved responses ordered by order__v. The items carry only
        /// QuestionResponseData and no SurveyQuestionData, so choice setup depends on
        /// IsDataLoadedFromQuestionResponseObject being true.
        /// </summary>
        public void InitializeDataFromQuestionResponseObject()   // For the question responses that have already been answered, or are in-progress (late submitted)
        {
            var sortedQuestionResponses = SurveyTargetModel.GetChild("question_responses__vr").OrderBy(x => (x as MQuestionResponse).order__v);

            // With no saved responses it falls back to the question definitions, and clears the
            // flag so choice setup reads those definitions.
            if (sortedQuestionResponses.Count() == 0)
            {
                IsDataLoadedFromQuestionResponseObject = false;
                InitializeDataFromSurveyQuestionObject();
                return;
            }

            int count = 0;
            SurveyQuestionItem lastOne = null;
            foreach (MQuestionResponse response in sortedQuestionResponses)
            {
                SurveyQuestionItem item = new SurveyQuestionItem();
                item.QuestionResponseData = response;
                item.SurveyQuestionText = response.question_text__v;
                item.Order = response.order__v;
                item.IsRequired = response.required__v;
                item.QuestionNumber = DetermineQuestionNumber(response.order__v);
                if (item.IsDescription)
                {
                    item.HasDividerLine = false;
                    if (lastOne != null)
                    {
                        lastOne.HasDividerLine = false;
                    }
                }
                lastOne = item;

                if (SurveyTargetModel.isViewMode || SurveyTargetModel.HasError || SurveyTargetModel.HasWarning || IsCoachingReportViewMode)
                {
                    InitializeSurveyQuestionData(item);
                    item.IsEditable = false;
                }
                else if (SurveyTargetModel.isEditMode || IsCoachingReportEditMode)
                {
                    InitializeSurveyQuestionData(item);
                    item.IsEditable = true;
                }
                _surveyQuestions.Add(item);
                count++;
            }
        }

        /// <summary>
        /// Picklist setup: choices come from the saved response when loading or reusing, otherwise
        /// from the question. A question that is not required gets an empty "None" choice first.
        /// </summary>
        private void InitializePicklistSurveyQuestion(SurveyQuestionItem item)
        {
            string[] answerChoices;
            var responsedAnswerChoices = new ObservableCollection<AnswerChoice>();
            if (IsDataLoadedFromQuestionResponseObject || item.IsDataReusableForUpdateResponse)
            {
                answerChoices = item.QuestionResponseData.answer_choice__v
                                                 .Split(';', StringSplitOptions.TrimEntries);
                responsedAnswerChoices = ConvertToWeightsAndValues(item.QuestionResponseData.response__v?.Split(';', StringSplitOptions.TrimEntries) ?? Array.Empty<string>());
            }
            else
            {
                answerChoices = item.SurveyQuestionData.answer_choice__v.Split(';', StringSplitOptions.TrimEntries);
            }

            item.AnswerChoices = ConvertToWeightsAndValues(answerChoices);
            if (!item.IsRequired)
            {
                var answerChoice = new AnswerChoice { Choice = string.Empty, Label = MessageManager.StringNone };
                item.AnswerChoices.Insert(0, answerChoice);
            }

            // A saved value that matches a current choice is written back unchanged. A value that
            // matches none stays as stored. New optional questions start with the empty "None"
            // answer.
            if (IsDataLoadedFromQuestionResponseObject || item.IsDataReusableForUpdateResponse)
            {
                foreach (AnswerChoice resultAnswer in responsedAnswerChoices)
                {
                    foreach (AnswerChoice choice in item.AnswerChoices)
                    {
                        if (choice.Choice == resultAnswer.Choice)
                        {
                            item.QuestionResponseData.response__v = resultAnswer.Choice;
                        }
                    }
                }
            }
            else
            {
                if (!item.IsRequired)
                {
                    item.QuestionResponseData.response__v = string.Empty;     // default selected value will be no respone (first one)
                }
            }
        }

        /// <summary>
        /// Multi-select setup ticks every choice whose Choice equals one of the saved
        /// semicolon-separated values. No "None" entry is added, because an empty selection already
        /// means no answer.
        /// </summary>
        private void InitializeMultiSelectSurveyQuestion(SurveyQuestionItem item, bool isReadOnly = false)
        {
            string[] answerChoices;
            var responsedAnswerChoices = new ObservableCollection<AnswerChoice>();
            if (IsDataLoadedFromQuestionResponseObject || item.IsDataReusableForUpdateResponse)
            {
                answerChoices = item.QuestionResponseData.answer_choice__v
                                                 .Split(';', StringSplitOptions.TrimEntries);
                responsedAnswerChoices = ConvertToWeightsAndValues(item.QuestionResponseData.response__v?.Split(';', StringSplitOptions.TrimEntries) ?? Array.Empty<string>());
            }
            else
            {
                answerChoices = item.SurveyQuestionData.answer_choice__v.Split(';', StringSplitOptions.TrimEntries);
            }
            item.AnswerChoices = ConvertToWeightsAndValues(answerChoices);

            if (IsDataLoadedFromQuestionResponseObject || item.IsDataReusableForUpdateResponse)
            {
                foreach (AnswerChoice resultAnswer in responsedAnswerChoices)
                {
                    foreach (AnswerChoice choice in item.AnswerChoices)
                    {
                        if (choice.Choice == resultAnswer.Choice)
                        {
                            choice.IsSelected = true;
                        }
                    }
                }
            }
        }

        private void InitializeRadioSurveyQuestion(SurveyQuestionItem item, bool isReadOnly = false)
        {
            string[] answerChoices;
            var responsedAnswerChoices = new ObservableCollection<AnswerChoice>();
            if (IsDataLoadedFromQuestionResponseObject || item.IsDataReusableForUpdateResponse)
            {
                answerChoices = item.QuestionResponseData.answer_choice__v
                                                 .Split(';', StringSplitOptions.TrimEntries);
                responsedAnswerChoices = ConvertToWeightsAndValues(item.QuestionResponseData.response__v?.Split(';', StringSplitOptions.TrimEntries) ?? Array.Empty<string>());
            }
            else
            {
                answerChoices = item.SurveyQuestionData.answer_choice__v.Split(';', StringSplitOptions.TrimEntries);
            }
            item.AnswerChoices = ConvertToWeightsAndValues(answerChoices);

            // The leading "None" choice is preselected only for a fresh answer. When earlier data
            // is loaded, the saved selection decides instead.
            if (!item.IsRequired)
            {
                var answerChoice = new AnswerChoice
                {
                    Choice = string.Empty,
                    Label = MessageManager.StringNone,
                    IsSelected = !IsDataLoadedFromQuestionResponseObject && !item.IsDataReusableForUpdateResponse
                };
                item.AnswerChoices.Insert(0, answerChoice);
            }

            if (IsDataLoadedFromQuestionResponseObject || item.IsDataReusableForUpdateResponse)
            {
                foreach (AnswerChoice choice in item.AnswerChoices)
                {
                    if (responsedAnswerChoices.Any(x => x.Choice == choice.Choice))    //set the radio button only when it's the selected choice
                    {
                        // An exception while setting the selection is logged and the loop moves on
                        // to the next choice.
                        try
                        {
                            choice.IsSelected = true;
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteException("Exception in VMSurveyTarget.buildRadioButtonControl() when setting RadioButton.IsChecked", ex);
                        }
                    }
                }
            }
        }
         
        /// <summary>
        /// Treats the list as choice/weight pairs. An even-index entry is a choice, and the entry
        /// after it becomes its weight if it parses as an int. For example, ["Yes","1","No","0"]
        /// gives Yes with weight 1 and No with weight 0. If the next entry does not parse, both are
        /// added as plain choices: ["A","B","C"] gives A, B and C, with C caught by the
        /// out-of-range index. Odd-index entries are never read as choices unless they fail to
        /// parse as weights.
        /// </summary>
        private ObservableCollection<AnswerChoice> ConvertToWeightsAndValues(string[] responseValues)
        {
            ObservableCollection<AnswerChoice> answerChoices = new ObservableCollection<AnswerChoice>();
            for (int i = 0; i < responseValues.Count(); i++)
            {
                AnswerChoice choice = new AnswerChoice();
                if (i % 2 != 1)
                {
                    choice.Choice = choice.Label = responseValues[i];
                    try
                    {
                        choice.Weight = int.Parse(responseValues[i + 1]);
                    }
                    catch (Exception)
                    {
                        if (i + 1 >= responseValues.Count())    //Logic for populating the weights.
                        {
                            answerChoices.Add(choice);
                            continue;
                        }
                        AnswerChoice choice2 = new AnswerChoice();
                        choice2.Choice = choice2.Label = responseValues[i + 1];
                        answerChoices.Add(choice);
                        answerChoices.Add(choice2);
                        continue;
                    }
                    answerChoices.Add(choice);
                }
            }
            return answerChoices;
        }
        
        /// <summary>
        /// Only choice and number types get setup here. Other types, such as text or date, are left
        /// untouched.
        /// </summary>
        private void InitializeSurveyQuestionData(SurveyQuestionItem item)
        {
            switch (item.QuestionObjectTypeApiName)
            {
                case "picklist__v":
                    InitializePicklistSurveyQuestion(item);
                    break;
                case "radio__v":
                    InitializeRadioSurveyQuestion(item);
                    break;
                case "multiselect__v":
                    InitializeMultiSelectSurveyQuestion(item);
                    break;
                case "number__v":
                    // Minimum and maximum fall back to the full decimal range when the field
                    // metadata is missing. Number questions allow 0 decimal places and decimal
                    // questions allow 2.
                    item.NumberValue = item.QuestionResponseData?.number__v;
                    Field fieldDefn_number = MetadataProvider.GetFieldDefn("question_response__v", "number__v");
                    item.Minimum = fieldDefn_number?.MinValue ?? decimal.MinValue;
                    item.Maximum = fieldDefn_number?.MaxValue ?? decimal.MaxValue;
                    item.MaximumDecimalPlaces = 0;
                    item.FieldLabel = fieldDefn_number?.Label ?? string.Empty;
                    item.ShowDecimalError = false;
                    break;
                case "decimal__v":
                    item.NumberValue = item.QuestionResponseData?.decimal__v;
                    Field fieldDefn_decimal = MetadataProvider.GetFieldDefn("question_response__v", "decimal__v");
                    item.Minimum = fieldDefn_decimal?.MinValue ?? decimal.MinValue;
                    item.Maximum = fieldDefn_decimal?.MaxValue ?? decimal.MaxValue;
                    item.MaximumDecimalPlaces = 2;
                    item.FieldLabel = fieldDefn_decimal?.Label ?? string.Empty;
                    item.ShowDecimalError = true;
                    break;
            }
        }

        /// <summary>
        /// Copies UI state into each response before validation. Picklist answers are not handled
        /// here because they are read straight from response__v.
        /// </summary>
        internal void UpdateQuestionResponsesFromUi()
        {
            foreach (SurveyQuestionItem item in SurveyQuestions)
            {
                var responseData = item.QuestionResponseData;
                switch (item.QuestionObjectTypeApiName)
                {
                    case "multiselect__v":
                    case "radio__v":
                        // Radio gives the first selected Choice or an empty string. Multi-select
                        // gives the selected non-empty choices joined by ";", for example "A;C".
                        responseData.response__v = ConvertSelectedItemsToResponse(item, item.QuestionObjectTypeApiName);
                        break;
                    case "number__v":
                        if (item.NumberValue.HasValue)
                        {
                            // Convert.ToInt32 rounds to the nearest integer, with halves going to
                            // the even number. A value outside the int range is not copied, and
                            // ValidateNumbers reports it as out of range.
                            if (Math.Round(item.NumberValue.Value) is >= int.MinValue and <= int.MaxValue)
                                responseData.number__v = Convert.ToInt32(item.NumberValue);
                        }
                        else
                        {
                            responseData.number__v = null;
                        }
                        break;
                    case "decimal__v":
                        if (item.NumberValue.HasValue)
                        {
                            // Round large decimals
                            responseData.decimal__v = decimal.Round(item.NumberValue.Value, 2);
                        }
                        else
                        {
                            responseData.decimal__v = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Set by LoadErrorMessages once the end date has passed. Expiry turns the record into a
        /// warning instead of an error.
        /// </summary>
        public bool IsSurveyExpired
        {
            get => _isSurveyExpired;
            set => SetProperty(ref _isSurveyExpired, value);
        }

        public string SurveyExpiredWarningMessage => MessageManager.getMessageCatalogWithDefault("SURVEY_COMPLETED",
            MessageCatalogConstants.MSG_CAT_SURVEYS,
            "This survey has ended.");

        /// <summary>
        /// Rebuilds RecordErrors for the loaded record. Any error sets HasError and expiry sets
        /// HasWarning; neither flag is reset to false here.
        /// </summary>
        public void LoadErrorMessages()
        {
            RecordErrors.Clear();

            DateTime today = UserDateUtils.UserToday;
            // A target still in development, or one whose start date is after the user's today,
            // gets the "not available yet" error.
            if (SurveyTargetModel.survey_target_status__v == "development__v" ||
                SurveyTargetModel.start_date__v.Value.CompareTo(today) > 0)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("SURVEY_START_DATE_ERROR",
                    MessageCatalogConstants.MSG_CAT_SURVEYS,
                    "This record is not available yet."));
            }
            if (today.CompareTo(SurveyTargetModel.end_date__v.Value) > 0) { 
                IsSurveyExpired = true;
            }

            // Check that this survey has a legit product
            MSurvey parentProdRef = DataServiceUtils.GetObjectFromId("survey__v",
                SurveyTargetModel.survey__v,
                new HashSet<string>{
                    "product__v"
                }) as MSurvey;
            // The product restriction check is skipped for coaching targets and whenever the
            // account or the survey can't be loaded.
            MAccount targetAccount = SurveyTargetModel.GetParent("account__vr") as MAccount;
            if (targetAccount != null && parentProdRef != null && 
                SurveyTargetModel.SurveyTargetType != SurveyTargetType.Coaching &&
                targetAccount.IsProductRestrictedForAccount(_metadataDbService.GetObjectNameFromId("product__v", parentProdRef.product__v)))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("RESTRICTED_PRODUCT_EXECUTION_ERROR",
                    MessageCatalogConstants.MSG_CAT_SURVEYS,
                    "This survey references a product that is restricted for this account."));
            }

            // Check that this survey is targeting the correct channel
            string channelToCheck = "crm__v";
            // channels__v is tested with a substring Contains on the raw text. Coaching targets
            // listing suggestions__v are exempt from the channel error.
            if (CLMOverlay)
            {
                channelToCheck = "clm__v";
            }
            if (string.IsNullOrWhiteSpace(SurveyTargetModel.channels__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("NO_CHANNEL_ERROR",
                    MessageCatalogConstants.MSG_CAT_SURVEYS,
                    "This survey has not been assigned to any channels."));
            }
            else if (!SurveyTargetModel.channels__v.Contains(channelToCheck))
            {
                // We only show the crm msg if this isn't a coaching record
                // If this is a coaching record, we'll ignore the channel check
                if (!(SurveyTargetModel.channels__v.Contains("suggestions__v") &&
                    SurveyTargetModel.SurveyTargetType == SurveyTargetType.Coaching))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("CHANNEL_ERROR",
                        MessageCatalogConstants.MSG_CAT_SURVEYS,
                        "This survey is only available on the following channels: {0}").Replace("{0}", SurveyTargetModel.channels__v));
                }
            }

            // Check that this survey is targeting the correct account type
            string errMsg = string.Empty;
            // The account-type check runs only when survey__v has an account_types__v field in
            // metadata. It is skipped for coaching targets.
            if (MetadataProvider.GetObjectField("account_types__v", "survey__v") != null)
            {
                MSurvey survey = DataServiceUtils.GetObjectFromId("survey__v",
                    SurveyTargetModel.survey__v,
                    new HashSet<string>
                    {
                        "account_types__v"
                    }) as MSurvey;
                if (survey != null)
                {
                    string acctTypeShort = survey.account_types__v;   // These are in short-term API names separated by ;
                    if (!string.IsNullOrEmpty(acctTypeShort) && SurveyTargetModel.SurveyTargetType != SurveyTargetType.Coaching)
                    {
                        // For example "type_a__v;;type_b__v" yields two names, since empty entries
                        // are dropped. No error is raised when the account's type can't be
                        // resolved to an API name.
                        string[] acctTypes = acctTypeShort.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (acctTypes.Count() > 0)
                        {
                            var acctType = targetAccount != null ? targetAccount.object_type__v : string.Empty;
                            string actTypeApiName = MetadataProvider.GetObjectTypeApiNameById(acctType, "account__v");
                            if (!string.IsNullOrEmpty(actTypeApiName))
                            {
                                if (!acctTypes.Contains(actTypeApiName))
                                {
                                    errMsg = MessageManager.getMessageCatalogWithDefault("ACCOUNT_TYPE_ERROR",
                                        MessageCatalogConstants.MSG_CAT_SURVEYS,
                                        "This survey is not eligible for the selected account type.");
                                    RecordErrors.Add(errMsg);
                                }
                            }
                        }
                    }
                }
            }

            if (RecordErrors.Count > 0)
                SurveyTargetModel.HasError = true;
            if (IsSurveyExpired)
                SurveyTargetModel.HasWarning = true;
        }

        /// <summary>
        /// Clears every item's error, then runs the required and number checks for submit, or only
        /// the number checks for save. Any other status runs neither.
        /// </summary>
        internal virtual void SurveyCustomValidations()
        {
            SurveyQuestions.ForEach(x => x.ErrorMessage = string.Empty);
            if (_statusOverride == "submitted__v")
            {
                RunValidation();
                return;
            }
            if (_statusOverride == "saved__v")
            {
                ValidateNumbers();
            }
        }

        /// <summary>
        /// Both checks always run, so each failing item gets its own message. The shared
        /// required-question message is added to RecordErrors only once.
        /// </summary>
        internal bool RunValidation()
        {
            bool hasError = false;
            if (ThrowRequiredError())
            {
                if (!RecordErrors.Contains(MessageManager.getMessageCatalogWithDefault("REQUIRED_QUESTION_ERROR",
                    MessageCatalogConstants.MSG_CAT_SURVEYS,
                    "Please answer all required questions.")))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("REQUIRED_QUESTION_ERROR",
                        MessageCatalogConstants.MSG_CAT_SURVEYS,
                        "Please answer all required questions."));
                }
                hasError = true;
            }
            if (ValidateNumbers())
            {
                hasError = true;
            }
            return hasError;
        }

        public override bool DoSave(bool allowAutoSend = true)
        {
            // Applies the pending status and clears it, so a later save without a command doesn't
            // reuse it.
            if (!string.IsNullOrEmpty(_statusOverride))
            {
                SurveyTargetModel.survey_target_status__v = _statusOverride;
            }
            _statusOverride = null;

            // The submit timestamp uses local DateTime.Now. It is written only when the field
            // exists in metadata and the status is submitted or late submission.
            if (MetadataProvider.DoesFieldExist("survey_target__v", "submitted_datetime__v"))
            {
                if (SurveyTargetModel.survey_target_status__v == "submitted__v" ||
                SurveyTargetModel.survey_target_status__v == "late_submission__v")
                {
                    SurveyTargetModel.submitted_datetime__v = DateTime.Now;
                }
            }

            // Any response built by the loaders but not yet in the child list is attached here, so
            // RelatedChildrenToSave can include it.
            var questionResponses = SurveyTargetModel.GetChild("question_responses__vr");
            foreach (var item in SurveyQuestions)
            {
                var responseData = item.QuestionResponseData;
                if (responseData != null && !questionResponses.Contains(responseData))
                {
                    questionResponses.Add(responseData);
                }
            }
            return base.DoSave(allowAutoSend);
        }

        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            // UI values are copied into the responses only for editable records. View mode, error,
            // warning and coaching view mode skip the copy.
            if (!SurveyTargetModel.isViewMode &&
                !SurveyTargetModel.HasError &&
                !SurveyTargetModel.HasWarning &&
                !IsCoachingReportViewMode)
            {
                if (SurveyTargetModel.isEditMode || IsCoachingReportEditMode)
                {
                    UpdateQuestionResponsesFromUi();
                }
            }

            return base.Validate(usePageLayout, useCloneValidation);
        }

        /// <summary>
        /// Adds the survey rules, chosen by _statusOverride, to the base custom validations.
        /// </summary>
        public override void CustomValidations()
        {
            base.CustomValidations();
            SurveyCustomValidations();
        }

        protected override ISet<string> RelatedChildrenToSave()
        {
            // Only question_responses__vr is saved along with the survey target.
            return new HashSet<string>
            {
                "question_responses__vr"
            };
        }

        /// <summary>
        /// Checks every number and decimal answer against the question_response__v field limits,
        /// writing the message onto the item and into RecordErrors.
        /// </summary>
        internal bool ValidateNumbers()
        {
            bool hasError = false;
            string msgErrorNumInputStr = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_NUMBER,
                MessageCatalogConstants.MSG_CAT_TABLET,
                "Invalid number format.");
            foreach (SurveyQuestionItem item in SurveyQuestions)
            {
                bool hasLocalError = false;
                switch (item.QuestionObjectTypeApiName)
                {
                    case "number__v":
                        if (item.NumberValue.HasValue)
                        {
                            // Uses the same rounding as UpdateQuestionResponsesFromUi. The limits
                            // are clamped to the int range, so a field maximum of 9,999,999,999
                            // becomes 2,147,483,647.
                            decimal numberValue = Math.Round(item.NumberValue.Value);
                            Field numberField = MetadataProvider.GetFieldDefn("question_response__v", "number__v");
                            // number__v is stored as an int, so the range also ends at the int limits.
                            decimal maxValue = Math.Min(numberField.MaxValue, int.MaxValue);
                            decimal minValue = Math.Max(numberField.MinValue, int.MinValue);
                            if (numberValue > maxValue || numberValue < minValue)
                            {
                                msgErrorNumInputStr = VaultCrmCommonMessageManager.GetNumberValueValidationMessage(
                                    minValue.ToString("N0", LocalizationUtils.Culture),
                                    maxValue.ToString("N0", LocalizationUtils.Culture),
                                    numberField.Label);
                                hasLocalError = true;
                            }
                        }
                        break;
                    case "decimal__v":
                        if (item.NumberValue.HasValue)
                        {
                            decimal fieldDecimal = item.NumberValue.Value;
                            Field decimalField = MetadataProvider.GetFieldDefn("question_response__v", "decimal__v");
                            // Element 3 of decimal.GetBits holds the scale in bits 16 to 23, which
                            // is byte 2 on little-endian hardware. 12.345 has scale 3 and fails;
                            // 12.30 has scale 2 and passes. Because the scale counts trailing
                            // zeros, 1.500 also fails.
                            byte[] fieldDecimalBytes = BitConverter.GetBytes(decimal.GetBits(fieldDecimal)[3]);
                            // Check if the byte associated with the decimal flags is greater than 2 for decimal places
                            if (fieldDecimalBytes[2] > 2)
                            {
                                hasLocalError = true;
                                msgErrorNumInputStr = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_NUMBER,
                                    MessageCatalogConstants.MSG_CAT_TABLET,
                                    "Invalid number format.");
                            }
                            else if (fieldDecimal > decimalField.MaxValue || fieldDecimal < decimalField.MinValue)
                            {
                                msgErrorNumInputStr = VaultCrmCommonMessageManager.GetNumberValueValidationMessage(
                                    decimalField.MinValue.ToString(LocalizationUtils.Culture),
                                    decimalField.MaxValue.ToString(LocalizationUtils.Culture),
                                    decimalField.Label);
                                hasLocalError = true;
                            }
                        }
                        break;
                }
                // The message is stored on the item and added to RecordErrors only once, so two
                // items with the same out-of-range message produce one record error.
                if (hasLocalError)
                {
                    hasError = true;
                    item.ErrorMessage = msgErrorNumInputStr;
                    if (!RecordErrors.Contains(msgErrorNumInputStr))
                        RecordErrors.Add(msgErrorNumInputStr);
                }
            }
            return hasError;
        }

        private bool ShouldSkipCopyingField(Field field)
        {
            // A field is reset on copy when it is in the fixed list, holds unique values or is a
            // dependent picklist.
            return _fieldsToSkipDuringCopying.Contains(field.Name) || field.Unique || field.DependentPicklist;
        }

        #region _copyTargetSkipProperties
        /// <summary>
        /// Identity, audit, scoring, submission and call-link fields that a late-update copy must
        /// not inherit.
        /// </summary>
        private static readonly IReadOnlySet<string> _fieldsToSkipDuringCopying = new HashSet<string>
        {
            "id", "mobile_id__v", "created_by__v", "created_date__v", "modified_by__v", "modified_date__v", "IsNew_vod", "external_id__v",
            "score__v", "segment__v", "no_autoassign__v", "submitted_datetime__v", "employee_comment__v", "call2__v", "call2_id__v"
        };
        #endregion

        /// <summary>
        /// Only required questions are checked, each by the emptiness test for its type. Text and
        /// long text both read text__v. Types not listed are never flagged.
        /// </summary>
        private bool ThrowRequiredError()
        {
            bool hasError = false;
            foreach (SurveyQuestionItem question in SurveyQuestions.Where(question => question.IsRequired))
            {
                bool questionHasError = false;
                switch (question.QuestionObjectTypeApiName)
                {
                    case "text__v":
                        questionHasError = string.IsNullOrEmpty(question.QuestionResponseData.text__v);
                        break;
                    case "long_text__v":
                        questionHasError = string.IsNullOrEmpty(question.QuestionResponseData.text__v);
                        break;
                    case "date__v":
                        questionHasError = question.QuestionResponseData.date__v == null;
                        break;
                    case "datetime__v":
                        questionHasError = question.QuestionResponseData.datetime__v == null;
                        break;
                    case "multiselect__v":
                        questionHasError = string.IsNullOrEmpty(ConvertSelectedItemsToResponse(question, question.QuestionObjectTypeApiName));
                        break;
                    case "number__v":
                        questionHasError = question.NumberValue == null;
                        break;
                    case "decimal__v":
                        questionHasError = question.NumberValue == null;
                        break;
                    case "picklist__v":
                        questionHasError = string.IsNullOrEmpty(question.QuestionResponseData.response__v);
                        break;
                    case "radio__v":
                        questionHasError = string.IsNullOrEmpty(ConvertSelectedItemsToResponse(question, question.QuestionObjectTypeApiName));
                        break;
                }
                if (questionHasError)
                {
                    hasError = true;
                    question.ErrorMessage = MessageManager.getMessageCatalogWithDefault("REQUIRED_QUESTION_IFRAME_ERROR",
                        MessageCatalogConstants.MSG_CAT_SURVEYS,
                        "Please answer this required question");
                }
            }
            return hasError;
        }

        /// <summary>
        /// Radio returns the first selected choice. Multi-select joins the selected non-empty
        /// choices with ";". Any other type returns an empty string.
        /// </summary>
        private string ConvertSelectedItemsToResponse(SurveyQuestionItem item, string fieldType)
        {
            string response = string.Empty;
            if (fieldType == "radio__v")
            {
                return item.AnswerChoices.Where(x => x.IsSelected).FirstOrDefault()?.Choice ?? string.Empty;
            }

            if (fieldType == "multiselect__v")
            {
                List<string> choices = item.AnswerChoices.Where(x => x.Choice.IsSomething() && x.IsSelected)
                                                .Select(x => x.Choice)
                                                .ToList();
                response = string.Join(";", choices);
            }
            return response;
        }
    }
}
