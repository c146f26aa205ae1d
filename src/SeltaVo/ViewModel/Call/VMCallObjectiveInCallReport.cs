/*
 * Backs one call objective tile inside a call report, wrapping an MCallObjective held in the
 * inherited Model. Init links the tile to its VMCallReport and seeds the selection, completion and
 * recurring text; most getters read Objective or CallReport without null checks, so Init and a set
 * Model must come first. The tile text is computed on each read from the objective's dates, flags
 * and the current date. The record call command checks the objective's account, backdating and
 * product rules, then builds a new call2__v view model and navigates to it. Static comparers and
 * VMCOCompare sort the tiles and remove duplicates among them.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor.JSEvents.Serializables;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Utils.BuildTimebomb;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.CallObjectives;
using SeltaVo.View.CustomTourView.Helper;
using SeltaVo.View.UserControls;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.LaunchCallObjective;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Selection, visibility, completion and the tactic relation text are per-tile state kept here,
    /// while objective data is read through Objective on every access.
    /// </summary>
    public class VMCallObjectiveInCallReport : VMBase
    {
        /// <summary>
        /// Null means no alert threshold is configured. IsUrgent then returns false for every
        /// objective.
        /// </summary>
        private int? _coAlertThreshold = null;

        public string RecordTypeName
        {
            get
            {
                // Use MetadataProvider to lazy load record type name
                if (_recordTypeName == null)
                {
                    // If the lookup yields null, the field stays null and the lookup runs again on
                    // the next read, while the getter returns an empty string.
                    _recordTypeName = MetadataProvider.GetObjectTypeLabelById(Objective.object_type__v, "call_objective__v", ObjectTypeFilter.Default);
                }
                return _recordTypeName ?? string.Empty;
            }
        }
        /// <summary>
        /// Once filled, the cached label is never cleared, so a later change to object_type__v is
        /// not reflected.
        /// </summary>
        private string _recordTypeName;

        /// <summary>
        /// An empty string means Init found no completed child with a date. DaysOverdueTxt and
        /// IsUrgent read that as "not eligible" for recurring objectives.
        /// </summary>
        private string _recurringLastCompletedDate = string.Empty;
        private bool _selected;
        private bool _isVisible;
        private RelayCommand _commandShowSection;
        public bool InitiallySelected;
        /// <summary>
        /// Holds the already formatted sentence built by the setter, not the raw tactic value.
        /// </summary>
        private string relatedToAccountTacticText = string.Empty;
        private bool _showAccountTacticRelation = false;

        /*
         * Constructor
         */
        public VMCallObjectiveInCallReport()
        {
            // The threshold is read once per instance, so a settings change only affects tiles
            // created afterwards.
            _coAlertThreshold = CallObjectiveUtils.GetCallObjectiveAlertThreshold();
        }

        public RelayCommand Commandrecord_call__v
        {
            get
            {
                // A new command is created on each get, so CanExecute is only evaluated again when
                // the binding reads the property again.
                return new RelayCommand(() =>
                {
                    // The work is wrapped in a local delegate that is called at once, so each
                    // early return leaves only the delegate and the command ends without
                    // navigating.
                    Action callAction = delegate
                    {
                        // This requires an account, because the new call is prefilled with it and
                        // the default call type is derived from it.
                        if (Model == null || string.IsNullOrWhiteSpace((Model as MCallObjective).account__v))
                        {
                            return;
                        }

                        var mCalObjecttive = Model as MCallObjective;
                        if (mCalObjecttive != null)
                        {
                            if(mCalObjecttive.to_date__v != null)
                            {
                                // Only objectives with an end date are checked against the
                                // backdate limit. When the check fails, an error is shown and no
                                // call is created.
                                bool result = VMCallUtils.IsCallBackDatingValid((DateTime)mCalObjecttive.to_date__v);
                                if (result == false)
                                {
                                    // The error text comes from the message catalog, with the
                                    // English sentence as the default when the key is missing.
                                    var backDatingError = new TortenexMessageOK(MessageManager.getMessageCatalogWithDefault("CALL_OBJECTIVES_BACKDATE_ERROR",
                                           MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE,
                                           "You cannot record a call for this call objective because it has passed the backdate threshold"));

                                    backDatingError.Show();
                                    return;
                                }
                            }
                        }

                        // When the utility reports the objective as product restricted, the
                        // command stops here and no call view model is built.
                        if (CallObjectiveUtils.IsCOProductRestricted(mCalObjecttive))
                        {
                            return;
                        }

                        // Only the account is passed as an initial field value for the new call.
                        Dictionary<string, object> values = new Dictionary<string, object>
                        {
                            { "account__v", mCalObjecttive.account__v }
                        };

                        // The record type for the new call is chosen from the objective's account,
                        // not from the current call report.
                        string defaultCallRecordTypeId = CallObjectiveUtils.GetDefaultCallRecordTypeIdFromAccountId(mCalObjecttive.account__v);
                        // The builder creates the call in the Adding state. The result is cast to
                        // VMCallReport so the preselection properties below can be set.
                        var callData = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", defaultCallRecordTypeId, Metadata.eObjectState.Adding, values) as VMCallReport;
                        // The objective id is handed over so the new call starts with this
                        // objective preselected.
                        callData.PreSelectedCallObjectiveId = mCalObjecttive.id;
                        // The preselected time comes from the objective window, not the current
                        // time. See AssignedObjectiveDateTime.
                        callData.PreSelectedCallObjectiveDateTime = AssignedObjectiveDateTime(mCalObjecttive);
                        // Navigation happens only after both preselection values are set on the
                        // new view model.
                        NavigationService.Navigate("call2__v", callData);
                    };

                    callAction();
                }, () => IsCallEnabled());
            }
        }

        /// <summary>
        /// When do-not-call is enabled for the objective's account, this returns false and the
        /// command is disabled.
        /// </summary>
        private bool IsCallEnabled()
        {
            return !AccountUtils.IsDoNotCallEnabled((Model as MCallObjective).account__v);
        }

        protected override void InitDataService()
        {
            base.InitDataService();
            // Adds every call objective field to the base select list, so loaded records carry all
            // the fields this class reads.
            DataSvc.SelectFields.UnionWith(CallObjectiveUtils.AllFields);
        }

        /// <summary>
        /// Must run after Objective is set, because it reads Objective without a null check. It
        /// also stores the call report that TileHeight and IsCallDateWithinObjectiveRange rely on.
        /// </summary>
        public virtual void Init(VMCallReport callData)
        {
            CallReport = callData;
            // Going through the setter rather than the field raises change notifications, may
            // force IsVisible, and always sends the selection message.
            Selected = Objective.HasAssociation;

            // Recurring parents skip the completion copy, because they act as proxies for their
            // children.
            if (!Objective.IsRecurringParent)
            {
                if (CallObjectiveUtils.IsCallObjectiveRecordTypeContract(Objective) || CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(Objective))
                {
                    // For every other record type, Completed keeps its current value, which is
                    // false on a new instance.
                    Completed = Objective.completed_flag__v;
                }
            }
            if (Objective.IsRecurringParent || Objective.IsRecurringChild)
            {
                // The last completed child is looked up for both parents and children, so the
                // child tile shows the same recurring history.
                MCallObjective lastCompleteChild = Objective.GetLastCompletedChild();

                if (lastCompleteChild != null)
                {
                    if (lastCompleteChild.date__v != null)
                    {
                        var template = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_LAST_COMPLETED,
                        MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE,
                        "Last Completed: {0}");

                        // With the default template and a US short date pattern, a child dated 5
                        // March 2024 gives "Last Completed: 3/5/2024".
                        _recurringLastCompletedDate = string.Format(template,
                        LocalizationUtils.DateToString(lastCompleteChild.date__v.Value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern));
                    }
                }
            }
        }

        /// <summary>
        /// Objective is a typed view of Model. Reading it gives null when Model holds another type,
        /// and setting it replaces Model.
        /// </summary>
        public MCallObjective Objective
        {
            get { return Model as MCallObjective; }
            set { Model = value; }
        }

        /// <summary>
        /// Declared with new, so it hides the base member: code holding a VMBase reference gets the
        /// base implementation instead.
        /// </summary>
        public new int VMFieldsCount
        {
            get
            {
                return VMFields.Count;
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    RaisePropertyChanged("Selected");
                    // ShowCheckMark is derived from Selected, so it is notified together with it.
                    RaisePropertyChanged(nameof(ShowCheckMark));

                    // Selecting an item forces it visible. Deselecting it leaves visibility as it
                    // was.
                    if (value == true)
                    {
                        IsVisible = true;
                    }
                }
                // The message is sent on every assignment, even when the value does not change.
                AppMessage.CallObjectiveInCallSelectionChangedMessage.Send(RecordTypeName);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        public bool ShowCheckMark
        {
            get
            {
                // For contract and contract partner objectives, the check mark tracks completion
                // instead of selection. Completed is loaded from the record only for those types.
                if (CallObjectiveUtils.IsCallObjectiveRecordTypeContract(Objective) || CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(Objective))
                {
                    return Completed;
                }
                return Selected;
            }
        }

        public bool IsStandard
        {
            get
            {
                return CallObjectiveUtils.IsCallObjectiveStandard(Objective);
            }
        }

        /// <summary>
        /// Computed on every read from IsViewMode. No change notification is raised here.
        /// </summary>
        public bool ViewMode => IsViewMode();

        /// <summary>
        /// CLM is tested first, then contract partner, then contract. Standard objectives get an
        /// empty string, which NameVod also relies on.
        /// </summary>
        public string OpenButtonText
        {
            get
            {
                if (CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(Model as MCallObjective))
                {
                    return MessageManager.getMessageCatalogWithDefault("OPEN_CLM", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Open CLM");
                }
                if (CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(Model as MCallObjective))
                {
                    return MessageManager.getMessageCatalogWithDefault("OPEN_CONTRACT_PARTNER", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Open Contract Partner");
                }
                if (CallObjectiveUtils.IsCallObjectiveRecordTypeContract(Model as MCallObjective))
                {
                    return MessageManager.getMessageCatalogWithDefault("OPEN_CONTRACT", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Open Contract");
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// The command is created once and cached. Each execution toggles Selected, so all of the
        /// setter's side effects run on every click.
        /// </summary>
        public RelayCommand CommandShowSection
        {
            get
            {
                return _commandShowSection ?? (_commandShowSection = new RelayCommand(() =>
                {
                    Selected = !Selected;
                }));
            }
        }

        public string NameVod
        {
            get
            {
                // The title is used only when IsSomething(true) holds for it.
                if (Objective?.title__v?.IsSomething(true) == true)
                {
                    return Objective.title__v;
                }
                // The name falls back from title to name to the launch button text, which is empty
                // for the standard types.
                if (Objective?.name__v?.IsSomething(true) != true) return OpenButtonText;
                return Objective.name__v;
            }
        }

        public string RecurringLastCompletedDate
        {
            get
            {
                return _recurringLastCompletedDate;
            }
            set
            {
                if (_recurringLastCompletedDate != value)
                {
                    _recurringLastCompletedDate = value;
                    RaisePropertyChanged("RecurringLastCompletedDate");
                }
            }
        }

        /// <summary>
        /// For one-click completion objectives the required check is skipped for every field,
        /// whatever field is passed in.
        /// </summary>
        public override bool SkipFieldRequiredCheck(VMField field)
        {
            if (Objective?.one_click_completion__v == true)
            {
                return true;
            }

            return base.SkipFieldRequiredCheck(field);
        }

        public string ClmMessagingVod
        {
            get
            {
                // Without an objective this returns an empty string. With an objective it returns
                // clm_messaging__v as stored, which may be null.
                if (Objective == null) return string.Empty;
                return Objective.clm_messaging__v;
            }
        }

        public bool IsPresentationIdAndRecordTypeCLM
        {
            get
            {
                // This is true only when a CLM presentation id is set and the record type is CLM.
                // MatchPresentationMessageKey depends on this gate.
                if (Objective == null || string.IsNullOrEmpty(Objective.clm_presentation__v)) return false;
                return CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(Objective);
            }
        }

        public string RelatedToAccountTacticText
        {
            get
            {
                return relatedToAccountTacticText;
            }
            set
            {
                // The incoming value is placed into the template, so assigning "X" makes the
                // getter return "Related to tactic: X" under the default text.
                relatedToAccountTacticText = MessageManager.getMessageCatalogWithDefault("CALL_OBJECTIVE_RELATED_TO_TACTIC",
                    MessageCatalogConstants.MSG_CAT_CALLREPORT,
                    "Related to tactic: {0}", value
                );
                // The notification is raised on every assignment, even when the formatted text
                // does not change.
                RaisePropertyChanged("RelatedToAccountTacticText");
            }
        }

        public bool ShowAccountTacticRelation
        {
            get
            {
                return _showAccountTacticRelation;
            }
            set
            {
                SetProperty(ref _showAccountTacticRelation, value);
            }
        }

        /// <summary>
        /// Set by Init. TileHeight and IsCallDateWithinObjectiveRange dereference it without a
        /// check.
        /// </summary>
        public VMCallReport CallReport { get; set; }

        public MCallObjective GetCorrectMCallObjectiveToSave(bool returnNullIfProxy)
        {
            // Completed objectives are never saved again. A recurring parent is saved through a
            // new child, or through null when the caller asks for null for proxies.
            if (Objective == null || Objective.completed_flag__v == true)
            {
                return null;
            }

            if (Objective.IsRecurringParent)
            {
                if (returnNullIfProxy)
                {
                    return null;
                }
                // Each call creates a new recurring child, so a caller that calls this twice gets
                // two different children.
                return Objective.CreateRecurringChild();
            }
            return Objective;
        }

        /// <summary>
        /// Recomputed on every read from the whole call report: discussion tactics, then matching
        /// objectives, then this objective's record type.
        /// </summary>
        public double TileHeight
        {
            get
            {
                var account_tactic__v_list = new List<string>();
                foreach (var call_discussion in CallReport.CallDisucssions)
                {
                    // Null tactics are added as well. A null tactic on an objective therefore
                    // matches whenever some discussion also has no tactic.
                    account_tactic__v_list.Add(call_discussion.Discussion.account_tactic__v);
                }
                foreach (var medical_discussion in CallReport.MedicalDiscussions)
                {
                    account_tactic__v_list.Add(medical_discussion.Discussion.account_tactic__v);
                }

                var object_type__v_list = new List<string>();
                // This walks every objective in the report, and this tile's own objective is
                // included when it is in that list.
                foreach (var call_objective_with_relation in CallReport.CallObjectives)
                {
                    var call_objective = call_objective_with_relation.Model as MCallObjective;

                    if (account_tactic__v_list.Contains(call_objective.account_tactic__v))
                    {
                        object_type__v_list.Add(call_objective.object_type__v);
                    }
                }

                var combiatedCallObjective = Model as MCallObjective;
                // When another objective of the same record type in this call shares an account
                // tactic with any discussion, the tile grows from 70 to 120.
                if (object_type__v_list.Contains(combiatedCallObjective.object_type__v))
                {
                    _TileHeight = 120;
                }
                else
                {
                    _TileHeight = 70;
                }

                return _TileHeight;
            }
        }

        /// <summary>
        /// Overwritten on every TileHeight read, so 70 only matters before the first read.
        /// </summary>
        private double _TileHeight = 70;
        public FrameworkElement TileBodyContent { get; set; }

        /// <summary>
        /// Stays null until LaunchAction is first read, and it also stays null when Objective is
        /// missing at that moment.
        /// </summary>
        private CallObjectiveLaunchAction _launchAction;
        public CallObjectiveLaunchAction LaunchAction
        {
            get
            {
                // This is resolved once. Later changes to the record type do not change the cached
                // action.
                if (_launchAction == null)
                {
                    _launchAction = GetRelatedLaunchAction(this);
                }

                return _launchAction;
            }
        }

        public MContract Agreement { get; set; }

        /// <summary>
        /// Only Init (for contract types) and the setter change this value. It is not read back
        /// from the record on later loads.
        /// </summary>
        private bool _completed;
        public bool Completed
        {
            get
            {
                return _completed;
            }
            set
            {
                if (_completed != value)
                {
                    _completed = value;
                    RaisePropertyChanged("Completed");
                    RaisePropertyChanged(nameof(ShowCheckMark));
                }
            }
        }

        public bool CallObjectiveHasIncompletePrerequisite
        {
            get
            {
                // The prerequisite rule itself belongs to CallObjectiveUtils. This property only
                // passes the current objective to it.
                return CallObjectiveUtils.CallObjectiveHasIncompletePrerequisite(Objective);
            }
        }

        #region "TileV2 Text"

        public string DaysDueTxt
        {
            get
            {
                // Only open, non-recurring objectives get due text. Recurring ones are covered by
                // DaysExpiringTxt.
                if (Objective.completed_flag__v == false &&Objective.recurring__v == false)
                {
                    if (Objective.to_date__v != null)
                    {
                        // Only today or later is handled here. Past due dates fall to
                        // DaysOverdueTxt, so at most one of the two is non-empty.
                        if (((DateTime)Objective.to_date__v).Date >= DateTime.Now.Date)
                        {
                            // Only date parts are compared. A due date of the 13th with today the
                            // 10th gives 3, shown as "Due in 3 days".
                            var days = (((DateTime)Objective.to_date__v).Date - DateTime.Now.Date).Days;
                            switch (days)
                            {
                                case 0:
                                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_DUE_TODAY, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Due Today", null);
                                case 1:
                                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_DUE_TOMORROW, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Due Tomorrow", null);
                                default:
                                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_DUE_IN_N_DAYS, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Due in {0} days", days.ToString());
                            }
                        }
                    }
                }
                return string.Empty;
            }
        }

        public string DaysOverdueTxt
        {
            get
            {
                // Completed objectives never show overdue text.
                if (Objective.completed_flag__v == false)
                {
                    // This uses the same recurring rule as IsUrgent, so overdue text and urgency
                    // agree on which recurring objectives qualify.
                    if ((Objective.recurring__v == false) || (Objective.recurring__v == true && !string.IsNullOrEmpty(RecurringLastCompletedDate)))
                    {
                        if (Objective.to_date__v != null)
                        {
                            if (DateTime.Now.Date > ((DateTime)Objective.to_date__v).Date)
                            {
                                // This counts whole calendar days. A due date of the 10th with
                                // today the 12th gives 2, shown as "Overdue 2 days".
                                var days = (DateTime.Now.Date - ((DateTime)Objective.to_date__v).Date).Days;
                                if (days == 1)
                                {
                                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_DAYS_OVERDUE_1, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Overdue {0} day", days.ToString());
                                }
                                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_DAYS_OVERDUE_N, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Overdue {0} days", days.ToString());
                            }
                        }
                    }
                }

                return string.Empty;
            }
        }

        // Expires Today, Expires Tomorrow, Expires in 13 days
        public string DaysExpiringTxt
        {
            get
            {
                // Recurring objectives show expiry text instead of due text, because DaysDueTxt
                // excludes them.
                if (!Objective.completed_flag__v && Objective.recurring__v)
                {
                    if (Objective.to_date__v.HasValue && Objective.to_date__v.Value.Date >= DateTime.Now.Date)
                    {
                        // The same calendar-day count as DaysDueTxt. Due on the 20th with today
                        // the 7th gives 13, shown as "Expires in 13 days".
                        switch ((Objective.to_date__v.Value.Date - DateTime.Now.Date).Days)
                        {
                            case 0:
                                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_EXPIRES_TODAY, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Expires Today", null);
                            case 1:
                                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_EXPIRES_TOMORROW, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Expires Tomorrow", null);
                            default:
                                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_EXPIRES_IN_N_DAYS, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Expires in {0} days",
                                    (Objective.to_date__v.Value.Date - DateTime.Now.Date).Days.ToString());
                        }
                    }
                }

                return string.Empty;
            }
        }

        public string CompletedLabel
        {
            get
            {
                // The label comes from the completed_flag__v field metadata of call_objective__v.
                // If that field is missing, the result is empty.
                Field @field = MetadataProvider.GetObjectField("completed_flag__v", "call_objective__v", true);
                if (@field is not null && Objective.completed_flag__v)
                {
                    return @field.Label;
                }
                return string.Empty;
            }
        }

        public string RecurringLabel
        {
            get
            {
                // Same pattern as CompletedLabel: the field's metadata label is shown only when
                // the objective is recurring.
                Field @field = MetadataProvider.GetObjectField("recurring__v", "call_objective__v", true);
                if (@field is not null && Objective.recurring__v)
                {
                    return @field.Label;
                }
                return string.Empty;
            }
        }

        public string MarkAsCompletedTxt
        {
            get
            {
                // A fixed catalog lookup that does not depend on the objective's state.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_MARK_AS_COMPLETE, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Mark as Complete", null);
            }
        }

        public string MarkAsInCompleteTxt
        {
            get
            {
                // The catalog default keeps the capitalised "InComplete" spelling.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_MARK_AS_INCOMPLETE, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Mark as InComplete", null);
            }
        }

        public bool IsUrgent
        {
            get
            {
                if (Objective.completed_flag__v == false)
                {
                    // A recurring objective is only considered once it has a last completed date,
                    // and Init fills that date only for recurring parents or children.
                    if ((Objective.recurring__v == false) || (Objective.recurring__v == true && !string.IsNullOrEmpty(RecurringLastCompletedDate)))
                    {
                        // Past due objectives are never urgent. Due today still counts, with 0
                        // days left.
                        if (Objective.to_date__v != null && DateTime.Now.Date <= ((DateTime)Objective.to_date__v).Date)
                        {
                            // A start date still in the future suppresses urgency. A missing start
                            // date counts as already started.
                            if ((Objective.from_date__v != null && DateTime.Now.Date >= ((DateTime)Objective.from_date__v).Date) || Objective.from_date__v == null)
                            {
                                // The window is the period between the start date and the due
                                // date, and urgency applies only inside it.
                                if (_coAlertThreshold != null)
                                {
                                    // Days left are compared to the threshold. With threshold 3
                                    // and due in 3 days, this is urgent. Due in 4 days is not.
                                    // When no threshold is configured, nothing is urgent.
                                    if (((((DateTime)Objective.to_date__v).Date - DateTime.Now.Date).Days <= _coAlertThreshold))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }


        public bool IsCallDateWithinObjectiveRange
        {
            get
            {
                // The full call datetime is preferred, with the call date as fallback. With
                // neither set, the call counts as outside every range.
                DateTime? call_date = CallReport.Call.call_datetime__v ?? CallReport.Call.call_date__v;
                if (call_date == null)
                {
                    return false;
                }
                DateTime callDateOnly = (DateTime)call_date;
                if (Objective.from_date__v != null)
                {
                    DateTime from_date = (DateTime)Objective.from_date__v;
                    // Both bounds are inclusive and compared by date only. An objective from the
                    // 1st to the 10th accepts calls on the 1st and on the 10th.
                    if (DateTime.Compare(from_date.Date, callDateOnly.Date) > 0)
                    {
                        return false;
                    }
                }
                if (Objective.to_date__v != null)
                {
                    DateTime to_date = (DateTime)Objective.to_date__v;
                    if (DateTime.Compare(to_date.Date, callDateOnly.Date) < 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Chooses the action type from the record type. Anything that is not contract partner,
        /// contract or CLM gets the default action.
        /// </summary>
        private CallObjectiveLaunchAction GetRelatedLaunchAction(VMCallObjectiveInCallReport vmco)
        {
            if (vmco == null || vmco.Objective == null)
            {
                return null;
            }

            // Contract partner is tested before contract, so an objective matching both gets the
            // partner action.
            if (CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(vmco.Objective))
            {
                return new ContractPartnerLaunchAction(vmco);
            }
            else if (CallObjectiveUtils.IsCallObjectiveRecordTypeContract(vmco.Objective))
            {
                return new ContractLaunchAction(vmco);
            }
            else if (CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(vmco.Objective))
            {
                return new MediaLaunchAction(vmco);
            }

            return new DefaultLaunchAction(vmco);
        }

        /// <summary>
        /// True when any key message's presentation id equals the objective's CLM presentation id.
        /// A null or empty sequence gives false.
        /// </summary>
        public bool MatchPresentationMessageKey(IEnumerable<CallKeyMessage> mKeys)
        {
            if (IsPresentationIdAndRecordTypeCLM == false)
            {
                return false;
            }

            if (mKeys != null)
            {
                foreach (CallKeyMessage mKey in mKeys)
                {
                    // Plain string equality, so the comparison is case-sensitive and exact.
                    if (mKey.CallKey.presentation_id__v == Objective.clm_presentation__v)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region AssignedObjectiveDateTime

        // Company Compliance - Historical Call - Calculates the timestamp to be used in the Call as the timestamp
        // for the selected call objective.
        private DateTime? AssignedObjectiveDateTime(MCallObjective mco)
        {
            // The result becomes PreSelectedCallObjectiveDateTime for the new call, and null
            // leaves that value unset.
            if (mco == null)
                return null;
            var now = DateTime.Now;
            // When the objective window has already ended, the call is stamped with the end date.
            // When it has not started yet, the start date is used. Inside the window the result is
            // null.
            if (mco.to_date__v != null && now > (DateTime)mco.to_date__v)
                return mco.to_date__v;
            if (mco.from_date__v != null && (DateTime)mco.from_date__v > now)
                return mco.from_date__v;
            return null;
        }

        #endregion

        /// <summary>
        /// string.Compare is culture-sensitive, and a null NameVod sorts before any non-null name.
        /// </summary>
        public static int CompareByNameVod(VMCallObjectiveInCallReport x, VMCallObjectiveInCallReport y)
        {
            // A null on either side compares as equal, so nulls are not ordered.
            if (x == null || y == null)
            {
                return 0;
            }
            return string.Compare(x.NameVod, y.NameVod);
        }

        /// <summary>
        /// Usable as a Comparison delegate for List.Sort. Both arguments must have an Objective,
        /// because display_order__v is read without a check.
        /// </summary>
        public static int CompareByDisplayOrder(VMCallObjectiveInCallReport x, VMCallObjectiveInCallReport y)
        {
            int compareResult = 0;
            if (x == null || y == null)
            {
                return compareResult;
            }

            // Objectives without a display order sort after those with one. Orders are compared as
            // strings, so "10" comes before "9". Ties are broken by name.
            if (string.IsNullOrWhiteSpace(x.Objective.display_order__v) && !string.IsNullOrWhiteSpace(y.Objective.display_order__v))
            {
                compareResult = 1;
            }
            else if (!string.IsNullOrWhiteSpace(x.Objective.display_order__v) && string.IsNullOrWhiteSpace(y.Objective.display_order__v))
            {
                compareResult = -1;
            }
            else if (string.IsNullOrWhiteSpace(x.Objective.display_order__v) && string.IsNullOrWhiteSpace(y.Objective.display_order__v))
            {
                compareResult = 0;
            }
            else
            {
                // Culture-sensitive string comparison, the same as the tie-break by name.
                compareResult = string.Compare(x.Objective.display_order__v, y.Objective.display_order__v);
            }

            if (compareResult == 0)
            {
                // Equal display orders, or both empty, fall back to the name comparison.
                compareResult = CompareByNameVod(x, y);
            }

            return compareResult;
        }
    }

    /// <summary>
    /// Equality and hashing both rely on the objective id, so Distinct or a HashSet keeps one tile
    /// per objective.
    /// </summary>
    public class VMCOCompare : IEqualityComparer<VMCallObjectiveInCallReport>
    {
        public bool Equals(VMCallObjectiveInCallReport x, VMCallObjectiveInCallReport y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            // When x is null and y is not, the check below also fails, so that case returns false
            // as well.
            if (x != null && y == null)
            {
                return false;
            }

            // Equality is by objective id only. GetHashCode uses the same id, so duplicates by id
            // collapse in sets.
            if (x != null && x.Objective != null && x.Objective.id.Equals(y.Objective.id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes the objective id so that tiles equal under Equals land in the same bucket.
        /// </summary>
        public int GetHashCode(VMCallObjectiveInCallReport co)
        {
            if (co != null && co.Objective != null && !string.IsNullOrEmpty(co.Objective.id))
            {
                return co.Objective.id.GetHashCode();
            }
            // Items without an id all share one hash bucket.
            return string.Empty.GetHashCode();
        }
    }
}
