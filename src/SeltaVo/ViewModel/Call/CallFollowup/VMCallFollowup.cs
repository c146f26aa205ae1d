/*
 * Edits one follow-up task attached to a call report, and keeps the task's assignee, product,
 * detail group and account in step with that call. Init must run first: it stores the call report,
 * then fills the product list, the user list and the set of allowed accounts. Choosing a template
 * copies it into the model and re-derives the selected user and product from the copied values.
 * The user and product setters write back into the template only while IsReadOnly is false. The
 * link-label class limits account lookups to the accounts taking part in the call.
 */
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Universal;
using DynamicData;
using System.Collections.ObjectModel;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using static SeltaVo.ViewModel.LookupDataFetcher;

namespace SeltaVo.ViewModel.Call.CallFollowup
{
    public class VMCallFollowup : VMBase
    {
        /// <summary>
        /// Accounts the follow-up may point at. Init seeds it with the call's own entity, and
        /// RefreshAccounts reconciles it with whatever the call currently offers.
        /// </summary>
        private readonly List<VMCallEntity> _accounts = new List<VMCallEntity>();

        private VMCallEntity _selectedUser;
        private MProduct _product;
        private MCallFollowupTaskTemplate _selectedTemplate;
        /// <summary>
        /// Entry with an empty id that sits first in Products; GetSelectedProduct falls back to it
        /// when nothing matches.
        /// </summary>
        public static readonly MProduct ProductNone = new MProduct {id = string.Empty, name__v = MessageManager.StringNone};
        /// <summary>
        /// Entry with an empty id that InitUsers puts at index 0 of Attendees; CurrentUser and
        /// GetSelectedUser return it when there is no real user.
        /// </summary>
        public static readonly VMCallEntity UserNone = new VMCallEntity {Entity = new SObject {id = string.Empty, name__v = MessageManager.StringNone}};

        /// <summary>
        /// Reads CallReport directly, so it can only be used once Init has set CallReport.
        /// </summary>
        private VMCallEntity CurrentAccount => CallReport.Entity;

        /// <summary>
        /// Gets/sets the model if needed.
        /// </summary>
        private MCallFollowupTaskTemplate ModelTemplate
        {
            // Null when Model is not a follow-up template; the setter ignores null, so Model is
            // never cleared through this property.
            get => Model as MCallFollowupTaskTemplate;
            set
            {
                if (value is not null)
                {
                    Model = value;
                }
            }
        }
        /// <summary>
        /// Builds a new entity on every read from the call report's user id and name, so other code
        /// compares users by Entity.id rather than by reference.
        /// </summary>
        private VMCallEntity CurrentUser
        {
            get
            {
                string userId;
                string userName;
                var agentInfo = CallReport.GetUserIdAndName();
                if (agentInfo.HasValue)
                {
                    (userId, userName) = agentInfo.Value;
                }
                else
                {
                    return UserNone;
                }

                return new VMCallEntity
                {
                    Entity = new SObject {id = userId, name__v = userName},
                    DisplayName = userName
                };
            }
        }

        public VMCallReport CallReport { get; private set; }
        public BatchObservableCollection<VMCallEntity> Attendees { get; } = new BatchObservableCollection<VMCallEntity>();
        public ObservableCollection<MProduct> Products { get; } = new ObservableCollection<MProduct>();

        /// <summary>
        /// True for a new record, or for a template whose complete flag is false or null.
        /// </summary>
        public bool EditableTemplate =>
            Model.IsNew_vod ||
            ModelTemplate?.complete__v != true;

        public DateTime? DueDate => ModelTemplate?.due_date__v;

        /// <summary>
        /// Reloads the templates from the repository on every read.
        /// </summary>
        public static List<MCallFollowupTaskTemplate> Templates => RepoCallReports.LoadCallFollowupTemplates();

        public bool IsReadOnly
        {
            get
            {
                // New records and models that are not templates are always editable.
                if (Model.IsNew_vod || ModelTemplate is null) return false;

                var template = ModelTemplate;

                var isCurrentUser = template.assigned_to__v == CurrentUser.Entity.id;
                var isComplete = template.complete__v;

                // An existing task is read-only unless it is assigned to the current user and
                // still incomplete. For example, a task assigned to "u1" and viewed by "u2" is
                // read-only even when incomplete.
                return !isCurrentUser || isComplete;
            }
        }

