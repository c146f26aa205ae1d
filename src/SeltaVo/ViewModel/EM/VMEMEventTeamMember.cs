/*
 * View model for an event team member record. When the form first enters edit mode, it narrows the
 * team member type picklist to the types whose fields are on the layout. During validation, it
 * queries the repository for another team member of the same event with the same user or group. On
 * save, it derives the display name from the chosen type, clears the fields that belong to other
 * types, and then defers to the base save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.ViewModel.EM;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.View.Controls.GenericView.Lookup.User;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.ViewModel.EM
{
    public class VMEMEventTeamMember : VMEMObject
    {
        /// <summary>
        /// Null when the bound model is not an MEMEventTeamMember, so every member below assumes
        /// that type.
        /// </summary>
        private MEMEventTeamMember TeamMember
        {
            get { return Model as MEMEventTeamMember; }
        }

        // Must supply event in addition to the fields defined on the layout
        public override Dictionary<string, object> GetCommandNewParameters(string childObj)
        {
            // Starts from the base parameters and overwrites the event and object type keys with
            // this record's values.
            var parameters = base.GetCommandNewParameters(childObj);
            parameters["event__v"] = TeamMember.event__v;
            parameters["object_type__v"] = TeamMember.object_type__v;
            return parameters;
        }

        // for every type in the picklist that is missing a required field, remove that type from the picklist.
        // Since this is a picklist field, user can not input a value the field not appearing in the picklist
        private static readonly (string PicklistValue, string[] RequiredFields)[] _fieldsRequiredForType =
        [
            ("user__v", ["team_member__v"]),
            ("group__v", ["group_name__v"]),
            ("write_in__v", ["first_name__v", "last_name__v"]),
        ];

        /// <summary>
        /// Set after the first filtering pass, so later SetVMFields calls in edit mode never strip
        /// further entries.
        /// </summary>
        bool _didFilterTypePicklist;

        internal override void SetVMFields(IDictionary<string, VMField> fields, bool keepErrors)
        {
            base.SetVMFields(fields, keepErrors);
            if (IsEditMode() && !_didFilterTypePicklist)
            {
                FilterTypePicklist();
                _didFilterTypePicklist = true;
            }
        }
        
        private void FilterTypePicklist()
        {
            var teamMemberType = TeamMember.team_member_type__v;

            foreach (var (picklistValue, fieldsRequired) in _fieldsRequiredForType)
            {
                // The record's current type is always kept, even when its own required fields are
                // missing from the layout.
                if (picklistValue != teamMemberType && !fieldsRequired.All(VMFields.ContainsKey))
                {
                    RemovePicklistEntry("team_member_type__v", picklistValue);
                }
            }

            var picklist = GetPicklistValues("team_member_type__v");
            // When more than one type survives, the first remaining entry is dropped as well. For
            // example, if the list reads [user__v, write_in__v], user__v is removed.
            if (picklist.Count > 1)
            {
                var lastLeftType = picklist[0];
                RemovePicklistEntry("team_member_type__v", lastLeftType);

                if (teamMemberType == lastLeftType)
                {
                    // Moves a record whose type was just removed to a type taken from the list
                    // read above, so it does not keep a removed value.
                    TeamMember.team_member_type__v = picklist[1];
                }
            }
        }

        protected override void EMFieldValidations()
        {
            base.EMFieldValidations();
            
            // Without an event there is nothing to compare against, so only the base validations
            // apply.
            if (Event == null)
            {
                return;
            }

            // Matches rows linked to the event by either its server id or its mobile id.
            var eventFilter = $"{"event__v"} IN " +
                              $"('{Event.id}', '{Event.mobile_id__v}')";
            // Only user__v and group__v are checked for duplicates; write_in__v and any other type
            // skip this check.
            switch (TeamMember.team_member_type__v)
            {
                case "user__v":
                    CheckDuplicate(
                        eventFilter,
                        "team_member__v",
                        TeamMember.team_member__v,
                        getErrorMessage: () => EMMessageManager.DuplicateTeamMemberErrorMessage);
                    break;
                case "group__v":
                    CheckDuplicate(
                        eventFilter,
                        "group_name__v",
                        TeamMember.group_name__v,
                        getErrorMessage: () => EMMessageManager.DuplicateTeamMemberErrorGroupMessage);
                    break;
            }
        }

        public override bool DoSave(bool allowAutoSend)
        {
            // With no type chosen, the name is left unchanged and no fields are cleared.
            if (TeamMember.team_member_type__v.IsSomething())
            {
                SetNameByTeamMemberType(TeamMember.team_member_type__v);
                ClearHiddenFieldsByTeamMemberType(TeamMember.team_member_type__v);
            }

            // Runs after the name and field updates, so those values are the ones saved.
            return base.DoSave(allowAutoSend);
        }

        private void CheckDuplicate(
            string eventFilter, 
            string fieldName, 
            string fieldValue,
            Func<string> getErrorMessage)
        {
            // An empty value cannot clash, so no query is run.
            if (fieldValue.IsNothing())
            {
                return;
            }

            // Single quotes are doubled for the query text, so O'Neil becomes O''Neil.
            var escapedValue = fieldValue.Replace("'", "''");
            var filter = $"{eventFilter} AND {fieldName} = '{escapedValue}' AND " +
                         $"id != '{TeamMember.id}'";
            var results = Repository.DataServiceUtils.GetObjectsByQuery("em_event_team_member__v", filter);
            if (results.Any())
            {
                // The error is attached to the compared field, so it shows beside the user or
                // group input.
                SetFieldError(fieldName, getErrorMessage());
            }
        }

        private void SetNameByTeamMemberType(string teamMemberType)
        {
            switch (teamMemberType)
            {
                case "user__v":
                    var user = Repository.DataServiceUtils.GetObjectFromId(
                        "user__sys",
                        TeamMember.team_member__v) as MUser;

                    // If the user lookup returns nothing, the name and both name parts become
                    // null.
                    TeamMember.name__v = user?.LastNameFirstName;
                    TeamMember.first_name__v = user?.first_name__sys;
                    TeamMember.last_name__v = user?.last_name__sys;
                    break;
                case "group__v":
                    var group = GroupLinkLabelMVVM.GetGroupObjectWithName(
                        TeamMember.group_name__v) as MGroup;
                    TeamMember.name__v = group?.label__v;
                    break;
                case "write_in__v":
                    // Builds "Last, First". For example, last name Ng and first name Ana give "Ng,
                    // Ana".
                    TeamMember.name__v = TeamMember.last_name__v + ", " + TeamMember.first_name__v;
                    break;
            }
        }

        /// <summary>
        /// Clears the values of fields that do not belong to the chosen type, along with their
        /// errors, so stale values and messages from a previous type choice are dropped.
        /// </summary>
        private void ClearHiddenFieldsByTeamMemberType(string teamMemberType)
        {
            switch (teamMemberType)
            {
                case "user__v":
                    TeamMember.group_name__v = string.Empty;
                    ClearFieldError("group_name__v");
                    break;
                case "group__v":
                    TeamMember.team_member__v = string.Empty;
                    TeamMember.first_name__v = string.Empty;
                    // first_name__v and last_name__v are cleared only for groups; users keep the
                    // names copied from the user record.
                    TeamMember.last_name__v = string.Empty;
                    ClearFieldError("team_member__v");
                    break;
                case "write_in__v":
                    TeamMember.team_member__v = string.Empty;
                    TeamMember.group_name__v = string.Empty;
                    ClearFieldError("team_member__v");
                    ClearFieldError("group_name__v");
                    break;
            }
        }
    }
}
