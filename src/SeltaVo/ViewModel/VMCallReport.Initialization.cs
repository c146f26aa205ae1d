/*
 * Sets up the call report view model: it describes which call, parent and child records get
 * queried, and then builds the model, entity and defaults when the view opens. InitDataService
 * adds to DataSvc's select fields and registers parent and child data services. Most children
 * depend on which control sections the call2__v page layout shows for RecordTypeId. A final pass
 * then reconciles zvod_ fields against MCall. InitInstance captures parameters, and
 * PostInitInstance then runs either a full first-time setup or, once Initialized is set, only a
 * refresh of related orders and child-call addresses. Loaded, SetVMFields, VMStateHasChanged and
 * the title overrides then adjust UI state on top of that model.
 */
using AutoMapper;
using CommonServiceLocator;
using ReactiveUI;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor;
using Tortenex.CrmDesktop.SynoTor.Presentation.Services.Signature;
using Tortenex.CrmDesktop.SynoTor.Presentation.Services.Signature.Authentication;
using Tortenex.CrmDesktop.Views.UniversalDialog;
using MelneDor.Common;
using SeltaVo.Metadata;
using Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Core.InnerRecord;
using SeltaVo.Model.Core.OuterRecord;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Call;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MedicalInqFF;
using SeltaVo.Common;
using MelneDor.Common.SampleMgt.TimeSource;
using SeltaVo.View.MedicalInqFF;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Builds the query tree for a call: it adds fields to DataSvc.SelectFields, adds parents
        /// to DataSvc and adds children per layout section. The order matters. The zvod loop near
        /// the end reads the complete field set and writes into the accounts and parentAddress
        /// services created earlier, so the parent setup must stay above it and the field additions
        /// must come before it.
        /// </summary>
        protected override void InitDataService()
        {

            base.InitDataService();

            // SelectFields is a HashSet, so keys that appear in more than one pull-in dictionary,
            // or that the base already added, are stored once.
            DataSvc.SelectFields.UnionWith(MetadataProvider.GetCallFieldsPullinFromAccount().Keys);
            DataSvc.SelectFields.UnionWith(MetadataProvider.GetCallFieldsPullinFromParentAddress().Keys);
            DataSvc.SelectFields.UnionWith(MetadataProvider.GetCallFieldsPullinFromShipToAddress().Keys);

            DataSvc.SelectFields.UnionWith(MetadataProvider.GetCallFieldsPullinFromTSF().Keys);
            //the medical discussions field is a list that we read in the RCA Selection menu, therefore it needs to get pulled on init
            DataSvc.SelectFields.Add("medical_discussions__v");

            // Receives the call's select set and the call2__v object name, so any field it adds is
            // part of the reconciliation loop below.
            AgenticCallStamping.SelectAgenticCallEnabledField(DataSvc.SelectFields, "call2__v");

            // Query Account and Address records for call
            var accounts = DataSvc.GetParent("account__vr");
            // Reuses an already registered account parent or creates and registers one. In both
            // cases SelectFields is replaced on the next line, so fields set on an existing parent
            // earlier are discarded in favour of GetAccountFields().
            if (accounts == null)
            {
                accounts = DataServiceFactory.GetInstance();
                accounts.ObjectName = "account__v";
                DataSvc.AddParent("account__vr", accounts);
            }
            // This set must be assigned before the zvod loop, which adds account fields to it;
            // assigning it afterwards would drop those additions.
            accounts.SelectFields = RepoCallReports.GetAccountFields();

            // Unlike accounts, an existing parent address keeps its current SelectFields; only a
            // newly created one starts with id and name__v.
            var parentAddress = DataSvc.GetParent("parent_address__vr");
            if (parentAddress == null)
            {
                parentAddress = DataServiceFactory.GetInstance();
                parentAddress.ObjectName = "address__v";
                parentAddress.SelectFields = new HashSet<string> { "id", "name__v" };
                DataSvc.AddParent("parent_address__vr", parentAddress);
            }

            var physician = DataSvc.GetParent("supervising_physician__vr");
            // These parents are only extended, never created; if the parent is absent, or its
            // SelectFields is null, no field is added.
            if (physician != null)
            {
                physician.SelectFields?.Add("supervising_account_name__v");
            }

            var childAccount = DataSvc.GetParent("child_account__vr");
            if (childAccount != null)
            {
                childAccount.SelectFields?.Add("parent_child_name__v");
            }

            // Query Calls clickstream if we track clickstream
            
            var callClickStreamsObjectDescribe = MetadataProvider.GetDescribeObjectResult("call_clickstream__v");
            // The clickstream child is added only when metadata describes call_clickstream__v, and
            // then every field metadata lists for that object is selected.
            if (callClickStreamsObjectDescribe != null)
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call_clickstream__v";
                dataService.SelectFields = new HashSet<string>();
                foreach (var field in MetadataProvider.GetObjectFields("call_clickstream__v"))
                {
                    dataService.SelectFields.Add(field.Name);
                }
                DataSvc.AddChild("call_clickstreams__vr", dataService);
            }

            // The sample child's field names come from MCallSample's declared properties by
            // reflection. Adding or renaming a property on that class changes the query, and
            // inherited properties are not included.
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.samples_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call2_sample__v";
                dataService.SelectFields = new HashSet<string>();
                foreach (var field in typeof(MCallSample).GetTypeInfo().DeclaredProperties)
                {
                    dataService.SelectFields.Add(field.Name);
                }
                DataSvc.AddChild("call2_sample__vr", dataService);
            }


            // One key message child serves both the key messages section and the CLM details
            // section, so it is added if either section is on the layout.
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.key_messages_section__v) || MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.clmdetails_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call2_key_message__v";
                dataService.SelectFields = new HashSet<string>();
                foreach (var field in typeof(MCallKeyMessage).GetTypeInfo().DeclaredProperties)
                {
                    dataService.SelectFields.Add(field.Name);
                }
                DataSvc.AddChild("call2_key_message__vr", dataService);
            }

            if (CallDocumentedInterestsEnabled)
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call2_documented_interest__v";
                dataService.SelectFields = new HashSet<string> { "id", "call2__v", "documented_interest__v" };
                DataSvc.AddChild("call_documented_interests__vr", dataService);
            }

            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.call_details_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call2_detail__v";
                dataService.SelectFields = new HashSet<string> { "id", "name__v", "type__v", "product__v", "detail_priority__v" };
                // detail_group__v is selected only when detail groups are enabled, so layouts
                // without them don't query that field.
                if (MetadataProvider.IsDetailGroupEnabled())
                {
                    dataService.SelectFields.Add("detail_group__v");
                }
                DataSvc.AddChild("call2_detail__vr", dataService);
            }

            // Query Call Discussions if we show CD section
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.product_discussion_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call2_discussion__v";
                dataService.SelectFields = new HashSet<string> { "id", "name__v" };
                foreach (var field in MetadataProvider.GetObjectFields("call2_discussion__v"))
                {
                    // ToSelectFieldName returns a set of names for one field, so a single metadata
                    // field can add several select entries; UnionWith merges them without
                    // duplicates.
                    dataService.SelectFields.UnionWith(ToSelectFieldName(field));
                }
                // MCallDiscussion properties are added after the metadata fields; the HashSet
                // absorbs any overlap between the two sources.
                foreach (var field in typeof(MCallDiscussion).GetTypeInfo().DeclaredProperties)
                {
                    dataService.SelectFields.Add(field.Name);
                }
                DataSvc.AddChild("call2_discussion__vr", dataService);
            }

   
            // Query Commercial Insights if we track commercial insights
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.commercial_insights_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "commercial_insight__v";
                dataService.SelectFields = MetadataProvider.GetQueryFields("commercial_insight__v");
                // Commercial insights come back sorted by name__v ascending.
                dataService.OrderByClause = "ORDER BY name__v ASC";
                DataSvc.AddChild("commercial_insights__vr", dataService);
            }

            // Query MDs if we track MDs
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.medical_discussion_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "medical_discussion__v";
                dataService.SelectFields = new HashSet<string> { "id", "name__v" };
                foreach (var field in MetadataProvider.GetObjectFields("medical_discussion__v"))
                {
                    dataService.SelectFields.Add(field.Name);
                }
                DataSvc.AddChild("medical_discussion__vr", dataService);
            }

            // Query CallObjective if we show Call Objective section
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.call_objective_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call_objective__v";
                // The call objective child is registered through CallObjectiveUtils rather than a
                // direct AddChild call, so the relationship name is chosen there.
                dataService.SelectFields = CallObjectiveUtils.AllFields;
                CallObjectiveUtils.AddChildToDataService(DataSvc, dataService);
            }

            // Both expense modes share one code path; any other mode registers no expense child at
            // all.
            switch (MultiExpenseMode)
            {
                case CallMultiExpenseMode.SingleLineMode:
                case CallMultiExpenseMode.MultiLineMode:
                    // Query Expense for Call
                    var expenseService = DataServiceFactory.GetInstance();
                    expenseService.ObjectName = "expense__v";
                    expenseService.SelectFields = new HashSet<string> { "id", "name__v" };
                    foreach (var field in MetadataProvider.GetObjectFields("expense__v"))
                    {
                        expenseService.SelectFields.Add(field.Name);
                    }
                    // The same expenseService instance is registered under two relationship names,
                    // so both relationships share one object name and field set.
                    DataSvc.AddChild("expense__vr", expenseService);
                    DataSvc.AddChild("expenses__vr", expenseService);
                    break;
                default:
                    break;
            }

            // Task Control
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.followup_section__v))
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "Task";
                dataService.SelectFields = MTask.TaskFields;
                // AccountId is listed in ReadOnlyFieldsToSave on the Task service.
                dataService.ReadOnlyFieldsToSave.Add("AccountId");

                var oWhoService = DataServiceFactory.GetInstance();
                oWhoService.ObjectName = "person__sys";
                oWhoService.SelectFields = new HashSet<string> { "name__v" };
                // The Task child gets two parents of its own, Who on person__sys and Owner on
                // user__sys, each selecting only name__v for display.
                dataService.AddParent("Who", oWhoService);

                var oWhatService = DataServiceFactory.GetInstance();
                oWhatService.ObjectName = "user__sys";
                oWhatService.SelectFields = new HashSet<string> { "name__v" };
                dataService.AddParent("Owner", oWhatService);

                DataSvc.AddChild("Tasks", dataService);
            }

            // This uses the same layout condition as the Task block above, so the follow-up
            // section always brings both children, Tasks and call_followup_tasks__vr.
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.followup_section__v))
            {
                // Query for call follow up tasks
                var oTasksService = DataServiceFactory.GetInstance();
                oTasksService.ObjectName = "call_followup_task__v";
                oTasksService.SelectFields = MetadataProvider.GetQueryFields("call_followup_task__v");

                DataSvc.AddChild("call_followup_tasks__vr", oTasksService);
            }

            // Query MedEvents for Call
            var medEvents = DataSvc.GetParent("medical_event__vr");
            // The medical event parent is reused when present, but its SelectFields is always
            // replaced with id and name__v on the next line.
            if (medEvents == null)
            {
                medEvents = DataServiceFactory.GetInstance();
                medEvents.ObjectName = "medical_event__v";
                DataSvc.AddParent("medical_event__vr", medEvents);
            }
            medEvents.SelectFields = new HashSet<string> { "id", "name__v" };

            // Query MIFF for Call
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.medical_inquiry_section__v))
            {
                // The MIFF response child starts from id, name__v and ownerid__v plus every
                // metadata field, and gets its own parent relationship to
                // medical_inquiry_fulfillment__v.
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "medical_inquiry_fulfillment_response__v";
                dataService.SelectFields = new HashSet<string>{ "id", "name__v", "ownerid__v" };
                foreach (var field in MetadataProvider.GetObjectFields("medical_inquiry_fulfillment_response__v"))
                {
                    dataService.SelectFields.Add(field.Name);
                }
                var innerDataService = DataServiceFactory.GetInstance();
                innerDataService.ObjectName = "medical_inquiry_fulfillment__v";
                innerDataService.SelectFields = new HashSet<string> { "id", "name__v", "ownerid__v" };
                dataService.AddParent("medical_inquiry_fulfillment__vr", innerDataService);
                foreach (var field in typeof(MMedicalInquiryFulfillment).GetTypeInfo().DeclaredProperties)
                {
                    dataService.SelectFields.Add(field.Name);
                }
                DataSvc.AddChild("medical_inquiry_fulfillment_response__vr", dataService);
            }

            // Query Related Actions if we track relationships with actions
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.action_items_section__v) && CallActionItemsEnabled)
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "action_item__v";
                dataService.SelectFields = MetadataProvider.GetQueryFields("action_item__v");
                DataSvc.AddChild("action_items__vr", dataService);
            }


            // zvod_ fields that MCall does not treat as pull-in fields are collected here and
            // removed after the loop, because removing items from a HashSet while enumerating it
            // throws InvalidOperationException.
            var zvodFieldsToRemove = new HashSet<string>();
            foreach (var fieldName in DataSvc.SelectFields)
            {
                // If the field is Z-field only if not specified on MCall as C field,
                if (fieldName.StartsWith("zvod_") && !(MCall.IsCallPullInFields(fieldName)))
                    zvodFieldsToRemove.Add(fieldName);

                // For zvod reference fields, the label is parsed as five leading characters, then
                // a parent object API name, a dot and the parent field name. For example,
                // "abcdeaccount__v.name__v" has its dot at index 15, giving parentApiName
                // "account__v" and parentFieldName "name__v".
                var field = MetadataProvider.GetObjectField(fieldName, "call2__v");
                if (MCall.IsZvodReferenceField(field))
                {
                    var zvodLabel = field.Label;
                    var parentApiName = zvodLabel.Substring(5, zvodLabel.IndexOf('.') - 5);
                    var parentFieldName = zvodLabel.Substring(zvodLabel.IndexOf('.') + 1);
                    var parentField = MetadataProvider.GetObjectField(parentFieldName, parentApiName);
                    // The parent field is added only if metadata finds it on that object. Only
                    // account__v and address__v parents are handled, and address fields go to the
                    // parent address service; any other parent object is ignored.
                    if (parentField != null)
                    {
                        if (parentApiName == "account__v")
                        {
                            accounts.SelectFields.Add(parentFieldName);
                        }
                        else if (parentApiName == "address__v")
                        {
                            parentAddress.SelectFields.Add(parentFieldName);
                        }
                    }
                }
            }
            DataSvc.SelectFields.ExceptWith(zvodFieldsToRemove);

            // Runs after the removal above: every declared zvod_ property of MCall is removed,
            // except zvod_unique_group_activities__v, and every other declared property is added.
            // A zvod_ name that the previous loop kept as a pull-in field is still removed here if
            // MCall declares it as a property.
            foreach (var zFieldProperty in typeof(MCall).GetTypeInfo().DeclaredProperties)
            {
                if (zFieldProperty.Name.StartsWith("zvod_") && !zFieldProperty.Name.Equals("zvod_unique_group_activities__v"))
                    DataSvc.SelectFields.Remove(zFieldProperty.Name);
                else
                    DataSvc.SelectFields.Add(zFieldProperty.Name);
            }

            // Add mobile_id__v to all queries for dirty records since it may no longer be passed in the URL
            DataSvc.SelectFields.Add("mobile_id__v");
        }

        /// <summary>
        /// A lighter initialization than PostInitInstance: it builds the describe page config and
        /// the configuration object only. Initialized is set before the work, so a second call
        /// returns at once.
        /// </summary>
        internal void InitForSwapSignee()
        {
            if (Initialized) return;
            
            Initialized = true;

            // Set up the edit UI if applicable
            DescrPageControl = DescribePageBuilder.CreatePageConfig(SObjectName, RecordTypeId, VMState);
            if (DescrPageControl != null)
            {
                // InitViewModel is called only when CreatePageConfig returns a page config;
                // otherwise the edit UI is left unset.
                DescrPageControl.InitViewModel(this);
            }
            // create a configuration object to handle things that business logic can not handle
            InitConfiguration();
        }

        /// <summary>
        /// Parameters are read after base.InitInstance. A SELECTED_EMAIL_INFO_PARAM value that is
        /// not an EmailInfo leaves _selectedEmailInfo null because of the as cast.
        /// </summary>
        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);
            
            // Capture SubEmail parameter values
            if (Parameters != null)
            {
                if (Parameters.ContainsKey(SELECTED_EMAIL_INFO_PARAM))
                {
                    _selectedEmailInfo = Parameters[SELECTED_EMAIL_INFO_PARAM] as EmailInfo;
                }
            }
        }    
        /// <summary>
        /// ChildVMFields is cleared on every call, including repeat calls. Once Initialized is set,
        /// only related orders and, in child call mode, the addresses are refreshed before
        /// returning, so the full setup below runs only on the first pass.
        /// </summary>
        internal override void PostInitInstance()
        {
            ChildVMFields.Clear();

            if (Initialized)
            {
                // Re-initialize CRA fields to include new SFA records (order CRA children by creation order to detect record addition / deletion)
                InitRelatedOrders();

                if (IsChildCallMode)
                {
                    // Entity address changed in GroupCallEntityPage
                    initParentAddress();
                    initSampleAddress();
                    // Refresh additional invitees group label after group call attendee is trimmed
                    InitChildCallModeAddress();
                }

                return;
            }

            base.PostInitInstance();

            // If the model is not an MCall, initialization stops after base.PostInitInstance and
            // every later field stays at its default.
            _call = Model as MCall;
            if (_call == null)
                return;

            User = DataServiceUtils.GetObjectFromId("user__sys", MetadataProvider.GetUserInfo().userId) as MUser;
            // Access to a field is judged by whether metadata returns it; the remote meeting type
            // must also be Editable, and a missing field gives false.
            CanAccessCallDateTime = MetadataProvider.GetObjectField("call_datetime__v", "call2__v") != null;
            CanAccessCallRemoteMeetingType = MetadataProvider.GetObjectField("remote_meeting_type__v", "call2__v")?.Editable ?? false;
            // Get MS Teams User Preference
            CanAccessUserEnableMSTeams = MetadataProvider.GetObjectField(ConstantsAPI.FLD_USER_ENABLE_MS_TEAMS, "user__sys") != null;
            // Get MS Teams Call Meeting Type
            _MSTeamsRecordType = (MObjectType)MetadataProvider.GetObjectTypeByApiName("ms_teams_call_meeting__v", "remote_meeting__v", ObjectTypeFilter.All);          

            // Defer_Attendee_Init is applied only when the boxed value is a bool; any other type
            // leaves DeferAttendeeInit unchanged.
            if (Parameters.ContainsKey("Defer_Attendee_Init"))
            {
                var param = Parameters["Defer_Attendee_Init"];
                if (param is bool)
                {
                    DeferAttendeeInit = (bool) param;
                }
            }

            // The default account tactic is kept only when it is a string and the product
            // discussion section is on this record type's layout.
            if (Parameters.TryGetValue("DEFAULT_CALL_DISCUSSION_ACCOUNT_TACTIC", out var discussionTactic) && 
                 discussionTactic is string callDiscussionDefaultAccountTactic && 
                 MetadataProvider.IsControlSectionOnPageLayout(SObjectName, RecordTypeId, ControlSectionType.product_discussion_section__v))
            {
                _callDiscussionDefaultAccountTactic = callDiscussionDefaultAccountTactic;
            }

            //show sample opt-in if configured and call has zOpt-in enabled
            if (RepoCallReports.IsSampleOptInConfigured() && HasZvodSampleOptIn) {
                IsSampleOptInConsentActive = true;
            }

            // The entity is marked as attending. If it has no Entity, InitializationError is set
            // from the message catalog, falling back to "Cannot load call.", and all remaining
            // setup is skipped.
            _entity = new VMCallEntity(this);
            _entity.Attending = true;
            if (_entity.Entity == null)
            {
                InitializationError = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_NO_ACCOUNT_ACCESS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Cannot load call.");
                return;
            }

            //Default-In OCON Customer Name on Call2 when using a Child Account (Person Account) Entity
            if (this.Model.IsNew_vod && 
                _entity.IsPersonAccount && 
                Parameters.Count > 0 && Parameters.ContainsKey("Default_Location_Account") && 
                TortenexSettings.EnableChildAccount)
            {
                _defaultedLocationFromCA = Parameters["Default_Location_Account"] as string;
            }
            // [Edit-Mode] Default-In OCON Entity from Child Account (Person Account) view
            if (_entity.IsPersonAccount && TortenexSettings.EnableChildAccount && Parameters.Count > 0)
            {
                if (Model is MCall call)
                {
                    // The selected location account is taken only for new or planned calls, so
                    // submitted calls keep their stored location.
                    if (Model.IsNew_vod || call.call2_status__v == "planned__v")
                    {
                        if (Parameters.ContainsKey("Call_Location_Selected"))
                        {
                            _defaultedLocationFromLocationSelector = Parameters["Call_Location_Selected"] as MAccount;
                        }
                    }
                }
            }

            if (Parameters.ContainsKey("MIFF_MODEL"))
            {
                var miff = Parameters["MIFF_MODEL"] as MMedicalInquiryFulfillment;
                if (miff != null)
                {
                    // The MIFF view model is built through the service locator in Edit state; if
                    // the parameter is not an MMedicalInquiryFulfillment, no default MIFF is
                    // created.
                    _defaultVMMIFF = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(miff.id, "medical_inquiry_fulfillment__v", miff.object_type__v, eObjectState.Edit) as VMMedicalInqFF;
                }
            }
            _entity.InitAttendeeCall(_call);
            Account = GetAccountFromEntity(_entity.Entity);
            // The account is loaded again by id to build the email info; without an account,
            // _AccountEmailInfo is reset to null.
            if (Account != null)
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", Account.id) as MAccount;
                _AccountEmailInfo = new AccountEmailInfo(account, true);
            }
            else
            {
                _AccountEmailInfo = null;
            }

            if (VMState == eObjectState.Add)
            {
               //DEFAULT CALL FIELDS AND VALUES 
               var memorizedCallObjectiveDateTime = PreSelectedCallObjectiveDateTime;
               // The pre-selected objective date time is read once and cleared, so it seeds only
               // this new call's defaults.
               PreSelectedCallObjectiveDateTime = null;
               MMedicalEvent medEvent = null;
               if(Call.medical_event__v != null)
                {
                    medEvent = RepoMedicalEvents.getMedicalEvent(Call.medical_event__v);
                }
                // Group unique children skip date defaulting entirely.
                if (!IsGroupUniqueChild)
                {
                    // call_datetime__v is defaulted only when it is on the edit layout, while
                    // call_date__v below is defaulted either way. The order of precedence is: the
                    // medical event start time, then the event start date plus 8 hours, then the
                    // objective date time, then now. An event with only a start date at midnight
                    // gives 08:00 that day.
                    if (MetadataProvider.IsFieldOnEditLayout("call2__v", RecordTypeId, "call_datetime__v"))
                    {
                        if (medEvent != null && (medEvent.start_date__v.HasValue || medEvent.start_time__v.HasValue))
                        {
                            if (medEvent.start_time__v.HasValue)
                            {
                                _call.call_datetime__v = medEvent.start_time__v.Value;
                            }
                            else if (medEvent.start_date__v.HasValue)
                            {
                                _call.call_datetime__v = medEvent.start_date__v.Value.AddHours(8);
                            }
                        }
                        else if(memorizedCallObjectiveDateTime.HasValue)
                        {
                            _call.call_datetime__v = memorizedCallObjectiveDateTime.Value;
                        }
                        else
                        {
                            _call.call_datetime__v = DateTime.Now;
                        }
                    }

                    // call_date__v uses the same order as call_datetime__v, with the date part of
                    // the event start time or the start date itself, then the objective value,
                    // then today.
                    if (medEvent != null && (medEvent.start_date__v.HasValue || medEvent.start_time__v.HasValue))
                    {
                        if (medEvent.start_time__v.HasValue)
                        {
                            _call.call_date__v = medEvent.start_time__v.Value.Date;
                        }
                        else if (medEvent.start_date__v.HasValue)
                        {
                            _call.call_date__v = medEvent.start_date__v;
                        }
                    }
                    else if (memorizedCallObjectiveDateTime.HasValue)
                    {
                        _call.call_date__v = memorizedCallObjectiveDateTime.Value;
                    }
                    else
                    {
                        _call.call_date__v = DateTime.Today;
                    }
                }

                // After the entity fields are written into the call, the account supplies the
                // next-call notes, the reminder and the credentials, when there is an account.
                _entity.InitEntityFieldsInCall(_call);
                if (Account != null)
                {
                    _call.pre_call_notes__v = VMCallUtils.GetNextCallNotes(Account.id);
                    _call.call_reminder__v = Account.call_reminder__v;
                    _call.credentials__v = Account.credentials__v;
                }
                
                
            }

            // create a configuration object to handle things that business logic can not handle
            InitConfiguration();

            // Edit mode hands off to postInitForEdit. Otherwise child calls, related objects, the
            // sample receiver and the call address for view are loaded, with the child-call
            // addresses set up first when in child call mode.
            if (IsEditMode())
            {
                postInitForEdit();
            }
            else
            {
                if (IsChildCallMode)
                {
                    initParentAddress();
                    initSampleAddress();
                    InitChildCallModeAddress();
                }

                loadChildCalls();
                loadRelatedObjects();
                initSampleReceiver();
                initCallAddressForView();
            }

            //Initializes Sample OPT-In for view or add mode,to add mode it will pull the value from account.
            initSampleOptInStatus();
            // Pull-in fields are copied from the entity only for non-child calls that are new or
            // still planned in edit mode.
            if (!IsChildCallMode && (VMState == eObjectState.Add || (VMState == eObjectState.Edit && Call.call2_status__v == "planned__v")))
            {
                _entity.InitPullInFields(_call);
            }

            // MessageManager assumes system strings exist for once the app is loaded
            MsgSigned = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGNED, MessageCatalogConstants.MSG_CAT_TABLET, "Signed");
            
            // Add an event to the Engage Log DB.
            if (VMState == eObjectState.View)
            {
               // Each view state writes its own activity log entry; the add entry includes the
               // entity's object name and id.
               ActivityLog.updateActionLog("Call", "call2__v", "Open Call with id " + _call.id);
            }
            else if (VMState == eObjectState.Add)
            {
               ActivityLog.updateActionLog("Call", "call2__v", string.Format("New Call for {0} {1} with id {2}", Entity.Entity.SObjName, Entity.Entity.id, _call.id));
            }
            else if (VMState == eObjectState.Edit)
            {
               ActivityLog.updateActionLog("Call", "call2__v",  string.Format("Edit Call {0} with id {1}", _call.name__v, _call.id));
            }

            // These four initializers run last, after the mode-specific setup above.
            InitCallMultiExpense();
            InitRemoteMeeting();
            InitDocumentedInterests();
            InitCallActionItems();
        }

        /// <summary>
        /// After the base Loaded, the date and datetime change handlers are invoked by hand on the
        /// UI thread so that widget visibility matches the initial values, and the sign button
        /// state is recomputed.
        /// </summary>
        public override void Loaded(object sender)
        {
            base.Loaded(sender);

            // Trigger value changed handler to set initial widget visibility
            ThreadingUtil.ForceOnUI(() => {
                Call_PropertyChanged(sender, new PropertyChangedEventArgs("call_date__v"));
                Call_PropertyChanged(sender, new PropertyChangedEventArgs("call_datetime__v"));

                RefreshIsSignEnabled();
            });            
        }

        /// <summary>
        /// The body is empty and the base is not called, so this view model sets up no related-list
        /// data services.
        /// </summary>
        protected override void InitRelatedListDataSvc()
        {
            
        }

        /// <summary>
        /// Opening a call resolves to its parent call when RepoCallReports finds one that exists in
        /// the metadata database. For example, if child id C has parent P and P exists, P is
        /// returned; otherwise C is returned unchanged.
        /// </summary>
        internal override string GetObjectId(string id)
        {
            var newId = RepoCallReports.GetParentCall(id);
            var metadataHelper = ServiceLocator.Current.GetInstance<IMetadataDbService>();
            if (!string.IsNullOrEmpty(newId) && metadataHelper.DoesObjectExist("call2__v", newId))
            {                
                return newId;
            }
            return id;
        }

        /// <summary>
        /// Caches the sample card reason field. It also makes lock fields read-only: the parent's
        /// list when any attendee signature is pending or signed, and the call's own list for
        /// person or group unique child calls with a signature request uuid.
        /// </summary>
        internal override void SetVMFields(IDictionary<string, VMField> fields, bool keepErrors = false)
        {
            base.SetVMFields(fields, false);

            if (VMFields.ContainsKey("sample_card_reason__v"))
            {
                CardReasonVMField = VMFields["sample_card_reason__v"];
            }

            if (AnyAttendeeAsyncSignaturePendingOrSigned)
            {
                SetVMFieldsReadyOnly(fields, AsyncSignatureLockFieldsForParent);
            }
            if(IsPersonCall() || IsGroupUniqueChild)
            {
                if (!string.IsNullOrWhiteSpace(Call.signature_request_uuid__v))
                {
                    SetVMFieldsReadyOnly(fields, AsyncSignatureLockFields);
                }
            }
        }
        /// <summary>
        /// Marks each listed field read-only if it is present in fields; names that are not in the
        /// dictionary are skipped.
        /// </summary>
        private void SetVMFieldsReadyOnly(IDictionary<string, VMField> fields, List<string> readOnlyList)
        {            
            readOnlyList.ForEach(f =>
            {
                if (fields.TryGetValue(f, out VMField vmf))
                {
                    vmf.ReadOnly = true;
                }
            });
        }
        /// <summary>
        /// InitCallActionItems runs again after navigation, in addition to its call at the end of
        /// PostInitInstance.
        /// </summary>
        public override void PostNavigationInit()
        {
            base.PostNavigationInit();
            InitCallActionItems();
        }
        public override string GetTitle()
        {
            // The base title is used until the entity, the call and its call date are all
            // available.
            if (_entity == null || _call == null || !_call.call_date__v.HasValue) return base.GetTitle();

            if (IsMassDetailMode)
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RECORD_DETAILS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Select Details");
            }
            else
            {
                if (IsChildCallMode)
                {
                    return Entity.DisplayName;
                }
                else
                {
                    // Outside mass detail and child call modes, the title is the call's object
                    // type label, or null if that type is not found.
                    return MetadataProvider.GetObjectTypeById(_call.object_type__v, "call2__v")?.Label;
                }
            }
        }

        public override string GetNavTitle()
        {
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CALL_REPORT, MessageCatalogConstants.MSG_CAT_TABLET, "Call Report");
        }
        /// <summary>
        /// For planned calls every field except color__v returns false; non-planned calls, and
        /// color__v on any call, are decided by the base.
        /// </summary>
        protected override bool AddCurrentValue(string fieldName)
        {
            // Do not choose current value for planned calls.
            // General explanation for not choosing current value:
            // Call2_vod lock saves the current value in DB for zvod fields that are modified by Is_Child_Account trigger.
            // This value is used to recalculate fields if "Use_Buddy_Address" value is changed in mobile app while saving call in PDN mode.
            // If we request the server value for these fields, server calculated value will be saved,
            // which do not include changes from Call2_vod trigger and will fail recalculation change in PDN mode.
            // Planned calls have only 2 fields modified by server trigger: color__v and use_buddy_address__v, 
            // but we do not request color__v (it's calculated automatically in MCall.BeforeSave()) and we reset use_buddy_address__v, 
            // which forces it to be recalculated correctly.
            if (Model != null && ((MCall) Model).call2_status__v == "planned__v" && fieldName != "color__v")
                return false;
            return base.AddCurrentValue(fieldName);
        }

        protected override void VMStateHasChanged(eObjectState eObjectState)
        {
            base.VMStateHasChanged(eObjectState);
            // The delete, save, submit and attachment flags are all enabled exactly when the state
            // is not view, and the multi-expense view flag mirrors view mode.
            IsDeleteEnabled = !IsViewMode();
            IsSaveEnabled = !IsViewMode();
            IsSubmitEnabled = !IsViewMode();
            IsAddAttachmentEnabled = !IsViewMode();
            IsMultiExpenseInViewMode = IsViewMode();
        }
        protected override string GetSaveButtonLabel()
        {
            // The label comes from the call report message category, with "Save" as the default.
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Save");
        }
     }
}
