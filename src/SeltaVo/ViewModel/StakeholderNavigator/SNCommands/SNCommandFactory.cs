/*
 * Turns an incoming message into the matching ISNCommand handler by reading its "command" string.
 * It returns null when the key is missing or not a string, when the view model has no Account, or
 * when the name matches no CommandType member. Matching is case-insensitive, so
 * "addAccountToTerritories" selects AddAccountToTerritories. Depending on the command, a handler
 * receives only the message, or also the view model, its Account and AccountPlan, or the metadata
 * provider.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNCommandFactory
    {
        /// <summary>
        /// Member names are the accepted command strings, so renaming a member changes which
        /// command name is recognised.
        /// </summary>
        private enum CommandType
        {
            // Graph Generation commands
            Ping,
            InitGraph,
            ObjectMetadata,
            LoadInitialHierarchy,
            LoadHierarchy,
            LoadParentHierarchy,
            LoadAccountBatch,
            UpdateNumberAccounts,

            // Record edit commands
            DeleteRecord,
            CreateRecord,
            UpdateRecord,

            // Navigation control commands
            Redirect,

            // Add to Territory
            AddAccountToTerritories,

            // Internet Online Status
            HasInternetConnection,

            LoadAccountRelatedObjectFields,

            LoadOutOfHierarchyAccounts,

            LoadAffiliationViewData,

            PerformAccountSearch
        }

        public static ISNCommand? GetSNCommandHandler(Dictionary<string, object> message, VMStakeholderNavigator vm)
        {
            // The Account check applies to every command, including ones such as Ping that never
            // use the account.
            if (!message.TryGetValue("command", out var commandObj) || commandObj is not string commandString || vm.Account == null)
            {
                return null; // Invalid command
            }

            // Enum.TryParse also accepts numeric text, so "0" parses as Ping.
            if (!Enum.TryParse(commandString, true, out CommandType command))
            {
                return null; // Unsupported command
            }

            // Resolved on every valid call, although only InitGraph uses it.
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // Numeric text outside the defined members parses successfully, but no case matches
            // it, so the discard arm returns null.
            return command switch
            {
                CommandType.Ping => new SNPingCommand(message),
                CommandType.InitGraph => new SNInitGraphCommand(message, vm.Account, vm.AccountPlan, metadataProvider),
                CommandType.ObjectMetadata => new SNObjectMetadataCommand(message),
                CommandType.LoadInitialHierarchy => new SNLoadInitialHierarchyCommand(message, vm.Account),
                CommandType.LoadHierarchy => new SNLoadHierarchyCommand(message),
                CommandType.LoadAccountBatch => new SNLoadAccountBatchCommand(message),
                CommandType.LoadParentHierarchy => new SNLoadParentHierarchyCommand(message),
                CommandType.UpdateNumberAccounts => new SNUpdateNumberAccountsCommand(message),
                CommandType.Redirect => new SNRedirectCommand(message),
                CommandType.LoadAffiliationViewData => new SNLoadAffiliationViewDataCommand(message),
                CommandType.LoadOutOfHierarchyAccounts => new SNLoadOutOfHierarchyAccountsCommand(message),
                CommandType.DeleteRecord => new SNDeleteRecordCommand(message, vm),
                CommandType.UpdateRecord => new SNUpdateRecordCommand(message, vm),
                CommandType.CreateRecord => new SNCreateRecordCommand(message, vm),
                CommandType.PerformAccountSearch => new SNPerformAccountSearchCommand(message, vm),
                CommandType.AddAccountToTerritories => new SNAddAccountToTerritoriesCommand(message),
                CommandType.HasInternetConnection => new SNHasInternetConnectionCommand(message),
                CommandType.LoadAccountRelatedObjectFields => new SNLoadAccountRelatedObjectFieldsCommand(message),
                _ => null // Unsupported command
            };
        }
    }
}
