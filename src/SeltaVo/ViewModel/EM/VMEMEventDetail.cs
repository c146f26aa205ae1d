/*
 * Backs the event detail page. It registers the team-member and material child data services, and
 * it records the topic and product values at init so that later saves can tell whether the
 * materials must be regenerated. In edit mode it listens to model property changes to keep the
 * venue- and key-contact-dependent fields and their enablement flags in step. Validate stages
 * generated team members and materials on the model's children before base validation, then either
 * queues deletions or restores the children. DoSave fills in the attendee field settings for new
 * events, and AwaitSyncCompletion waits on the sync listener and adopts the id it reports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.EM;
using SeltaVo.ViewModel.EM.Materials;
using SeltaVo.ViewModel.EM.NewEvent;

namespace SeltaVo.ViewModel.EM
{
    public class VMEMEventDetail : VMEMObject, IHasRelatedSectionsBehavior
    {
        internal override MEMEvent Event => Model as MEMEvent;

        public VMEMNextSteps NextStepsViewModel { get; private set; }

        /// <summary>
        /// Resolved once, when the view model is constructed. It serves the event rule, venue and
        /// user lookups below.
        /// </summary>
        private IEMDatabaseServiceProviding _db = ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
        private IObjectSyncListener _syncListener;
        /// <summary>
        /// Resolved lazily on the first call to AwaitSyncCompletion rather than at construction.
        /// </summary>
        private IObjectSyncListener SyncListener => _syncListener ??= ServiceLocator.Current.GetInstance<IObjectSyncListener>();

        // Field Enablement
        private bool _canEditVenueDependentFields = true;
        /// <summary>
        /// Bound to the venue fields through EnablementBindingPathForFieldName. It goes false once
        /// a venue is picked and its record is found, and true when the venue is cleared.
        /// </summary>
        public bool CanEditVenueDependentFields
        {
            get => _canEditVenueDependentFields;
            set => SetProperty(ref _canEditVenueDependentFields, value);
        }

        private bool _canEditKeyContactNameField = true;
        /// <summary>
        /// Same pattern as the venue flag, but driven by key_contact__v and bound only to
        /// key_contact_name__v.
        /// </summary>
        public bool CanEditKeyContactNameField
        {
            get => _canEditKeyContactNameField;
            set => SetProperty(ref _canEditKeyContactNameField, value);
        }

        // Materials
        private Dictionary<Func<MEMEvent, string>, string> _trackedFieldAccessorsToOldValues = new();

        private Func<MEMEvent, string> _topicAccessor = emEvent => emEvent.topic__v;
        private Func<MEMEvent, string> _productAccessor = emEvent => emEvent.product__v;

        public VMEMEventDetail() : base()
        {
            // Adds this dictionary's qualified name to CloneFieldsToKeep, so the recorded old
            // values are listed among the fields to keep.
            CloneFieldsToKeep.Add($"{nameof(VMEMEventDetail)}.{nameof(_trackedFieldAccessorsToOldValues)}");
        }

        /// <summary>
        /// Returns false when no snapshot exists yet, for example before PostInitInstance has run.
        /// Otherwise it uses plain string inequality: a topic of "A" at init and "B" now gives
        /// true, and null to "" also counts as a change.
        /// </summary>
        private bool IsTrackedFieldChanged(Func<MEMEvent, string> fieldAccessor) =>
            _trackedFieldAccessorsToOldValues.TryGetValue(fieldAccessor, out var oldValue) &&
            oldValue != fieldAccessor(Event);

        private bool MaterialFieldUpdated =>
            IsTrackedFieldChanged(_topicAccessor) || IsTrackedFieldChanged(_productAccessor);

        /// <summary>
        /// Each child service is added only if that relationship is not already registered, so
        /// repeated init does not duplicate it. Select fields come from the object's metadata
        /// describe, or an empty set when no describe is available.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();

            if (DataSvc.GetChild("em_event_team_member__vr") == null)
            {
                var child = DataServiceFactory.GetInstance();
                child.ObjectName = "em_event_team_member__v";
                child.SelectFields = MetadataProvider.GetDescribeObjectResult("em_event_team_member__v")?.Fields.Select(fld => fld.Name).ToHashSet() ?? new HashSet<string>();
                DataSvc.AddChild("em_event_team_member__vr", child);
            }

            if (DataSvc.GetChild("event_materials__vr") == null)
            {
                var child = DataServiceFactory.GetInstance();
                child.ObjectName = "em_event_material__v";
                child.SelectFields = MetadataProvider.GetDescribeObjectResult("em_event_material__v")?.Fields.Select(fld => fld.Name).ToHashSet() ?? new HashSet<string>();
                DataSvc.AddChild("event_materials__vr", child);
            }
        }

        /// <summary>
        /// Works as the inverse of ChildrenToExclude: team members are saved only for new events,
        /// and materials for new events or when topic or product changed.
        /// </summary>
        protected override ISet<string> RelatedChildrenToSave()
        {
            var set = new HashSet<string>();

            if (Model.IsNew_vod)
            {
                set.Add("em_event_team_member__vr");
            }

            if (Model.IsNew_vod || MaterialFieldUpdated)
            {
                set.Add("event_materials__vr");
            }

            return set;
        }

        /// <summary>
        /// Mirrors RelatedChildrenToSave, so every relationship is either saved or excluded. An
        /// existing event with an unchanged topic and product excludes both.
        /// </summary>
        public override HashSet<string> ChildrenToExclude()
        {
            var set = new HashSet<string>();

            if (!Model.IsNew_vod)
            {
                set.Add("em_event_team_member__vr");
            }

            if (!Model.IsNew_vod && !MaterialFieldUpdated)
            {
                set.Add("event_materials__vr");
            }

            return set;
        }

        static public readonly HashSet<string> RequiredFieldNames = new HashSet<string>
        {
            "start_time__v",
            "end_time__v"
        };

        static public readonly HashSet<string> ReadOnlyFieldNames = new HashSet<string>
        {
            "country__v",
            "event_configuration__v",
            "mobile_created_datetime__v",
            "mobile_last_modified_datetime__v"
        };

        static public readonly Dictionary<string, string> EnablementBindingPathForFieldName = new Dictionary<string, string>
        {
            ["location__v"] = nameof(CanEditVenueDependentFields),
            ["location_address__v"] = nameof(CanEditVenueDependentFields),
            ["location_address_line_2__v"] = nameof(CanEditVenueDependentFields),
            ["city__v"] = nameof(CanEditVenueDependentFields),
            ["state_province__v"] = nameof(CanEditVenueDependentFields),
            ["postal_code__v"] = nameof(CanEditVenueDependentFields),
            ["key_contact_name__v"] = nameof(CanEditKeyContactNameField),
        };

        /// <summary>
        /// Runs after the base init. The topic and product values recorded here are the baseline
        /// for MaterialFieldUpdated during the rest of the page's life.
        /// </summary>
        internal override void PostInitInstance()
        {
            base.PostInitInstance();
            var emEvent = (MEMEvent) Model;
            // Next steps are read-only when the view model is in view state.
            NextStepsViewModel = new VMEMNextSteps(emEvent, VMState == eObjectState.eView);

            _trackedFieldAccessorsToOldValues[_topicAccessor] = _topicAccessor(Event);
            _trackedFieldAccessorsToOldValues[_productAccessor] = _productAccessor(Event);

            if (IsEditMode())
            {
                Model.PropertyChanged += Event_PropertyChanged;
                // A venue or key contact already chosen at open time locks its dependent fields
                // straight away, without waiting for a change event.
                CanEditVenueDependentFields = string.IsNullOrEmpty(emEvent.venue__v);
                CanEditKeyContactNameField = string.IsNullOrEmpty(emEvent.key_contact__v);
            }
        }

        /// <summary>
        /// Children are mutated on the model before base.Validate so that validation sees the
        /// generated records. When base.Validate returns true, pending material deletions go to
        /// DataSvc. Otherwise the staged records are withdrawn: new events lose every team member
        /// and material, and existing events get their original materials back.
        /// </summary>
        public override bool Validate(bool usePageLayout, bool useCloneValidation)
        {
            var teamMembers = Model.GetChild("em_event_team_member__vr");
            var eventMaterials = Model.GetChild("event_materials__vr");
            var eventMaterialService = ServiceLocator.Current.GetInstance<IEMEventMaterialService>();
            // Copied into a new list so the material collection can be restored after staging
            // changes it.
            var originalEventMaterials = eventMaterials.ToList();
            var materialsToDelete = new List<SObject>();

            if (Model.IsNew_vod)
            {
                // Add event creator as team member
                if (SObjectBuilder.CreateNewInstance("em_event_team_member__v", string.Empty) is MEMEventTeamMember teamMember)
                {
                    teamMember.first_name__v = MUser.LoginUser.first_name__sys;
                    teamMember.last_name__v = MUser.LoginUser.last_name__sys;
                    teamMember.name__v = MUser.LoginUser.LastNameFirstName;
                    teamMember.team_member__v = MUser.LoginUser.id;
                    teamMember.team_member_type__v = "user__v";
                    teamMember.role__v = MetadataProvider.GetTortenexPicklistDefaultValue("role__v", "em_event_team_member__v");
                    teamMembers.Add(teamMember);

                    // Formula fields are computed after the member is added, so they run over the
                    // full team-member list.
                    CalculateFormulaFields(teamMembers);
                }

                // Add event materials
                var materials = eventMaterialService.GenerateEventMaterials(Event, false, null).eventMaterialsToCreate;

                eventMaterials.AddRange(materials);
                CalculateFormulaFields(eventMaterials);
            }
            else if (MaterialFieldUpdated)
            {
                // Update event materials
                var (newMaterials, deletableMaterials) = eventMaterialService.GenerateEventMaterials(Event, true, null);

                // Formulas are calculated on the new records alone before they join the existing
                // materials.
                CalculateFormulaFields(newMaterials.Cast<SObject>().ToList());
                eventMaterials.AddRange(newMaterials);

                materialsToDelete = deletableMaterials.Select(x => (SObject)x).ToList();
                var deletableEventMaterialIds = deletableMaterials.Select(x => x.id).ToHashSet();
                // Deletable records are removed by id, so any child with a matching id leaves the
                // collection, whatever its instance.
                eventMaterials.RemoveAll(x => deletableEventMaterialIds.Contains(x.id));
            }

            var evalEffectFailed = base.Validate(usePageLayout, useCloneValidation);

            if (evalEffectFailed)
            {
                // Add materials to delete list, only to be deleted if validation passes
                foreach (var material in materialsToDelete)
                {
                    DataSvc.Delete(material);
                }
            }
            else if (Model.IsNew_vod)
            {
                teamMembers.Clear();
                eventMaterials.Clear();
            }
            else
            {
                eventMaterials.Clear();
                eventMaterials.AddRange(originalEventMaterials);
            }
            return evalEffectFailed;
        }

        public override bool DoSave(bool allowAutoSend)
        {
            if (Model.IsNew_vod)
            {
                UpdateAttendeeFields();
            }

            return base.DoSave(allowAutoSend);
        }

        /// <summary>
        /// Attendee field lists are tokens wrapped in ";;" delimiters; the account default lists
        /// five entries, while the user and contact defaults list one.
        /// </summary>
        private const string DefaultAccountAttendeeFields = ";;account_identifier__v;;LastTopic;;specialty_1__v;;Address;;RecentEvents;;";
        private const string DefaultUserAttendeeFields = ";;RecentEvents;;";
        private const string DefaultContactAttendeeFields = ";;RecentEvents;;";

        // Updates the event's attendee fields from a matching event rule, or sets fields to defaults
        private void UpdateAttendeeFields()
        {
            var ev = (MEMEvent)Model;
            // Only the first matching attendee-fields rule is applied.
            var eventRule = EMUtils.FetchEventRules(ev, MEMEventRule.ObjectType.attendee_fields__v, _db).FirstOrDefault();
            if (eventRule != null)
            {
                ev.account_attendee_fields__v = eventRule.account_attendee_fields__v;
                ev.contact_attendee_fields__v = eventRule.contact_attendee_fields__v;
                ev.user_attendee_fields__v = eventRule.user_attendee_fields__v;
            }
            else
            {
                ev.account_attendee_fields__v = DefaultAccountAttendeeFields;
                ev.contact_attendee_fields__v = DefaultContactAttendeeFields;
                ev.user_attendee_fields__v = DefaultUserAttendeeFields;
            }
        }

        private bool _configNeedsValidation = false;

        /// <summary>
        /// Only start/end time, venue and key contact changes are handled; other property names are
        /// ignored.
        /// </summary>
        private void Event_PropertyChanged(object a, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "start_time__v":
                case "end_time__v":
                    StartOrEndTimeChanged();
                    break;
                case "venue__v":
                    VenueChanged();
                    break;
                case "key_contact__v":
                    KeyContactChanged();
                    break;
            }
        }

        private void StartOrEndTimeChanged()
        {
            // Makes CustomValidations re-run the configuration check for existing events, since
            // the valid configurations are fetched per event with its times set.
            _configNeedsValidation = true;

            // Try to keep end after start
            var ev = (MEMEvent) Model;
            // Fills in a missing end time one hour after the start. For example, a start of 10:00
            // with no end sets the end to 11:00 and clears the required-field error on it.
            if (ev.start_time__v.HasValue && !ev.end_time__v.HasValue)
            {
                var startTime = ev.start_time__v.Value;
                ev.end_time__v = startTime.AddHours(1);
                ClearFieldError(nameof(ev.end_time__v), TabletMessageManager.FieldRequiredMessage);
            }

            var message = EMMessageManager.EndTimeBeforeStartTimeMessage;
            // Both ordering errors are cleared on any time change; EMFieldValidations sets them
            // again if the end is still before the start.
            ClearFieldError(nameof(ev.start_time__v), message);
            ClearFieldError(nameof(ev.end_time__v), message);
        }

        private void VenueChanged()
        {
            var ev = (MEMEvent)Model;

            // Clearing the venue wipes its dependent fields and unlocks them for manual entry.
            if (string.IsNullOrEmpty(ev.venue__v))
            {
                ev.ClearVenueDependentFields();
                CanEditVenueDependentFields = true;
                return;
            }

            // If no venue record is found, the dependent fields and the flag stay as they were.
            var venue = _db.GetObject<MEMVenue>("em_venue__v", ev.venue__v);
            if (venue != null)
            {
                ev.SetDependentFieldsFromVenue(venue);
                CanEditVenueDependentFields = false;
            }
        }

        private void KeyContactChanged()
        {
            var ev = (MEMEvent)Model;

            if (string.IsNullOrEmpty(ev.key_contact__v))
            {
                ev.ClearKeyContactDependentFields();
                CanEditKeyContactNameField = true;
                return;
            }

            // Resolves the key contact as a user record; nothing changes when the lookup returns
            // null.
            var keyContact = _db.GetObject<MUser>("user__sys", ev.key_contact__v);
            if (keyContact != null)
            {
                ev.SetDependentFieldsFromKeyContact(keyContact);
                CanEditKeyContactNameField = false;
            }
        }

        protected override void EMFieldValidations()
        {
            base.EMFieldValidations();
            // Lifted comparison on nullable times is false when either time is null, so missing
            // times never produce this ordering error.
            if (Model is MEMEvent ev &&
                ev.end_time__v < ev.start_time__v)
            {
                var message = EMMessageManager.EndTimeBeforeStartTimeMessage;
                SetFieldError(nameof(ev.start_time__v), message);
                SetFieldError(nameof(ev.end_time__v), message);
            }
        }

        public override void CustomValidations()
        {
            base.CustomValidations();
            var ev = (MEMEvent)Model;
            // These record-level required checks only apply when the field is absent from
            // VMFields.
            ValidateFieldIsOnLayoutOrValid(nameof(ev.start_time__v), () => ev.start_time__v != null);
            ValidateFieldIsOnLayoutOrValid(nameof(ev.end_time__v), () => ev.end_time__v != null);

            if (Model.IsNew_vod || _configNeedsValidation)
            {
                ValidateEventConfiguration();
            }
        }

        private void ValidateFieldIsOnLayoutOrValid(string fieldName, Func<bool> isValid)
        {
            if (!VMFields.ContainsKey(fieldName) && !isValid())
            {
                var fieldDefn = MetadataProvider.GetFieldDefn(SObjectName, fieldName, true);
                // Uses the metadata label when there is one, otherwise the raw field name.
                var fieldLabel = fieldDefn?.Label ?? fieldName;
                RecordErrors.Add(CallReportMessageManager.FormatRequiredFieldsWithContextMessage(fieldLabel));
            }
        }

        private void ValidateEventConfiguration()
        {
            var ev = (MEMEvent)Model;
            // No configuration check happens until both times are set.
            if (ev.start_time__v == null || ev.end_time__v == null)
            {
                return;
            }
            var eventCreationService = ServiceLocator.Current.GetInstance<IEMEventCreationDataService>();
            var validConfigIds = eventCreationService.FetchValidConfigurationIdsForEvent(ev);
            // For a new event whose configuration is not valid and whose valid list is ["c1",
            // "c2"], c1 is assigned and no error is raised. An existing event, or an empty list,
            // records NoEventConfigMessage instead.
            if (!validConfigIds.Contains(ev.event_configuration__v))
            {
                // If there is a valid configuration, set it so that the user does not have to set it
                // But this should only operate during new event creation, as we should not have a situation where
                // all the event types are missing config
                if (ev.IsNew_vod)
                {
                    var validConfigId = validConfigIds.FirstOrDefault();
                    if (validConfigId != null)
                    {
                        ev.event_configuration__v = validConfigId;
                        return;
                    }
                }
                // This error case should never be reachable
                // However, there are rare cases where a user with start time prior to an event type became unconfigured
                RecordErrors.Add(EMMessageManager.NoEventConfigMessage);
            }
        }

        protected override void NewAction(Dictionary<string, object> args)
        {
            // Creating a speaker with an object type opens the speaker selector for this event;
            // every other new action goes to the base handler.
            var objType = args.GetValueOrDefault("object_type__v") as string;
            var sobjName = args.GetValueOrDefault("SObjName") as string;
            if (sobjName == "em_event_speaker__v" && Event != null && objType != null)
            {
                NavigationService.Navigate(VMEMSpeakerSelector.PageType, new VMEMSpeakerSelector(Event, objType));
            }
            else
            {
                base.NewAction(args);
            }
        }

        /// <summary>
        /// Returns a warning only when the event is being canceled and its child events will be
        /// canceled too; otherwise it returns null.
        /// </summary>
        public string GetWarningMessage(string endingStatus, bool childEventsWillBeCanceled) =>
            endingStatus == "canceled__v" && childEventsWillBeCanceled
                ? EMMessageManager.CancelRelatedEventsMessage
                : null;

        /// <summary>
        /// The dialog is needed if any one of these holds: comments allowed, a confirmation
        /// message, a warning, or a submit-for-approval or reschedule button.
        /// </summary>
        public bool ShouldShowEventActionDialog(MEMEventAction action, string warningMessage) =>
            action.allow_comments__v ||
            !string.IsNullOrEmpty(action.confirmation_message__v) ||
            !string.IsNullOrEmpty(warningMessage) ||
            action.button_name__v == "submit_for_approval__v" ||
            action.button_name__v == "reschedule__v";

        public async Task<EventActionSyncResult> AwaitSyncCompletion(CancellationToken cancellationToken)
        {
            // A cancelled listen returns early and leaves the model id untouched.
            if (await SyncListener.StartListening(cancellationToken) == ObjectSyncListenerResult.Cancelled)
            {
                return EventActionSyncResult.Cancelled;
            }

            // Update id and update sync errors
            var childRelationships = MetadataProvider.GetDescribeObjectResult("em_event__v")?.ChildRelationships ?? Array.Empty<global::Metadata.SeltaVo.Metadata.VaultObject.ChildRelationship>();
            var (hasRelevantErrors, newId) = SyncListener.HasRelevantSyncErrors(Model, childRelationships);

            // Adopts the id reported by the sync check whenever it differs from the model's
            // current id.
            if (Model.id != newId)
            {
                Model.id = newId;
            }

            return hasRelevantErrors ? EventActionSyncResult.HasErrors : EventActionSyncResult.Success;
        }

        public override void Cleanup()
        {
            // Unsubscribing also happens for view-mode pages that never subscribed; removing a
            // handler that was never added has no effect.
            Model.PropertyChanged -= Event_PropertyChanged;
            base.Cleanup();
        }

        private IRelatedSectionsBehavior _relatedSectionsBehavior;
        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        public IRelatedSectionsBehavior RelatedSectionsBehavior => _relatedSectionsBehavior ??= new EMRelatedSectionsBehavior();
    }
}
