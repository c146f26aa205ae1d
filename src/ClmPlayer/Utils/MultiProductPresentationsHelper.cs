/*
 * Chooses which target presentation a key message should jump to when several presentations are
 * candidates. Candidates are first narrowed to those whose Status equals the source key message's,
 * and a single survivor is returned directly. With several survivors and the multi-product feature
 * flag on, a product match decides. Failing that, the choice is logged and, in testing mode, also
 * shown in a dialog. The flag is read from IFeatureFlagProvider on first use and cached for the
 * helper's lifetime.
 */
using ClmPlayer.Metadata;
using Microsoft.UI.Xaml;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Parameters.FeatureFlagsFromFile;
using MelneDor.Common.Wrappers;

namespace ClmPlayer.Utils
{
    public class MultiProductPresentationsHelper : IMultiProductPresentationsHelper
    {
        public MultiProductPresentationsHelper(ILogWrapper logger, IFeatureFlagProvider featureFlags, IDialogService dialogService)
        {
            _logger = logger;
            _featureFlags = featureFlags;
            _dialogService = dialogService;
            // Testing dialogs stay off until IsClmTestingFeaturesEnabled is set.
            _isClmTestingFeaturesEnabled = false;
        }

        /// <summary>
        /// Null until Enabled is first read. After that the flag value is kept, and later flag
        /// changes are not seen.
        /// </summary>
        private bool? _enabled;

        private bool Enabled
        {
            get
            {
                if (!_enabled.HasValue)
                {
                    _enabled = _featureFlags.FeatureIsEnabled(FeatureFlagName.MultiProductPresentationsJSAPI);
                }

                return _enabled.Value;
            }
        }


        private ILogWrapper _logger;
        private IFeatureFlagProvider _featureFlags;
        private IDialogService _dialogService;
        private bool _isClmTestingFeaturesEnabled;

        #region Translation


        public LogicalPresentation SelectOne(LogicalKeyMessage sourceKeyMessage, IEnumerable<LogicalPresentation> targetPresentations, XamlRoot root, bool isPresentationIdValid)
        {
            if (targetPresentations == null || targetPresentations.Count() == 0)
            {
                return null;
            }

            // A null status matches only a null status; otherwise Status.Equals decides. The query
            // is lazy and runs again on each Count below.
            var relevantTargets = targetPresentations.Where(p => (sourceKeyMessage.Status == null && p.Status == null) || (sourceKeyMessage.Status != null && sourceKeyMessage.Status.Equals(p.Status)));

            if (sourceKeyMessage != null && relevantTargets != null && relevantTargets.Count() > 0)
            {
                if (relevantTargets.Count() == 1)
                {
                    // Only one relevant presentation, and no need to check the multi-product flag or anything else
                    return relevantTargets.FirstOrDefault();
                }
                else
                {
                    // With the flag off and several matches, control falls through to the final
                    // return. It also lands there when no candidate shares the source status. That
                    // return takes the first of all targets in the order given, unfiltered and
                    // unsorted.
                    if (Enabled)
                    {
                        var sourceProductId = sourceKeyMessage.GetProductIds()?.FirstOrDefault();
                        var sourceProductName = sourceKeyMessage.GetProductNames()?.FirstOrDefault();
                        var sourceDetailGroup = sourceKeyMessage.DetailGroup;
                        var sourceDetailGroupName = sourceKeyMessage.DetailGroupName;

                        // First try to find a relevant target with a matching product ID.
                        // MatchesProduct checks the source DetailGroup, so no need to use it as a targeting criteria on its own
                        if (!string.IsNullOrWhiteSpace(sourceProductId))
                        {
                            var matchingProductTargets = relevantTargets.Where(pres => pres.MatchesProduct(sourceProductId, sourceDetailGroup));

                            if (matchingProductTargets.Count() > 0) 
                            {
                                // Several product matches are resolved to the lowest Id by
                                // FirstOrDefaultSorted, so the result does not depend on input
                                // order.
                                return matchingProductTargets.FirstOrDefaultSorted();
                            }
                        }

                        // If we have no product ID to match on, fallback on the relevant presentations and log it.
                        var targetPresentation = relevantTargets.FirstOrDefault();
                        // The message names the presentation by PresentationId or VaultExternalId,
                        // depending on isPresentationIdValid. It prefers product and detail group
                        // names and falls back to their ids when a name is blank.
                        var errorStr = string.Format(
                        MessageManager.GetMessageWithDefault(ConstantsClm.MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND, "CLM target Presentation '{0}' where Product='{1}' and DetailGroup='{2}' was not found"),
                            isPresentationIdValid ? targetPresentation.PresentationId : targetPresentation.VaultExternalId,
                            string.IsNullOrWhiteSpace(sourceProductName) ? sourceProductId : sourceProductName,
                            string.IsNullOrWhiteSpace(sourceDetailGroupName) ? sourceDetailGroup : sourceDetailGroupName
                        );

                        _logger.Error(errorStr, false);

                        if (IsClmTestingFeaturesEnabled)
                        {                            
                            // The dialog task is not awaited, so selection returns without waiting
                            // for the user.
                            _dialogService.ShowDialogAsync(new Tortenex.CrmDesktop.Common.Models.Core.UserPromptInfo(MessageManager.GetMessageWithDefault(ConstantsClm.MSG_Error, "Error"), errorStr, MessageManager.GetMessageWithDefault(ConstantsClm.MSG_Ok, "OK")), root);
                        }
                        
                        return relevantTargets.FirstOrDefaultSorted();
                    }
                }
            }
            return targetPresentations.FirstOrDefault();
        }


        #endregion

        /// <summary>
        /// Settable at runtime. It only controls whether the fallback error is shown in a dialog as
        /// well as logged.
        /// </summary>
        public bool IsClmTestingFeaturesEnabled { get => _isClmTestingFeaturesEnabled; set => _isClmTestingFeaturesEnabled = value; }
    }
}
