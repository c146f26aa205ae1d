/*
 * Applies an updateRecord message from the Stakeholder Navigator. The constructor pulls the object
 * name and a normalized copy of fieldData into Params, and ExecuteCommand then branches on the
 * object name, ignoring case. For affiliation__v, it edits the named affiliation and its mirror
 * record together, checking security, existence and duplicates first and saving both in one call.
 * For key_stakeholder__v, it opens an edit modal through the view model's ModalHost, and any other
 * name yields an error. Most results are wrapped by CreateResponse, which echoes the command,
 * object and submitted field data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Affiliation;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNUpdateRecordCommand : ISNCommand
    {
        public string CommandName => "updateRecord";

        public Dictionary<string, object> Message { get; }

        public SNUpdateRecordCommand(Dictionary<string, object> message, VMStakeholderNavigator vm)
        {
            // Throws ArgumentNullException for a null message. vm is not checked and may be null,
            // which the key stakeholder branch allows for.
            Message = message ?? throw new ArgumentNullException(nameof(message));
            _vm = vm;
            string objectName = message.GetValueOrDefault("object")?.ToString() ?? string.Empty;

            Dictionary<string, object> fieldData = [];
            // fieldData stays empty when the key is missing or its value is neither of the two
            // handled types.
            if (message.TryGetValue("fieldData", out object? fieldDataObj))
            {
                // fieldData may arrive as a JObject or as a Dictionary<string, object>
                if (fieldDataObj is Newtonsoft.Json.Linq.JObject jObject)
                {
                    foreach (var property in jObject.Properties())
                    {
                        // JObject values are stored as their ToString text, so numbers and
                        // booleans become strings and nested objects become JSON text. Dictionary
                        // values below keep their original types.
                        fieldData[property.Name] = property.Value.ToString();
                    }
                }
                else if (fieldDataObj is Dictionary<string, object> dictionary)
                {
                    foreach (var kvp in dictionary)
                    {
                        fieldData[kvp.Key] = kvp.Value;
                    }
                }
            }
            Params = new MessageParameters
            {
                ObjectName = objectName,
                FieldData = fieldData
            };
        }

        public async Task<Dictionary<string, object>> ExecuteCommand()
        {
            if (string.Equals(Params.ObjectName, "affiliation__v", StringComparison.OrdinalIgnoreCase))
            {
                if (!StakeholderNavigatorUtils.HasProperAffSecurity())
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_NO_ACCESS,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "Unable to access this feature."
                        )
                    ));
                }
                // The record id comes from fieldData["id"], which UpdateAffiliation later skips so
                // the id is never overwritten.
                string? objectId = Params.FieldData.GetValueOrDefault("id")?.ToString();
                if (string.IsNullOrEmpty(objectId))
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            "AFFILIATION_ERROR",
                            MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                            "An error occurred while trying to update the record."
                        )
                    ));
                }

                // Get both affiliations to update
                var currentAff = DataServiceUtils.GetObjectFromId("affiliation__v", objectId) as MAffiliation;
                if (currentAff == null)
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            "AFFILIATION_ERROR",
                            MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                            "An error occurred while trying to update the record."
                        )
                    ));
                }
                // Each affiliation stores its counterpart's id in child_affiliation__v. Without a
                // loadable counterpart, nothing is changed and an error is returned.
                string mirrorId = currentAff.child_affiliation__v;
                var mirrorAff = string.IsNullOrEmpty(mirrorId) ? null :
                    DataServiceUtils.GetObjectFromId("affiliation__v", mirrorId) as MAffiliation;
                if (mirrorAff == null)
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            "AFFILIATION_ERROR",
                            MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                            "An error occurred while trying to update the record."
                        )
                    ));
                }

                // Check for duplicate (same direction that would be created)
                string newFromId = currentAff.from_account__v;
                // The accounts come from the stored record, not from fieldData. The role comes
                // from fieldData when present and otherwise stays the stored role. For example, a
                // stored record from X to Y with role__v "R2" submitted checks for another X-to-Y
                // record with role R2.
                string newToId = currentAff.to_account__v;
                string newRole = Params.FieldData.GetValueOrDefault("role__v")?.ToString() ?? currentAff.role__v;
                // Both the edited record and its mirror are excluded, so they never count as
                // duplicates of themselves. Only the current record's direction is queried.
                if (HasDuplicateAffiliation(newFromId, newToId, newRole, currentAff.id, mirrorId))
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            "AFFILIATION_EXISTS",
                            MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                            "The specified affiliation already exists."
                        )
                    ));
                }

                // Generate field data with swapped accounts for the mirror affiliation
                var mirrorFieldData = GenerateMirrorFieldData(Params.FieldData, newToId, newFromId);

                // Update the affiliations
                var dataSvc = DataServiceFactory.GetInstance("affiliation__v");
                // SelectFields starts empty and collects each key written by the two
                // UpdateAffiliation calls, including the swapped from_account__v and to_account__v
                // of the mirror.
                dataSvc.ObjectName = "affiliation__v";
                dataSvc.SelectFields = new HashSet<string>();
                // Example: fieldData {id: A1, role__v: R2, influence__v: has_influence__v} with
                // stored accounts X to Y sets role R2 on A1. On the mirror it sets from Y, to X,
                // role R2 and influence is_influenced__v.
                UpdateAffiliation(currentAff, Params.FieldData, dataSvc);
                UpdateAffiliation(mirrorAff, mirrorFieldData, dataSvc);

                // Both records go to a single Save call, and a false result returns the generic
                // update error.
                if (!dataSvc.Save(new List<SObject> { currentAff, mirrorAff }))
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            "AFFILIATION_ERROR",
                            MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                            "An error occurred while trying to update the record."
                        )
                    ));
                }

                // Auto-send runs only after a successful save. The returned id is the edited
                // record's id, not the mirror's.
                RealTimeSyncUtils.TriggerAutoSend();
                var result = new Dictionary<string, object>
                {
                    ["success"] = true,
                    ["id"] = objectId,
                    ["errors"] = new List<Dictionary<string, object>>()
                };
                return CreateResponse(result);
            }
            else if (string.Equals(Params.ObjectName, "key_stakeholder__v", StringComparison.OrdinalIgnoreCase))
            {
                if (!StakeholderNavigatorUtils.HasKeyStakeholderEditSecurity())
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_NO_ACCESS,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "Incorrect access to Key Stakeholder"
                        )
                    ));
                }
                string? accountId = Params.FieldData.GetValueOrDefault("accountId")?.ToString();
                // A missing accountId or no modal host returns a bare empty dictionary, without
                // the CreateResponse wrapper.
                if (string.IsNullOrEmpty(accountId) || _vm?.ModalHost == null)
                {
                    return new Dictionary<string, object>();
                }
                var request = new KeyStakeholderModalRequest(KeyStakeholderModalMode.Edit, accountId);
                // Waits for the Edit-mode modal. A null result also returns an empty dictionary;
                // otherwise the modal's ToEnvelope output is wrapped.
                var result = await _vm.ModalHost.ShowAsync(request);
                if (result == null)
                {
                    return new Dictionary<string, object>();
                }
                return CreateResponse(result.ToEnvelope());
            }
            else
            {
                // The error text is built from the object name exactly as received.
                return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(Params.ObjectName
                    + " is not a supported Stakeholder Navigator type"));
            }
        }

        /// <summary>
        /// Every wrapped response echoes the command name, the object name and the normalized
        /// fieldData from the constructor, not the mirror data.
        /// </summary>
        private Dictionary<string, object> CreateResponse(Dictionary<string, object> result)
        {
            return new Dictionary<string, object>
            {
                ["command"] = CommandName,
                ["object"] = Params.ObjectName,
                ["result"] = result,
                ["fieldData"] = Params.FieldData  // Send back the same field data that got submitted
            };
        }

        /// <summary>
        /// Builds a where clause from the given ids and role. It returns true when any non-deleted
        /// affiliation other than the two excluded ids matches from, to and role exactly, using
        /// GetSObjects().Count after Execute as the match count.
        /// </summary>
        private bool HasDuplicateAffiliation(string fromId, string toId, string role, string excludeId, string excludeMirrorId)
        {
            var dataSvc = DataServiceFactory.GetInstance();
            dataSvc.ObjectName = "affiliation__v";
            dataSvc.SelectFields = new HashSet<string> { "id" };
            dataSvc.WhereClause = $"from_account__v = '{EscapeSqlValue(fromId)}' AND to_account__v = '{EscapeSqlValue(toId)}' AND role__v = '{EscapeSqlValue(role)}' AND id != '{EscapeSqlValue(excludeId)}' AND id != '{EscapeSqlValue(excludeMirrorId)}' AND IsDeleted = 'false'";
            dataSvc.Execute(true);
            return dataSvc.GetSObjects().Count > 0;
        }

        /// <summary>
        /// Doubles single quotes so values stay inside their quoted literals: "a'b" becomes "a''b",
        /// and null becomes an empty string.
        /// </summary>
        private static string EscapeSqlValue(string? value)
        {
            return value?.Replace("'", "''") ?? string.Empty;
        }

        /// <summary>
        /// Works on a shallow copy, so the caller's dictionary keeps its values. The copy keeps the
        /// "id" key, which UpdateAffiliation ignores.
        /// </summary>
        private Dictionary<string, object> GenerateMirrorFieldData(Dictionary<string, object> fieldData, string toId, string fromId)
        {
            var mirrorFieldData = new Dictionary<string, object>(fieldData);
            mirrorFieldData["from_account__v"] = toId;
            mirrorFieldData["to_account__v"] = fromId;
            // The swap applies only when influence__v is a string. That holds for JObject input,
            // but for Dictionary input it depends on the value's type.
            if (fieldData.TryGetValue("influence__v", out var fieldInfluence) && fieldInfluence is string strIf)
            {
                // has_influence__v and is_influenced__v are swapped for each other; every other
                // value is copied as it is.
                mirrorFieldData["influence__v"] = strIf switch { "has_influence__v" => "is_influenced__v", "is_influenced__v" => "has_influence__v", _ => strIf };
            }
            return mirrorFieldData;
        }

        /// <summary>
        /// Writes every key except "id" (in any case) onto the record, flags the record as changed
        /// and adds the key to SelectFields. A fieldData holding only "id" leaves the record
        /// unflagged.
        /// </summary>
        private void UpdateAffiliation(MAffiliation affiliation, Dictionary<string, object> fieldData, IDataService dataSvc)
        {
            foreach (var fieldDataEntry in fieldData)
            {
                if (!fieldDataEntry.Key.Equals("id", StringComparison.OrdinalIgnoreCase)) // Never change ID
                {
                    affiliation.SetValue(fieldDataEntry.Key, fieldDataEntry.Value);
                    affiliation.IsChanged_vod = true;
                    dataSvc.SelectFields.Add(fieldDataEntry.Key);
                }
            }
        }
        /// <summary>
        /// May be null. Only the key stakeholder branch reads it, and it does so through a null
        /// check.
        /// </summary>
        private readonly VMStakeholderNavigator _vm;
        /// <summary>
        /// Parsed message values, built once in the constructor. ObjectName is empty when the
        /// message has no "object" key.
        /// </summary>
        private class MessageParameters
        {
            public string ObjectName { get; set; } = string.Empty;
            public Dictionary<string, object> FieldData { get; set; } = [];
        }
        private MessageParameters Params { get; }
    }
}
