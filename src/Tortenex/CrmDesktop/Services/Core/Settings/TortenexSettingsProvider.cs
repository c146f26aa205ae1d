/*
 * Loads global and profile settings through ITortenexSettingsService. From the global settings it
 * derives an account plan object hierarchy, checked against object metadata. Refresh is also the
 * MustBeInitializedBase initialization step. It runs the loads one at a time under a one-slot
 * semaphore and clears the cached hierarchy, so the next read of AccountPlanObjectHierarchy
 * rebuilds it from the new settings.
 */
using Common.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Universal.Interfaces;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core.Settings
{
    public class TortenexSettingsProvider : MustBeInitializedBase, ITortenexSettingsProvider
    {
        private ITortenexSettingsService TortenexSettingsService;
        private ILogWrapper LogWrapper;
        private IMetadataProvider MetadataProvider;
        /// <summary>
        /// Lets one Refresh run at a time. Overlapping callers wait instead of interleaving the two
        /// loads and the cache reset.
        /// </summary>
        private readonly SemaphoreSlim _refreshSemaphore;

        /// <summary>
        /// If the hierarchy setting has more comma-separated entries than this, the whole setting
        /// is rejected.
        /// </summary>
        private const int MaximumAccountPlanObjectHierarchyLevels = 3;

        public TortenexSettingsProvider(ITortenexSettingsService tortenexSettingsService
            , ILogWrapper logWrapper
            , IMetadataProvider metadataProvider)
        {
            TortenexSettingsService = tortenexSettingsService;
            LogWrapper = logWrapper;
            MetadataProvider = metadataProvider;
            _refreshSemaphore = new(1, 1);
        }

        public MTortenexSettings GlobalTortenexSettings { get; private set; }
        public MTortenexSettings ProfileTortenexSettings { get; private set; }
        /// <summary>
        /// Built on first read and kept until Refresh resets the backing field. An empty result is
        /// non-null, so it is cached too and an invalid setting is not reparsed on each access.
        /// </summary>
        public List<(string, Metadata.SeltaVo.Metadata.VaultObject.Field, string)> AccountPlanObjectHierarchy => _accountPlanObjectHierarchy ??= GetAccountPlanObjectHierarchy(GlobalTortenexSettings?.account_plan_object_hierarchy__v);

        private List<(string ObjectName, Metadata.SeltaVo.Metadata.VaultObject.Field Field, string ReferenceToLabel)> _accountPlanObjectHierarchy = null;

        /// <summary>
        /// Parses the <paramref name="accountPlanObjectHierarchySetting"/>, verifies its validity, and returns the corresponding list of objects.
        /// </summary>
        /// <param name="accountPlanObjectHierarchySetting"></param>
        /// <returns>Returns a <see langword="List&lt;(<see langword="string"/> ObjectName, <see cref="Metadata.SeltaVo.Metadata.VaultObject.Field"/> Field, <see langword="string"/> ReferenceToLabel)&gt;"/> containing the hierarchy from closest to furthest away from <see langword="account_plan__v"/>;
        /// or an empty list if the <paramref name="accountPlanObjectHierarchySetting"/> is empty or invalid</returns>
        protected List<(string ObjectName, Metadata.SeltaVo.Metadata.VaultObject.Field Field, string ReferenceToLabel)> GetAccountPlanObjectHierarchy(string accountPlanObjectHierarchySetting)
        {
            if(accountPlanObjectHierarchySetting.IsNothing())
            {
                return new();
            }

            // Each entry has the form object.relationship. The setting lists the entry nearest
            // account_plan__v first and the action_item__v entry last.
            var hierarchyLevels = accountPlanObjectHierarchySetting.Split(',');
            
            if(hierarchyLevels.Length > MaximumAccountPlanObjectHierarchyLevels)
            {
                return new();
            }

            List<(string ObjectName, Metadata.SeltaVo.Metadata.VaultObject.Field Field, string ReferenceToLabel)> accountPlanObjectHierarchy = new();

            string sourceObjectName = "action_item__v";

            // Reversing the entries makes the walk start at action_item__v. For example,
            // "obj_b.rel_b,action_item__v.rel_a" is checked as action_item__v.rel_a, whose
            // reference must lead to obj_b, and then obj_b.rel_b.
            foreach(var hierarchyLevel in hierarchyLevels.Select(x => x.Trim().Split('.')).Reverse())
            {
                // An entry must split into exactly two parts, and its object must match where the
                // previous step's reference led, so the chain stays unbroken.
                if(hierarchyLevel.Length != 2 || !sourceObjectName.IsSameAs(hierarchyLevel[0]))
                {
                    return new();
                }

                // Matches the entry's relationship part against RelationshipOutboundName with
                // exact, case-sensitive string equality.
                var field = MetadataProvider.GetObjectFields(sourceObjectName).FirstOrDefault(x => x.RelationshipOutboundName == hierarchyLevel[1]);

                if(field == null)
                {
                    return new();
                }

                // The stored label comes from the referenced object's describe result. It is null
                // when no describe result is found.
                accountPlanObjectHierarchy.Add(
                        (
                            hierarchyLevel[0],
                            field,
                            MetadataProvider.GetDescribeObjectResult(field.ReferenceTo, null)?.Label
                        )
                    );

                sourceObjectName = field.ReferenceTo;
            }

            // The last reference must land on account_plan__v. A chain that stops one object short
            // is rejected as a whole.
            if(!"account_plan__v".IsSameAs(sourceObjectName))
            {
                return new();
            }

            // Turns the walk order, which starts at action_item__v, into the documented order from
            // closest to furthest from account_plan__v.
            accountPlanObjectHierarchy.Reverse();

            return accountPlanObjectHierarchy;
        }

        protected override Task<bool> ExecuteInitialization()
        {
            return Refresh();
        }

        public async Task<bool> Refresh()
        {
            await _refreshSemaphore.WaitAsync();
            try
            {
                // If either load throws, the exception is logged, false is returned and the cached
                // hierarchy keeps its earlier value.
                GlobalTortenexSettings = await TortenexSettingsService.LoadGlobalTortenexSettings();
                ProfileTortenexSettings = await TortenexSettingsService.LoadProfileTortenexSettings();

                // Ensures we recalculate this after new settings are loaded.
                _accountPlanObjectHierarchy = null;

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Error(e);
            }
            finally
            {
                // Released in finally so that a failed load does not block later refreshes.
                _refreshSemaphore.Release();
            }

            return false;
        }
    }
}
