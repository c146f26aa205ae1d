/*
 * Creates Stakeholder Navigator records from a message carrying an object name and field data. For
 * "affiliation__v" it checks security, required fields and duplicates. It then saves a linked
 * pair: the primary record and a mirror with the accounts swapped and the influence direction
 * flipped, each pointing to the other through child_affiliation__v. After a successful save it
 * triggers auto-send. For "key_stakeholder__v" it opens the view model's modal host and returns
 * the modal's envelope. Other names get an error, and most responses are wrapped by
 * CreateResponse.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel.StakeholderNavigator;
using SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNCreateRecordCommand : ISNCommand
    {
        private class MessageParameters
        {
            public string ObjectName { get; set; } = string.Empty;
            public Dictionary<string, object> FieldData { get; set; } = new Dictionary<string, object>();
        }
        private readonly VMStakeholderNavigator _vm;

        private MessageParameters Params { get; }

        public string CommandName => "createRecord";

        public Dictionary<string, object> Message { get; }

        /// <summary>
        /// JObject values are stored as their ToString text, so numbers become strings and nested
        /// objects become JSON text. Dictionary values are copied as they are. Any other type, or a
        /// missing key, leaves the field data empty.
        /// </summary>
        public SNCreateRecordCommand(Dictionary<string, object> message, VMStakeholderNavigator vm)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
            _vm = vm;
            var objectName = message.GetValueOrDefault("object")?.ToString() ?? string.Empty;
            var fieldData = new Dictionary<string, object>();

            // Check if fieldData exists and is a JObject or Dictionary
            if (message.TryGetValue("fieldData", out var fieldDataObj))
            {
                if (fieldDataObj is JObject jObject)
                {
                    foreach (var property in jObject.Properties())
                    {
                        fieldData[property.Name] = property.Value.ToString();
                    }
                }
                else if (fieldDataObj is Dictionary<string, object> dict)
                {
                    foreach (var kvp in dict)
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
            // The comparison ignores case, so "Affiliation__V" also takes this branch.
            if (string.Equals(Params.ObjectName, "affiliation__v", StringComparison.OrdinalIgnoreCase))
            {
                if (!StakeholderNavigatorUtils.HasProperAffSecurity())
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_ACCESS,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Unable to access this feature.")));
                }

                // Extract account IDs from the fieldData
                var fromAccountId = Params.FieldData.GetValueOrDefault("from_account__v")?.ToString();
                var toAccountId = Params.FieldData.GetValueOrDefault("to_account__v")?.ToString();
                var roleValue = Params.FieldData.GetValueOrDefault("role__v")?.ToString();

                // All three values are required, and an empty string counts as missing.
                if (string.IsNullOrEmpty(fromAccountId) || string.IsNullOrEmpty(toAccountId) || string.IsNullOrEmpty(roleValue))
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault("AFFILIATION_ERROR",
                        MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                        "An error occurred while trying to update the record.")));
                }

                // Only the given direction is queried, matching from, to and role exactly.
                if (HasDuplicateAffiliation(fromAccountId, toAccountId, roleValue))
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault("AFFILIATION_EXISTS",
                        MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                        "The specified affiliation already exists.")));
                }
                // Create the primary affiliation
                var primaryAffiliation = new MAffiliation();
                var mirrorAffiliation = new MAffiliation();

                // Both ids are generated before linking, because each record stores the other's id
                // below.
                primaryAffiliation.id = primaryAffiliation.mobile_id__v = MAffiliation.GetNewMobileID();
                mirrorAffiliation.id = mirrorAffiliation.mobile_id__v = MAffiliation.GetNewMobileID();

                primaryAffiliation.child_affiliation__v = mirrorAffiliation.id;
                mirrorAffiliation.child_affiliation__v = primaryAffiliation.id;

                // For example, from A to B with influence has_influence__v gives a mirror from B
                // to A with is_influenced__v. The role is copied unchanged.
                var mirrorFieldData = GenerateMirrorFieldData(Params.FieldData, toAccountId, fromAccountId);

                // SelectFields starts empty here and then collects every field key from both
                // records plus the three flag fields before Save.
                var dataSvc = DataServiceFactory.GetInstance("affiliation__v");
                dataSvc.ObjectName = "affiliation__v";
                dataSvc.SelectFields = new HashSet<string>() { };

                // Population runs before the flags are set, so parent__v and disable_trigger__v
                // assigned below override any same keys in the field data.
                PopulateAffiliation(primaryAffiliation, Params.FieldData, dataSvc);
                PopulateAffiliation(mirrorAffiliation, mirrorFieldData, dataSvc);

                primaryAffiliation.parent__v = true;
                mirrorAffiliation.parent__v = false;

                // Don't trigger the affiliation sync
                primaryAffiliation.disable_trigger__v = true;
                mirrorAffiliation.disable_trigger__v = true;

                dataSvc.SelectFields.Add("parent__v");
                dataSvc.SelectFields.Add("disable_trigger__v");
                dataSvc.SelectFields.Add("child_affiliation__v");


                // Both records go in one Save call. If it fails, an error is returned and
                // auto-send is not triggered.
                if (!dataSvc.Save(new List<SObject> { primaryAffiliation, mirrorAffiliation }, null))
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault("AFFILIATION_ERROR",
                        MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR,
                        "An error occurred while trying to update the record.")));
                }

                RealTimeSyncUtils.TriggerAutoSend();

                // Only the primary affiliation's id is returned to the caller.
                var result = new Dictionary<string, object>
                {
                    ["success"] = true,
                    ["id"] = primaryAffiliation.id,
                    ["errors"] = new List<Dictionary<string, object>>()
                };

                return CreateResponse(result);
            }
            else if (string.Equals(Params.ObjectName, "key_stakeholder__v", StringComparison.OrdinalIgnoreCase))
            {
                if (!StakeholderNavigatorUtils.HasKeyStakeholderAddSecurity())
                {
                    return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(
                        MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_NO_ACCESS,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "Incorrect access to Key Stakeholder")));
                }
                // The account id comes from inside fieldData, not from the top level of the
                // message.
                var accountId = Params.FieldData.GetValueOrDefault("accountId")?.ToString();

                // Returns a bare empty dictionary, not wrapped by CreateResponse.
                if (string.IsNullOrEmpty(accountId) || _vm?.ModalHost == null)
                {
                    return new Dictionary<string, object>();
                }

                var modalResult = await _vm.ModalHost.ShowAsync(
                    new KeyStakeholderModalRequest(KeyStakeholderModalMode.Add, accountId));

                // A null modal result also yields a bare empty dictionary.
                return modalResult is null
                    ? new Dictionary<string, object>()
                    : CreateResponse(modalResult.ToEnvelope());

            }
            // Reached for any other object name, including an empty one.
            return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(Params.ObjectName + " is not a supported Stakeholder Navigator type"));
        }
        /// <summary>
        /// Echoes the parsed field data; for affiliations this is the primary's data, not the
        /// mirror's.
        /// </summary>
        private Dictionary<string, object> CreateResponse(Dictionary<string, object> result)
        {
            return new Dictionary<string, object>
            {
                ["command"] = CommandName,
                ["object"] = Params.ObjectName,
                ["result"] = result,
                ["fieldData"] = Params.FieldData
            };
        }

        /// <summary>
        /// Rows with IsDeleted 'false' are matched, and any returned row counts as a duplicate.
        /// </summary>
        private bool HasDuplicateAffiliation(string fromId, string toId, string role)
        {
            var dataSvc = DataServiceFactory.GetInstance();
            dataSvc.ObjectName = "affiliation__v";
            dataSvc.SelectFields = new HashSet<string>() { "id" };
            dataSvc.WhereClause = $"from_account__v = '{EscapeSqlValue(fromId)}' AND to_account__v = '{EscapeSqlValue(toId)}' AND role__v = '{EscapeSqlValue(role)}' AND IsDeleted = 'false'";

            // Execute query
            dataSvc.Execute(true);
            return dataSvc.GetSObjects().Count > 0; // Return true if a duplicate exists
        }

        /// <summary>
        /// Doubles single quotes; for example, "a'b" becomes "a''b". Null returns null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Shallow-copies the field data and swaps the two account ids. Influence values other than
        /// the two directional ones, and non-string influence values, are left unchanged.
        /// </summary>
        private Dictionary<string, object> GenerateMirrorFieldData(Dictionary<string, object> fieldData, string toId, string fromId)
        {
            var mirrorFieldData = new Dictionary<string, object>(fieldData);
            mirrorFieldData["from_account__v"] = toId;
            mirrorFieldData["to_account__v"] = fromId;

            // Check and update the influence field
            if (fieldData.TryGetValue("influence__v", out var influenceValue) && influenceValue is string influenceString)
            {
                mirrorFieldData["influence__v"] = influenceString switch
                {
                    "has_influence__v" => "is_influenced__v",
                    "is_influenced__v" => "has_influence__v",
                    _ => influenceString
                };
            }

            return mirrorFieldData;
        }

        /// <summary>
        /// Writes each key onto the record and adds it to the data service's shared SelectFields,
        /// then flags the record as new.
        /// </summary>
        private void PopulateAffiliation(MAffiliation affiliation, Dictionary<string, object> fieldData, IDataService dataSvc)
        {
            foreach (var kvp in fieldData)
            {
                affiliation.SetValue(kvp.Key, kvp.Value);
                dataSvc.SelectFields.Add(kvp.Key);
            }
            affiliation.IsNew_vod = true;
        }

    }
}
