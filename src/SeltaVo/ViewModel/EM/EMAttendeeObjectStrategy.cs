/*
 * Sets up attendee rows in the manage sheet, which show images and use a taller row height.
 * LoadData collects every account id referenced by the attendee rows and fetches those accounts in
 * one query into a cached dictionary. ApplyIcons then picks each row's avatar from that cache, so
 * LoadData has to run first. Without it, rows that point at an account find no entry and get the
 * out-of-territory icon. Create navigation always opens the attendee selector for the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.ViewModel.EM
{
    public class EMAttendeeObjectStrategy : EMManageSheetObjectStrategyBase
    {
        private readonly IEMDatabaseServiceProviding _database;
        /// <summary>
        /// One shared icon instance, used for every attendee linked to a user.
        /// </summary>
        private static readonly SvgImageSource UserAttendeeIcon = new SvgImageSource(
            new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericuser.svg"));
        /// <summary>
        /// Starts empty so ApplyIcons still works before any LoadData call; each LoadData call
        /// replaces it.
        /// </summary>
        private Dictionary<string, MAccount> _accountsById = new Dictionary<string, MAccount>();

        public EMAttendeeObjectStrategy(IEMDatabaseServiceProviding database)
        {
            _database = database;
        }

        public override bool ShowImages => true;

        public override double RowHeight => 52;

        public override (Type TargetType, object Parameter)? ResolveCreateNavigation(MEMEvent emEvent)
        {
            return (VMEMAttendeeSelector.PageType, new VMEMAttendeeSelector(emEvent));
        }

        public override void LoadData(VMEMManageSheet.Row[] rows)
        {
            _accountsById = LoadAttendeeAccounts(rows);
        }

        public override void ApplyIcons(VMEMManageSheet.Row[] rows)
        {
            // Rows whose model is not an attendee keep whatever avatar they already have.
            foreach (var row in rows.Where(row => row.Model is MEMAttendee))
            {
                var attendee = (MEMAttendee)row.Model;
                row.Avatar = ResolveAttendeeIcon(attendee, _accountsById);
            }
        }

        private Dictionary<string, MAccount> LoadAttendeeAccounts(VMEMManageSheet.Row[] rows)
        {
            // Both the account and the child account are collected; null and empty ids are dropped
            // and duplicates merged, so ids {"a","a",null,""} become one lookup for "a".
            var accountIds = rows.Select(row => row.Model)
                .OfType<MEMAttendee>()
                .SelectMany(attendee => new[] { attendee.account__v, attendee.child_account__v })
                .OfType<string>()
                .Where(id => id.Length > 0)
                .Distinct()
                .ToArray();
            // With no ids, no query is issued and an empty cache is returned.
            if (accountIds.Length == 0)
            {
                return new Dictionary<string, MAccount>();
            }

            var predicate = new EMPredicate("id", PredComp.In, accountIds);
            // Only these three fields are loaded for each account.
            var fields = new HashSet<string> { "id", "object_type__v", "kol_cda__v" };
            return _database.GetObjects<MAccount>("account__v", predicate, fields)
                .ToDictionarySafe(account => account.id, account => account);
        }

        private ImageSource ResolveAttendeeIcon(MEMAttendee attendee, Dictionary<string, MAccount> accountsById)
        {
            // Precedence is user, then account, then child account: an attendee with both a user
            // and an account still gets the generic user icon.
            var userId = attendee.user__v;
            if (userId?.Length > 0)
            {
                return UserAttendeeIcon;
            }

            // A null or empty account__v falls through to child_account__v.
            var accountId = attendee.account__v is { Length: > 0 }
                ? attendee.account__v
                : attendee.child_account__v;
            if (string.IsNullOrEmpty(accountId))
            {
                // Attendee with neither user nor any account id gets the default account icon with
                // empty type and false flag.
                return MAccount.GetAccountIconSource(string.Empty, false);
            }

            if (!accountsById.TryGetValue(accountId, out var account))
            {
                // An id that the query did not return, such as one missing from the local
                // database, is shown with the out-of-territory icon.
                return MAccount.GetOutOfTerritoryAccountIconSource(string.Empty, false);
            }

            return account.IconSource;
        }
    }
}
