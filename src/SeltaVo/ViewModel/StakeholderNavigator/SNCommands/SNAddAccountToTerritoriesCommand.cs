/*
 * Handles a request to add one account to some of the current user's territories. The constructor
 * parses the account id and requested territory ids from the message. ExecuteCommand keeps only
 * requested ids that match the user's territories and sends their API names to the global account
 * import service. On success it saves the imported accounts locally and mini-syncs their ids.
 * Every outcome becomes a response dictionary through GetAddToTerrResponse, which always echoes
 * the requested territory ids rather than only the ones that matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel.StakeholderNavigator;
using SeltaVo.Repository;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNAddAccountToTerritoriesCommand : ISNCommand
    {
        /// <summary>
        /// Typed view of the incoming message; init-only, so the values are fixed once the
        /// constructor has parsed them.
        /// </summary>
        private class MessageParameters
        {
            public string AccountId { get; init; } = string.Empty;
            public List<string> TerrIds { get; init; } = [];
        }

        private MessageParameters Params { get; }

        public string CommandName => "addAccountToTerritories";

        public Dictionary<string, object> Message { get; }

        /// <summary>
        /// Only a null message throws. A missing "accountId" becomes an empty string, and a missing
        /// or non-list "terrsToAdd" becomes an empty list, so construction succeeds for any
        /// non-null dictionary.
        /// </summary>
        public SNAddAccountToTerritoriesCommand(Dictionary<string, object> message)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
            Params = new MessageParameters
            {
                AccountId = message.GetValueOrDefault("accountId")?.ToString() ?? string.Empty,
                TerrIds = ConvertToList(message.GetValueOrDefault("terrsToAdd"))
            };
        }

        public async Task<Dictionary<string, object>> ExecuteCommand()
        {
            // Requested ids the user does not hold are dropped silently. For example, a request
            // for ["T1","T9"] from a user holding T1 and T2 yields only T1's ApiName.
            var terrToAssignList = RepoTerritory.GetUserTerritories(false)
                .Where(t => Params.TerrIds.Contains(t.id))
                .Select(t => t.ApiName)
                .ToList();

            // An empty request also lands here: it fails with no error message and no network
            // call.
            if (terrToAssignList.Any() == false)
                return GetAddToTerrResponse(false, Params.TerrIds);

            // ParentAccountIds is empty, so only this account is imported.
            var importRequest = new Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch.GlobalAccountImportRequestDto
            {
                AccountId = Params.AccountId,
                ParentAccountIds = [],
                TerritoryToAdd = terrToAssignList
            };

            try
            {
                // Any exception thrown from here to the end of the try block becomes a "Sync
                // Failed" response.
                var importResult = await ServiceLocator.Current
                                                       .GetInstance<IGlobalAccountImportService>()
                                                       .ImportAccountAsync(importRequest, Tortenex.CrmDesktop.Common.Features.GlobalAccountImportSource.AccountProfile);

                // A null ResponseStatus counts as failure, the same as a status that is not
                // "success" or missing Data.
                if (importResult != null &&
                    (importResult.ResponseStatus?.IsSameAs("success") ?? false) &&
                    importResult?.Data != null)
                {
                    // The imported data is saved locally before syncing, and the ids of the saved
                    // accounts form the sync list.
                    var savedAccounts = ServiceLocator.Current
                                                     .GetInstance<IAccountImportService>()
                                                     .SaveImportedAccounts(importResult.Data);

                    var accountIdsToSync = new List<string>();
                    accountIdsToSync.AddRange(savedAccounts.Select(acc => acc.id));

                    // When the sync returns false, "Sync Failed" is reported even though the local
                    // save has already happened.
                    var syncOk = await SeltaVo.Sync.CommFunc.MiniSync(new()
                    {
                        ["account__v"] = accountIdsToSync
                    });

                    return syncOk
                        ? GetAddToTerrResponse(true, Params.TerrIds)
                        : GetAddToTerrResponse(false, Params.TerrIds,
                        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SYNC_FAILED,
                            MessageCatalogConstants.MSG_CAT_NETWORK, "Sync Failed")
                        );
                }
                else
                {
                    return GetAddToTerrResponse(false, Params.TerrIds,
                        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNABLE_TO_CHECK_ONLINE,
                            MessageCatalogConstants.MSG_CAT_NETWORK, "Unable to check online sources"));
                }
            }
            catch (Exception)
            {
                return GetAddToTerrResponse(false, Params.TerrIds,
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SYNC_FAILED,
                        MessageCatalogConstants.MSG_CAT_NETWORK, "Sync Failed"));
            }
        }

        /// <summary>
        /// Builds {command, data{success, accountId, terrsToAdd, errorMessage}}. errorMessage stays
        /// empty on success and in the no-match case.
        /// </summary>
        private Dictionary<string, object> GetAddToTerrResponse(bool success, List<string> terrsAddedTo, string errorMsg = "")
        {
            var result = new Dictionary<string, object>
            {
                ["command"] = CommandName,
                ["data"] = new Dictionary<string, object>
                {
                    ["success"] = success,
                    ["accountId"] = Params.AccountId,
                    ["terrsToAdd"] = terrsAddedTo,
                    ["errorMessage"] = errorMsg
                }
            };

            return result;
        }

        /// <summary>
        /// Accepts any IEnumerable&lt;object&gt;, including a List&lt;string&gt; through
        /// covariance, and drops nulls and elements whose text is "null". For example, ["T1", null,
        /// "null"] becomes ["T1"]. Any other input yields an empty list.
        /// </summary>
        private List<string> ConvertToList(object obj)
        {
            if (obj is IEnumerable<object> enumerable)
            {
                return enumerable
                    .Where(a => a != null && a.ToString() != "null")
                    .Select(x => x.ToString())
                    .ToList();
            }

            return []; // fallback empty list
        }
    }
}
