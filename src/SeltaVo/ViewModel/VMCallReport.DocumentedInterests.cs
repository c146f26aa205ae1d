/*
 * Keeps a call's commercial insights, documented interests and action items in step with the child
 * records stored on the call. Commercial insights and documented interests are merged into the
 * call's child lists before saving. Shown items are marked deleted, replaced or appended as
 * needed. Documented interests are gated by a cached permission check,
 * CallDocumentedInterestsEnabled, and skipped for IsGroupUnique calls. InitDocumentedInterests
 * must run first, because it fills ScientificInterests, which InitDocumentedInterestList reads.
 * Action items go through a single VMCallActionItems instance that is created on first init and
 * refreshed with ids from GetNewAvailableActionItems.
 */
namespace SeltaVo.ViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Windows.ApplicationModel.Calls;
    using global::Metadata;
    using CommunityToolkit.Mvvm.Input;
    using DynamicData;

    using ModelOTO.Data.Util;

    using SQLite;

    using Tortenex.CrmDesktop.Community;
    using Tortenex.CrmDesktop.Universal;
    using Tortenex.CrmDesktop.Common;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using Tortenex.CrmDesktop.ViewModels;
    using Tortenex.CrmDesktop.ValroNor;
    using Tortenex.CrmDesktop.SynoTor;

    using SeltaVo.Model;
    using SeltaVo.Panes;
    using SeltaVo.Repository;
    using SeltaVo.Settings;
    using SeltaVo.ViewModel.Call;
    using SeltaVo.ViewModel.Email;

    using Tortenex.CrmDesktop.SynoTor.Remote;
    using SeltaVo.Common;
    using SeltaVo.Repository.Remote;
    using SeltaVoData;
    using Tortenex.CrmDesktop.Common.Features;
    using Tortenex.CrmDesktop.Common.Helpers;
    using Microsoft.Graphics.Canvas.Effects;

    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Merges the shown CommercialInsights into the call's commercial_insights__vr children.
        /// For example, with children A and B and shown insights A and C, both editable: B is
        /// marked deleted, A's child is replaced by the shown model, and C is appended with
        /// IsNew_vod set.
        /// </summary>
        private void ProcessCommercialInsights()
        {
            var callCommercialInsights = _call.GetChild("commercial_insights__vr");

            // Insights that can't be edited keep their current values, but their change flag is
            // cleared here.
            foreach (var savedCommercialInsight in CommercialInsights.Where(x => !x.IsEditable()))
            {
                savedCommercialInsight.Model.IsChanged_vod = false;
            }

            // An index loop is used because entries are replaced in place, and a foreach loop
            // can't assign to its iteration variable.
            for (var i = 0; i < callCommercialInsights.Count; i++)
            {
                var displayedCommercialInsight = CommercialInsights.FirstOrDefault(x => x.Model.id == callCommercialInsights[i].id);

                if (displayedCommercialInsight == null)
                {
                    // Children with no shown counterpart stay in the list but are flagged as
                    // deleted rather than removed.
                    callCommercialInsights[i].IsDeleted = true;
                }
                else
                {
                    // Replacing the entry makes the child list hold the same model instance the
                    // screen edited.
                    callCommercialInsights[i] = displayedCommercialInsight.Model;
                }
            }

            // Read once and passed to QualifiesToStamp for every editable insight.
            var isAgenticCallEnabled = AgenticCallStamping.IsAgenticCallEnabled();
            foreach (var commercialInsight in CommercialInsights.Where(x => x.IsEditable()))
            {
                // The Submit command gives "submitted__v"; any other command gives "saved__v".
                commercialInsight.CommercialInsight.commercial_insight_status__v = CommandName == KnownCommand.Submit ? "submitted__v" : "saved__v";
                if(AgenticCallStamping.QualifiesToStamp(commercialInsight.CommercialInsight, isAgenticCallEnabled))
                {
                    AgenticCallStamping.StampAgenticCallEnabled(commercialInsight.CommercialInsight);
                }

                // Checked after the replacement loop, so only insights that had no child record
                // are appended as new. IsDeleted is cleared for them.
                if (!callCommercialInsights.Any(x => x.id == commercialInsight.Model.id))
                {
                    commercialInsight.Model.IsNew_vod = true;
                    commercialInsight.Model.IsDeleted = false;
                    callCommercialInsights.Add(commercialInsight.Model);
                }
            }
        }

        /// <summary>
        /// Copies the call date onto editable insights only; insights that can't be edited keep
        /// their own date.
        /// </summary>
        private void UpdateCommercialInsightsDate()
        {
            foreach (var commercialInsight in CommercialInsights.Where(x => x.IsEditable()))
            {
                commercialInsight.CommercialInsight.date__v = Call.call_date__v;
            }
        }

        /// <summary>
        /// Setting a new collection also rebuilds ActiveScientificInterests from the items whose
        /// active__v is true. A null collection leaves it empty.
        /// </summary>
        public ObservableCollection<MScientificInterest> ScientificInterests
        {
            get
            {
                return _scientificInterests;
            }
            private set
            {
                _scientificInterests = value;
                RaisePropertyChanged("ScientificInterests");

                ActiveScientificInterests.Clear();
                if (_scientificInterests != null)
                {
                    ActiveScientificInterests.AddRange(_scientificInterests.Where(i => i.active__v));
                }
            }
        }

        /// <summary>
        /// Worked out once and cached in a nullable field, so later metadata changes are not picked
        /// up. It is true only when the layout has the documented interest section, both objects
        /// are described, every listed field is readable, and the join object allows create, update
        /// and delete.
        /// </summary>
        public bool CallDocumentedInterestsEnabled
        {
            get
            {
                if (_callDocumentedInterestsEnabled == null)
                {
                    _callDocumentedInterestsEnabled = MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.documented_interest_section__v)
                        && MetadataProvider.GetDescribeObjectResult("scientific_interest__v") != null
                        && MetadataProvider.GetDescribeObjectResult("documented_interest__v") != null
                        && MetadataProvider.Verify(FieldPermission.Read, new string[] { "name__v", "object_type__v", "product__v", "detail_group__v", "active__v", "di_expiration_duration__v" }, "scientific_interest__v")
                        && MetadataProvider.Verify(FieldPermission.Read, new string[] { "account__v", "calculated_expiration_date__v", "documented_interest_status__v", "documented_interest_text__v", "entity_reference_id__v", "interest_category__v", "interaction_reference_id__v", "mobile_created_datetime__v", "mobile_id__v", "name__v", "scientific_interest__v", "expiration_date__v" }, "documented_interest__v")
                        && MetadataProvider.CanCreate("call2_documented_interest__v")
                        && MetadataProvider.CanUpdate("call2_documented_interest__v")
                        && MetadataProvider.CanDelete("call2_documented_interest__v");
                }

                return _callDocumentedInterestsEnabled.Value;
            }
        }

        public string NoDocumentedInterestsLabel => MessageManager.getMessageCatalogWithDefault("TEXT_NO_INTEREST", MessageCatalogConstants.MSG_CAT_MEDICAL, "No Documented Interests");

        public string AddInterestBtnLabel => MessageManager.getMessageCatalogWithDefault("ADD_INTEREST", MessageCatalogConstants.MSG_CAT_MEDICAL, "Add Interest");

        /// <summary>
        /// Set in InitDocumentedInterests from create permission on documented_interest__v, and
        /// raises change notification through SetProperty.
        /// </summary>
        public bool CanCreateDocumentedInterest
        {
            get
            {
                return _canCreateDocumentedInterest;
            }
            private set
            {
                SetProperty(ref _canCreateDocumentedInterest, value);
            }
        }

        /// <summary>
        /// Fills ScientificInterests before building the list. InitDocumentedInterestList looks up
        /// each interest's scientific interest there, and that lookup would fail on a null
        /// collection.
        /// </summary>
        public void InitDocumentedInterests()
        {
            if (!CallDocumentedInterestsEnabled || IsGroupUnique)
            {
                return;
            }

            CanCreateDocumentedInterest = MetadataProvider.CanCreate("documented_interest__v");
            
            ScientificInterests = new ObservableCollection<MScientificInterest>(RepoScientificInterests.GetScientificInterests());

            // The initial selection comes from the persisted join rows that are not marked
            // deleted.
            var selectedDocumentedInterestIds = Call.GetChild("call_documented_interests__vr")
                .OfType<MCallDocumentedInterest>()
                .Where(x => !x.IsDeleted)
                .Select(x => x.documented_interest__v)
                .ToHashSet();
            InitDocumentedInterestList(selectedDocumentedInterestIds);
        }

        /// <summary>
        /// Rebuilds from the current on-screen selection instead of the stored rows, so unsaved
        /// ticks survive the rebuild.
        /// </summary>
        public void RefreshDocumentedInterestList()
        {
            var selectedDocumentedInterestIds = DocumentedInterests
                .Where(x => x.IsSelected && !string.IsNullOrEmpty(x.DocumentedInterest?.id))
                .Select(x => x.DocumentedInterest.id)
                .ToHashSet();

            InitDocumentedInterestList(selectedDocumentedInterestIds);
        }

        private void InitDocumentedInterestList(HashSet<string> selectedDocumentedInterestIds)
        {
            if (!CallDocumentedInterestsEnabled || IsGroupUnique)
            {
                return;
            }

            var expirationDateField = MetadataProvider.GetObjectField("expiration_date__v", "documented_interest__v");
            var madeDocuments = new List<VMCallDocumentedInterest>();

            // Null when expiration_date__v isn't described, so no date filter is passed. Otherwise
            // it uses call_date__v, or the date part of call_datetime__v if that is null.
            var eligibilityDate = (expirationDateField == null)
                ? null
                : Call?.call_date__v ?? Call?.call_datetime__v?.Date;

            // Edit mode loads all of the account's interests that are eligible on that date. View
            // mode loads only the selected ids.
            var documentedInterests = IsEditMode()
                ? RepoDocumentedInterests.GetDocumentedInterests(Account, eligibilityDate)
                : RepoDocumentedInterests.GetDocumentedInterests(selectedDocumentedInterestIds);

            foreach (var documentedInterestObject in documentedInterests)
            {
                // May be null when the interest's scientific interest is not among the loaded
                // ones.
                var scientificInterest = ScientificInterests.FirstOrDefault(x => x.id == documentedInterestObject.scientific_interest__v);
                var documentedInterest = new VMCallDocumentedInterest(documentedInterestObject, scientificInterest, expirationDateField, this)
                {
                    IsSelected = selectedDocumentedInterestIds.Contains(documentedInterestObject.id)
                };
                madeDocuments.Add(documentedInterest);
            }

            // The list is ordered by scientific interest label in descending order and swapped in
            // with one Reset call.
            DocumentedInterests.Reset(madeDocuments.OrderByDescending(x => x?.ScientificInterestLabel).ToList());
        }

        /// <summary>
        /// Compares the on-screen selection with the call's join rows. With active rows for X and Y
        /// and selection {Y, W}, X is flagged deleted and a new row is added for W.
        /// </summary>
        private void SaveDocumentedInterests()
        {
            if (!CallDocumentedInterestsEnabled || IsGroupUnique)
            {
                return;
            }

            var previousCallDocumentedInterests = Call.GetChild("call_documented_interests__vr").OfType<MCallDocumentedInterest>().ToList();
            var selectedDocumentedInterestIds = DocumentedInterests
                .Where(x => x.IsSelected && !string.IsNullOrEmpty(x.DocumentedInterest?.id))
                .Select(x => x.DocumentedInterest.id)
                .ToHashSet();

            // Rows whose interest is no longer selected are soft-deleted, not removed from the
            // child list.
            foreach (var previousSelectedDocumentedInterest in previousCallDocumentedInterests.Where(x => !x.IsDeleted && !selectedDocumentedInterestIds.Contains(x.documented_interest__v)))
            {
                previousSelectedDocumentedInterest.IsDeleted = true;
            }

            // Computed after the deletion pass, so rows just flagged are excluded. Re-selecting an
            // interest whose row was deleted creates a fresh row rather than reviving the old one.
            var previouslySelectedDocumentedInterestIds = previousCallDocumentedInterests
                .Where(x => !x.IsDeleted)
                .Select(x => x.documented_interest__v)
                .ToHashSet();

            foreach (var newSelectedDocumentedInterestId in selectedDocumentedInterestIds.Where(x => !previouslySelectedDocumentedInterestIds.Contains(x)))
            {
                var newSelectedDocumentedInterest = new MCallDocumentedInterest();
                // Each new join row gets a new id and is linked to the current call before being
                // added under call_documented_interests__vr.
                newSelectedDocumentedInterest.SetNewId();
                newSelectedDocumentedInterest.call2__v = Call.id;
                newSelectedDocumentedInterest.documented_interest__v = newSelectedDocumentedInterestId;
                Call.AddChild("call_documented_interests__vr", newSelectedDocumentedInterest);
            }
        }

        public VMCallActionItems VMCallActionItems
        {
            get
            {
                return _vmCallActionItems;
            }
            private set
            {
                SetProperty(ref _vmCallActionItems, value);
            }
        }

        /// <summary>
        /// Cached like CallDocumentedInterestsEnabled. It requires action_item__v to be editable,
        /// account_plan__v to be described, and the listed read and read/write field permissions on
        /// action items, plans and calls.
        /// </summary>
        public bool CallActionItemsEnabled
        {
            get
            {
                if (_callActionItemsEnabled == null)
                {
                    _callActionItemsEnabled = (MetadataProvider.GetDescribeObjectResult("action_item__v")?.Editable ?? false)
                        && MetadataProvider.GetDescribeObjectResult("account_plan__v") != null
                        && MetadataProvider.Verify(FieldPermission.ReadWrite, new string[] { "action_item_status__v", "call2__v", "completed_by__v", "completed_date__v" }, "action_item__v")
                        && MetadataProvider.Verify(FieldPermission.Read, new string[] { "account__v", "account_plan__v", "assignee__v", "description__v", "due_date__v", "name__v", "start_date__v" }, "action_item__v")
                        && MetadataProvider.Verify(FieldPermission.Read, new string[] { "account__v" }, "account_plan__v")
                        && MetadataProvider.Verify(FieldPermission.ReadWrite, new string[] { "account_plan__v" }, "call2__v")
                        && MetadataProvider.Verify(FieldPermission.Read, new string[] { "account__v" }, "call2__v");
                }

                return _callActionItemsEnabled.Value;
            }
        }

        /// <summary>
        /// Runs only when the action items section is on the layout and permissions allow it. The
        /// VM is created once, with the user id falling back to the login user and then to an empty
        /// string, and later calls only refresh its items.
        /// </summary>
        public void InitCallActionItems()
        {
            if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, ControlSectionType.action_items_section__v)
                && CallActionItemsEnabled)
            {
                VMCallActionItems ??= new VMCallActionItems(User?.id ?? MUser.LoginUser?.id ?? string.Empty);

                VMCallActionItems.RefreshAvailableActionItems(
                    GetNewAvailableActionItems());
            }
        }

        /// <summary>
        /// The optional arguments let a caller use pending attendees or a pending location instead
        /// of the current ones. A non-group call gathers attending attendee accounts, the call
        /// account and the location account into a set, which drops duplicates. A group or
        /// group-child call uses only the call account.
        /// </summary>
        public List<VMCallActionItem> GetNewAvailableActionItems(IEnumerable<string> newAttendeeIds = null, string newLocationId = null)
        {
            HashSet<string> accountIdsAssociatedWithAction;

            if (!IsGroupUnique && !IsGroupUniqueChild)
            {
                // Attendees with no account give a null id, and the set keeps at most one such
                // null.
                newAttendeeIds ??=
                    Attendees
                        .Where(x => x.Attending)
                        .Select(x => x.Account?.id);

                accountIdsAssociatedWithAction = new(newAttendeeIds);
                accountIdsAssociatedWithAction.Add(Call.account__v);
                accountIdsAssociatedWithAction.Add(newLocationId ?? CallLocation?.Account?.id);
            }
            else
            {
                accountIdsAssociatedWithAction = new();
                accountIdsAssociatedWithAction.Add(Call.account__v);
            }

            // A group child takes the account plan from its parent call rather than its own.
            var accountPlanId = IsGroupUniqueChild
                ? ParentVM?.Call?.account_plan__v
                : Call.account_plan__v;

            // Without a plan id, the plans linked to the gathered accounts are used. With one,
            // only that plan is used.
            HashSet<string> accountPlanIdsAssociatedWithAction = accountPlanId.IsNothing(true)
                ? RepoAccountPlans
                    .GetAccountPlansAssociatedWithAccounts(accountIdsAssociatedWithAction)
                    .Select(x => x.id)
                    .ToHashSet()
                : new()
                {
                    accountPlanId,
                };

            // Uncompleted action items are requested only in edit mode. The call id and mobile id
            // are both passed to match items already tied to this call.
            return RepoActionItems.GetCallAssociatedActionItems(
                    callDate : Call.call_date__v,
                    associatedAccountPlanIds : accountPlanIdsAssociatedWithAction,
                    associatedAccountIds : accountIdsAssociatedWithAction,
                    callId : _call.id,
                    callMobileId : _call?.mobile_id__v,
                    userId : User?.id ?? MUser.LoginUser?.id ?? string.Empty,
                    showUncompletedActionItems : IsEditMode())
                .ToList();
        }

        private void ValidateCallActionItemRules()
        {
            // Adds the action item rule messages to RecordErrors. Nothing is added when no
            // VMCallActionItems exists.
            RecordErrors.AddRange(VMCallActionItems?.ValidateSelectedActionItemsRules() ?? new List<String>());
        }

        public void SaveCallActionItems()
        {
            // Does nothing when action items were never initialised.
            VMCallActionItems?.SaveUncompletedSelectedActionItems(Call);
        }

        /// <summary>
        /// Each entry pairs a declaring type with a member name, such as
        /// VMCallReport._detailProducts. They cover product lists, key-message groupings, remote
        /// meeting and signature state, the Teams and related-order commands, and the action items'
        /// available list.
        /// </summary>
        public static string[] CallCloneIgnoreFields = {
            "VMCallEntity._addresses",
            "VMCallReport._mySetupProducts",
            "VMCallReport.IncludeNonFavoriteDetailProducts",
            "VMCallReport.IncludeAllDetailProducts",
            "VMCallReport.<IncludeNonFavoriteDetailProducts>k__BackingField",
            "VMCallReport.<IncludeAllDetailProducts>k__BackingField",

            "VMCallReport._detailProducts",
            "VMCallReport._sampleProducts",
            "VMCallReport._altSampleProducts",
            "VMCallReport._BRCProducts",
            "VMCallReport._hvPromoProducts",
            "VMCallReport._promoProducts",
            "VMCallReport._otherProducts",
            "VMCallReport._keyMessages",
            "VMCallReport._childAccounts",
            "VMCallReport._groupedKeyMessages",
            "VMCallReport._callkeyMessagesGroups",
            "VMCallReport._callSampling",
            "VMCallReport._remoteMeetingVM",
            "VMCallReport._relatedOrders",
            "VMCallReport.<CallAsyncSignatureBanner>k__BackingField",
            "VMCallReport.VmRemoteSignature",
            "VMCallReport._commandScheduleMSTeams",
            "VMCallReport._commandMeetNowMSTeams",
            "VMCallReport._commandOpenRelatedOrder",
            "VMCallActionItems.<AvailableActionItems>k__BackingField"
        };

        /// <summary>
        /// Uses the same type-and-member form as CallCloneIgnoreFields. It names error collections,
        /// the wrapped entity, the account and the key message reference.
        /// </summary>
        public static string[] CallCloneFieldsToKeep = {
            "VMCallReportSamples.RecordErrors",
            "VMCallEntity._errors",
            "VMCallEntity._entity",
            "VMCallReport.<Account>k__BackingField",
            "CallKeyMessage.<KeyMessage>k__BackingField"
        };
    }
}