        public VMCallEntity SelectedUser
        {
            get => _selectedUser;
            set
            {
                _selectedUser = value;
                // The selection is stored in every case but is written to the template only when
                // editable; a null selection clears assigned_to__v.
                if (!IsReadOnly)
                {
                    ModelTemplate.assigned_to__v = _selectedUser?.Entity.id;
                }

                RaisePropertyChanged(nameof(SelectedUser));
            }
        }

        public MProduct SelectedProduct
        {
            get => _product;
            set
            {
                _product = value;
                if (!IsReadOnly)
                {
                    // Product and detail group are written together; picking ProductNone stores
                    // its empty id.
                    ModelTemplate.product__v = _product?.id;
                    ModelTemplate.detail_group__v = _product?.ProductGroupId;
                }

                RaisePropertyChanged(nameof(SelectedProduct));
            }
        }

        public string AccountName
        {
            get
            {
                if (ModelTemplate is null)
                {
                    return null;
                }
                // Looks up the record named by account__v and gives null when the result is not an
                // MAccount.
                var account = DataServiceUtils.GetObjectFromId("account__v", ModelTemplate.account__v) as MAccount;
                return account?.DisplayName;
            }
        }

        public MCallFollowupTaskTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                // A null value is ignored, so clearing the picker never wipes the model.
                if (value is null) return;

                _selectedTemplate = value;
                ClearFieldError("FLD_NAME");
                // The template is copied only for a new record or a different name, so picking the
                // same template again keeps edits already made to an existing record.
                if (Model.IsNew_vod || Model.name__v != value.name__v)
                {
                    ModelTemplate?.Copy(value);
                    if (CallReport is not null)
                    {
                        ModelTemplate?.SetFieldDefaultValues(CurrentUser.Entity.id, CallReport.Account.id);
                    }
                    // Going through the setter writes assigned_to__v back again when the task is
                    // editable.
                    SelectedUser = GetSelectedUser();

                    if (!IsReadOnly)
                    {
                        // Puts back the product chosen before the Copy replaced the product id.
                        ModelTemplate.product__v = _product?.id;
                    }

                    var currentDetailGroupValue = ModelTemplate.detail_group__v;
                    SelectedProduct = GetSelectedProduct();

                    if (!IsReadOnly && ModelTemplate.product__v.IsNothing() && currentDetailGroupValue.IsSomething())
                    {
                        ModelTemplate.detail_group__v = currentDetailGroupValue;
                    }
                }

