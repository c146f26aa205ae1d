/*
 * Builds the selectable attendee lists for one event editor. The constructor loads every account,
 * person and active non-system user, pairs each with any existing attendee record for the event,
 * and marks accounts that are already speakers as unavailable. Each list is sorted with its name
 * column, which serves as the comparer, so the columns must be built before the items. The item
 * classes share one base that tracks selection against the stored attendee and reports each change
 * through the caller's callback. Each item also supplies a strategy object for its record type.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.ViewModel.EM.Strategies;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.EM
{
    public class EMAttendeeManager
    {
        /// <summary>
        /// Selection state is compared against Attendee: an item with an attendee starts selected,
        /// and IsChanged is true once the selection differs from that.
        /// </summary>
        public abstract class AttendeeItem : VMEMRecordSelector.Item
        {
            /// <summary>
            /// Called on every selection change. Subclass constructors pass an Action of the base
            /// item type here, which delegate contravariance allows.
            /// </summary>
            private readonly Action<AttendeeItem> selectionChanged;
            public MEMAttendee Attendee { get; set; } //may be null on creation

            /// <summary>
            /// Once the attendee has signed, the selection is locked.
            /// </summary>
            public override bool IsSelectionEnabled => Attendee?.signature_datetime__v == null;

            protected AttendeeItem(MEMAttendee attendee, VMEMRecordSelector.Column[] columns, Action<AttendeeItem> selectionChanged)
                : base(columns, attendee != null)
            { 
                this.selectionChanged = selectionChanged;
                Attendee = attendee;
            }

            protected override void SelectionChanged()
            {
                selectionChanged(this);
            }

            /// <summary>
            /// Worked case: an item created with an attendee and then deselected gives true !=
            /// false, so it counts as changed. An item with no attendee that stays unselected gives
            /// false.
            /// </summary>
            internal override bool IsChanged => (Attendee != null) != IsSelected;
            /// <summary>
            /// A new strategy wrapping the item's record is created on every call, so callers
            /// should not expect one shared instance.
            /// </summary>
            internal abstract IEMAttendeeStrategy GetStrategy();

            /// <summary>
            /// Falls back to the base label when no attendee exists yet.
            /// </summary>
            public override string Label => Attendee?.attendee_name__v ?? base.Label;
        }

        internal class AccountItem : AttendeeItem
        {
            private readonly MAccount account;
            private ImageSource avatar;

            public AccountItem(MAccount account, MEMAttendee attendee, VMEMRecordSelector.Column[] columns, Action<VMEMRecordSelector.Item> selectionChanged)
                : base(attendee, columns, selectionChanged)
            {
                this.account = account;
            }

            /// <summary>
            /// Exposes the wrapped record through the base type. Persons and users do the same with
            /// their own records.
            /// </summary>
            internal override SObject Model => account;

            internal MAccount Account => account;

            internal override IEMAttendeeStrategy GetStrategy()
            {
                return new AccountAttendeeStrategy(account);
            }

            /// <summary>
            /// Icon is read from the account on first use and cached.
            /// </summary>
            public override ImageSource Avatar => avatar ??= account.IconSource;
        }

        internal class PersonItem : AttendeeItem
        {
            /// <summary>
            /// Static, so every person item shares one image instance.
            /// </summary>
            private static readonly SvgImageSource avatar =
                new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericperson.svg"));

            private readonly MPerson person;

            public PersonItem(MPerson person, MEMAttendee attendee, VMEMRecordSelector.Column[] columns, Action<VMEMRecordSelector.Item> selectionChanged)
                : base(attendee, columns, selectionChanged)
            {
                this.person = person;
            }

            internal override SObject Model => person;

            internal override IEMAttendeeStrategy GetStrategy()
            {
                return new PersonAttendeeStrategy(person);
            }

            public override ImageSource Avatar => avatar;
        }

        internal class UserItem : AttendeeItem
        {
            /// <summary>
            /// Shared by all user items, as with persons.
            /// </summary>
            private static readonly SvgImageSource avatar =
                new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericuser.svg"));

            private readonly MUser user;

            public UserItem(MUser user, MEMAttendee attendee, VMEMRecordSelector.Column[] columns, Action<VMEMRecordSelector.Item> selectionChanged)
                : base(attendee, columns, selectionChanged)
            {
                this.user = user;
            }

            internal override SObject Model => user;

            internal override IEMAttendeeStrategy GetStrategy()
            {
                return new UserAttendeeStrategy(user);
            }

            public override ImageSource Avatar => avatar;
        }
        /// <summary>
        /// Re-enumerated on each access, in the order accounts, persons, users. The business and
        /// person account subsets hold the same instances as the accounts list, so they are left
        /// out to avoid duplicates.
        /// </summary>
        internal IEnumerable<AttendeeItem> Items => Accounts.Concat<AttendeeItem>(Persons).Concat(Users);

        /// <summary>
        /// The subset arrays reference the same AccountItem objects as Accounts, so a selection
        /// made through one is seen in the other.
        /// </summary>
        internal AccountItem[] Accounts, BusinessAccounts, PersonAccounts;
        internal PersonItem[] Persons;
        internal UserItem[] Users;
        internal VMEMRecordSelector.Column[] AccountColumns, PersonColumns, UserColumns;

        internal EMAttendeeManager(MEMEvent @event, IEMDatabaseServiceProviding db, IMetadataProvider metadata, Action<VMEMRecordSelector.Item> itemSelectionChanged)
        {
            // Accounts use formatted_name__v as their name column, while persons and users use
            // name__v.
            AccountColumns = GetColumns("account__v", @event.account_attendee_fields__v, "formatted_name__v", metadata);
            PersonColumns = GetColumns("person__sys", @event.contact_attendee_fields__v, "name__v", metadata);
            UserColumns = GetColumns("user__sys", @event.user_attendee_fields__v, "name__v", metadata);
            // Attendees and speakers may point at the event by server id or by mobile id, so both
            // are queried.
            var eventIds = new[] { @event.id, @event.mobile_id__v };
            // Matches records whose event__v equals either id.
            var criteria = new EMPredicate("event__v", PredComp.In, eventIds);
            var attendees = db.GetObjects<MEMAttendee>("em_attendee__v", criteria);
            var eventSpeakers = db.GetObjects<MEMEventSpeaker>("em_event_speaker__v", criteria);
            //below is using IEnumerable.GroupJoin() to do a relative of an outer-left join
            this.Accounts = db.GetAllObjects<MAccount>("account__v")
                .GroupJoin(attendees,
                    ac => new EquijoinKey(ac),
                    at => new EquijoinKey(at.account__v),
                    (ac, attendee) => new { ac, attendee })
                .GroupJoin(eventSpeakers,
                    a => new EquijoinKey(a.ac),
                    sp => new EquijoinKey(sp.account__v),
                    (a, speaker) => new AccountItem(a.ac, a.attendee.FirstOrDefault(), AccountColumns, itemSelectionChanged) { IsAvailable = !speaker.Any() })
                .OrderBy(a => a, AccountColumns[0])
                .ToArray();
            // Same outer-join shape as accounts, without the speaker check, so IsAvailable keeps
            // its default. If several attendees match one person, only the first is used.
            this.Persons = db.GetAllObjects<MPerson>("person__sys")
                .GroupJoin(attendees,
                    p => new EquijoinKey(p),
                    a => new EquijoinKey(a.person__v),
                    (p, attendee) => new PersonItem(p, attendee.FirstOrDefault(), PersonColumns, itemSelectionChanged))
                .OrderBy(a => a, PersonColumns[0])
                .ToArray();
            // Users are joined on plain id equality rather than EquijoinKey, so an attendee whose
            // user__v holds only a mobile id will not match. Only non-system users with status
            // active__v are listed.
            this.Users = db.GetAllObjects<MUser>("user__sys")
                .Where(u => !u.system_owned_user__sys && u.status__v == "active__v")
                .GroupJoin(attendees, u => u.id, a => a.user__v,
                    (u, attendee) => new UserItem(u, attendee.FirstOrDefault(), UserColumns, itemSelectionChanged))
                .OrderBy(a => a, UserColumns[0])
                .ToArray();
            // Splits the sorted accounts once, so both subsets keep the name order.
            var lookup = this.Accounts.ToLookup(a => a.Account.ispersonaccount__v);
            // Indexing a lookup with an absent key yields an empty sequence. If there are no
            // person accounts, for example, that array is empty, not null.
            this.BusinessAccounts = lookup[false].ToArray();
            this.PersonAccounts = lookup[true].ToArray();
        }

        /// <summary>
        /// Builds the display columns: the name column first at index 0, then configured fields
        /// numbered from 1 in configuration order.
        /// </summary>
        static VMEMRecordSelector.Column[] GetColumns(string objectName, string configString, string nameFieldName,
            IMetadataProvider metadata)
        {
            // Config is a ";;" separated list, e.g. "Name__v;; city__v;;id" gives name__v,
            // city__v, id; id and the name field are dropped and the rest are lowercased and
            // de-duplicated.
            var fields = configString.ToLower()
                .Split(";;", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(s => s != "id" && s != nameFieldName)
                .Distinct()
                .Join(metadata.GetObjectFields(objectName), name => name, field => field.Name, (name, field) => field);
            // Always column 0, even when the configuration is empty, in which case the result has
            // length 1. Its label comes from the localized name message.
            var nameColumn = new VMEMRecordSelector.Column(new Field { Name = nameFieldName, Type = FieldType.String, Label = CommonMessageManager.NameMessage }, 0);
            // Join keeps the order of the configuration list. Names with no metadata field are
            // dropped, and the comparison is case-sensitive against metadata names after config
            // lowercasing. For the documented example with name field name__v, city__v becomes
            // column 1.
            var fieldColumns = fields.Select((f, i) => new VMEMRecordSelector.Column(f, i + 1));
            var columns = new[] { nameColumn };
            // configString must be non-null, since it is lowercased before splitting.
            return columns.Concat(fieldColumns).ToArray();
        }
    }
}
