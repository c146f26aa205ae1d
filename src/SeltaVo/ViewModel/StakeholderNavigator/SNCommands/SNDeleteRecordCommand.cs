/*
 * Handles a Stakeholder Navigator request to delete a record. The constructor picks the id key
 * from the message's object name, and ExecuteCommand sends the request down one of two paths.
 * Affiliations are deleted directly through the data service, together with any linked child
 * affiliation, and then an automatic send is triggered. Key stakeholders are passed to the view
 * model's modal host in Remove mode. Each path checks delete security first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNDeleteRecordCommand : ISNCommand
    {
        /// <summary>
        /// May be null. It is read only for its ModalHost on the key stakeholder path, which
        /// returns an empty dictionary when either is missing.
        /// </summary>
        private readonly VMStakeholderNavigator _vm;

        private MessageParameters Params { get; }

        public string CommandName => "deleteRecord";
        public Dictionary<string, object> Message { get; }

        /// <summary>
        /// A null message throws at once, while missing keys become empty strings. The id key
        /// depends on the object name: "id" for "affiliation__v" in any case, and "accountId" for
        /// every other name. For example, {object: "key_stakeholder__v", accountId: "A1"} gives
        /// IdToDelete "A1".
        /// </summary>
        public SNDeleteRecordCommand(Dictionary<string, object> message, VMStakeholderNavigator vm)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
            _vm = vm;
            var objectName = message.GetValueOrDefault("object")?.ToString() ?? string.Empty;
            Params = new MessageParameters
            {
                ObjectName = objectName,
                IdToDelete = !string.Equals(objectName, "affiliation__v", StringComparison.OrdinalIgnoreCase)
                    ? (message.GetValueOrDefault("accountId")?.ToString() ?? string.Empty)
                    : (message.GetValueOrDefault("id")?.ToString() ?? string.Empty)
            };
        }

        /// <summary>
        /// Names are compared case-insensitively. Any other name, including an empty one, returns a
        /// wrapped error naming that type.
        /// </summary>
        public async Task<Dictionary<string, object>> ExecuteCommand()
        {
            if (string.Equals(Params.ObjectName, "affiliation__v", StringComparison.OrdinalIgnoreCase))
            {
                return await DeleteAffiliation();
            }
            if (string.Equals(Params.ObjectName, "key_stakeholder__v", StringComparison.OrdinalIgnoreCase))
            {
                return await RemoveKeyStakeholder();
            }

            return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(Params.ObjectName + " is not a supported Stakeholder Navigator type"));
        }

        /// <summary>
        /// Without delete security this returns a wrapped access error. A missing id, a missing
        /// modal host or a null modal result returns an empty, unwrapped dictionary rather than an
        /// error; otherwise the modal's envelope is wrapped.
        /// </summary>
        private async Task<Dictionary<string, object>> RemoveKeyStakeholder()
        {
            if (!StakeholderNavigatorUtils.HasKeyStakeholderDeleteSecurity())
            {
                return CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_ACCESS, MessageCatalogConstants.MSG_CAT_COMMON, "Incorrect access to Key Stakeholder")));
            }
            var id = Params.IdToDelete;
            if (string.IsNullOrEmpty(id) || _vm?.ModalHost == null)
            {
                return new Dictionary<string, object>();
            }
            var result = await _vm.ModalHost.ShowAsync(new KeyStakeholderModalRequest(KeyStakeholderModalMode.Remove, id));
            return result == null ? new Dictionary<string, object>() : CreateResponse(result.ToEnvelope());
        }

        /// <summary>
        /// Runs synchronously and returns completed tasks to fit ExecuteCommand's await. A missing
        /// id, an id that doesn't resolve to an MAffiliation, and a failed delete all return the
        /// same catalog error.
        /// </summary>
        private Task<Dictionary<string, object>> DeleteAffiliation()
        {
            if (!StakeholderNavigatorUtils.HasDeleteAffSecurity())
            {
                return Task.FromResult(CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_NO_ACCESS, MessageCatalogConstants.MSG_CAT_COMMON, "Unable to access this feature."))));
            }

            if (string.IsNullOrEmpty(Params.IdToDelete))
            {
                return Task.FromResult(CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(MessageManager.getMessageCatalogWithDefault(
                    "AFFILIATION_ERROR", MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR, "An error occurred while trying to delete the record."))));
            }

            var affiliation = DataServiceUtils.GetObjectFromId("affiliation__v", Params.IdToDelete) as MAffiliation;
            if (affiliation == null)
            {
                return Task.FromResult(CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(MessageManager.getMessageCatalogWithDefault(
                    "AFFILIATION_ERROR", MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR, "An error occurred while trying to delete the record."))));
            }

            var childAffiliationId = affiliation.child_affiliation__v;
            // An empty or unresolvable child id leaves this null, so only the parent is deleted.
            MAffiliation childAffiliation = string.IsNullOrEmpty(childAffiliationId)
                ? null
                : DataServiceUtils.GetObjectFromId("affiliation__v", childAffiliationId) as MAffiliation;

            var dataService = DataServiceFactory.GetInstance("affiliation__v");
            dataService.ObjectName = "affiliation__v";

            var success = dataService.Delete(affiliation);
            if (childAffiliation != null)
            {
                // The compound assignment still calls Delete on the child when the parent delete
                // returned false. Success stays true only if every attempted delete returned true.
                success &= dataService.Delete(childAffiliation);
            }

            if (!success)
            {
                return Task.FromResult(CreateResponse(StakeholderNavigatorUtils.CreateErrorResponse(MessageManager.getMessageCatalogWithDefault(
                    "AFFILIATION_ERROR", MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR, "An error occurred while trying to delete the record."))));
            }

            // Trigger immediate sync
            RealTimeSyncUtils.TriggerAutoSend();

            // Echoes the requested parent id, not the child's, with an empty errors list.
            var response = new Dictionary<string, object>
            {
                { "success", true },
                { "id", Params.IdToDelete },
                { "errors", new List<Dictionary<string, object>>() }
            };

            return Task.FromResult(CreateResponse(response));
        }

        /// <summary>
        /// Wraps a payload under "result" next to the command and object names.
        /// </summary>
        private Dictionary<string, object> CreateResponse(Dictionary<string, object> result)
        {
            return new Dictionary<string, object>
            {
                { "command", CommandName },
                { "object", Params.ObjectName },
                { "result", result }
            };
        }

        /// <summary>
        /// Filled once in the constructor; both values default to empty, never null.
        /// </summary>
        private class MessageParameters
        {
            public string ObjectName { get; set; } = string.Empty;
            public string IdToDelete { get; set; } = string.Empty;
        }
    }
}