                RaisePropertyChanged(nameof(SelectedTemplate));
            }
        }

        /// <summary>
        /// A non-zero days_before_due__v sets the due date relative to now, for example 7 gives a
        /// week ahead and a negative value gives a past date. The creator is assigned only when
        /// assign_to_creator__v is set. Description and account are cleared, and the template is
        /// marked as new.
        /// </summary>
        public static void SetTemplateDefaults(MCallFollowupTaskTemplate template, string currUserId)
        {
            if (template.days_before_due__v != 0)
            {
                template.due_date__v = DateTime.Now.AddDays(template.days_before_due__v);
            }

            if (template.assign_to_creator__v)
            {
                template.assigned_to__v = currUserId;
            }

            template.description__v = null;
            template.account__v = null;
            template.IsNew_vod = true;
        }

        /// <summary>
        /// CallReport is assigned before anything else because CurrentUser and CurrentAccount read
        /// it.
        /// </summary>
        public void Init(VMCallReport callReport)
        {
            CallReport = callReport;

            var userEntity = CurrentUser;
            if (userEntity?.Entity?.id?.IsSomething() == true)
                Attendees.Add(userEntity);
            Products.Clear();
            Products.Add(ProductNone);
            _accounts.Add(CurrentAccount);
            PopulateProducts();

            InitUsers();
            RefreshAccounts();

            // Runs last so the lists are filled; if no template name matches, FirstOrDefault gives
            // null and the setter ignores it.
            SelectedTemplate = Templates.FirstOrDefault(t => t.name__v == Model.name__v);
        }

        private void PopulateProducts()
        {
            // Keeps detail products without the no-details flag, sorted by FormattedName, and
            // appends them after ProductNone.
            var possibleProducts = CallReport?.IncludeNonFavoriteDetailProducts
                .Where(x => !x.Product.no_details__v)
                .Select(x => x.Product)
                .OrderBy(x => x.FormattedName)
                .ToList();
            if (possibleProducts is not null)
            {
                Products.AddRange(possibleProducts);
            }
            SelectedProduct = GetSelectedProduct();
        }

        public void RefreshAccounts()
        {
            if (CallReport is null)
            {
                return;
            }

            // Allowed accounts are the attending person and group accounts, plus the call location
            // and the call's own entity.
            var availableAccounts = CallReport.Attendees.Where(a => a is not null && a.Attending && (a.EntityType == eCallEntityType.Person_Account || a.EntityType == eCallEntityType.Group_Account)).ToList();
            if (CallReport.CallLocation is not null)
            {
                availableAccounts.Add(CallReport.CallLocation);
            }
            availableAccounts.Add(CallReport.Entity);

            // Walks backwards so RemoveAt does not skip items. Entries with an empty id and the
            // call entity's own account are always kept.
            for (var i = _accounts.Count - 1; i >= 0; i--)
            {
                //Don't remove these accounts because they are the defaults
                if (availableAccounts.Contains(_accounts[i]) ||
                    _accounts[i].Entity.id == string.Empty ||
                    _accounts[i].Entity.id == CallReport.Entity.Account?.id) continue;

                //Remove the Account
                _accounts.RemoveAt(i);
            }

            foreach (var availableAccount in availableAccounts)
            {
                if (!_accounts.Contains(availableAccount))
                {
                    _accounts.Add(availableAccount);
                }
            }

            // When the task is editable and its account is no longer among the allowed accounts,
            // the follow-up removes itself from the call report's follow-ups.
            if (!IsReadOnly && ModelTemplate.account__v.IsSomething() && _accounts.All(a => a.Entity.id != ModelTemplate.account__v))
            {
                CallReport.CallFollowups.Remove(this);
            }
        }

        public void InitUsers()
        {
            if (CallReport is null)
            {
                return;
            }

            // Offers every active user that is not system-owned.
            var availableUsers = DataServiceUtils.GetObjectsByQuery("user__sys", "system_owned_user__sys = 'false' AND status__v = 'active__v'").Select(availableUser => new VMCallEntity
            {
                Entity = availableUser,
                DisplayName = availableUser.name__v
            }).ToList();

            //Append the current user unless they're already in the attendee list
            if (Attendees.All(a => a.Entity.id != CurrentUser.Entity.id))
            {
                availableUsers.Add(CurrentUser);
            }

            // Users are sorted by display name, UserNone is put on top, and the selection is
            // rebuilt from assigned_to__v.
            Attendees.Reset(availableUsers.OrderBy(user => user.DisplayName).ToList());
            Attendees.Insert(0, UserNone);
            SelectedUser = GetSelectedUser();
        }

        private VMCallEntity GetSelectedUser()
        {
            return Attendees.FirstOrDefault(x => x.Entity.id == ModelTemplate?.assigned_to__v) ?? UserNone;
        }

        private MProduct GetSelectedProduct()
        {
            // Matches on ProductKey first, then on the product id, and finally falls back to
            // ProductNone.
            return Products.FirstOrDefault(x => x.ProductKey == ModelTemplate?.ProductKey)
                ?? Products.FirstOrDefault(x => x.id == ModelTemplate?.product__v)
                ?? ProductNone;
        }
    }

    public class VMCallFollowupAccountsLinkLabel : VMLinkLabel
    {
        public VMCallFollowupAccountsLinkLabel(string table, VMBase vm, string fieldName) : base(table, vm, fieldName)
        {
        }

        public override IEnumerable<LookupData> GetAccountsSummaries()
        {
            // Any other view model gets an empty lookup.
            if (!(VM is VMCallFollowup followupVM))
            {
                return new List<LookupData>();
            }

            // Collects the ids of attending person accounts, the call entity's account and the
            // call location's account; duplicates do no harm because the ids are only used with
            // Contains.
            var attendingIds = followupVM.CallReport.Attendees.Where(a => a.EntityType == eCallEntityType.Person_Account && a.Attending).Select(b => b.Account.id).ToList();
            //Add the default
            if (followupVM.CallReport.Entity.Account is not null)
            {
                attendingIds.Add(followupVM.CallReport.Entity.Account.id);
            }

            if (followupVM.CallReport.CallLocation?.Account is not null)
            {
                attendingIds.Add(followupVM.CallReport.CallLocation.Account.id);
            }

            // Filters all account summaries down to those ids, or gives an empty list when no ids
            // were found.
            return attendingIds.Any()
                ? LookupDataFetcher.DataFetcher.GetAccountsSummaries().Where(lk => attendingIds.Contains(lk.MAcct.id)).ToList()
                : new List<LookupData>();
        }

        public void RefreshDataContext()
        {
            // Rebuilds the cached data context through the base-class helper.
            _dataContext = CreateAccountSummaryFromAccounts(false, false);
        }
    }
}
