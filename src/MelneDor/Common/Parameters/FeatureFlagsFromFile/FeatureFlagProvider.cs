/*
 * Answers whether a feature flag is on. The first query loads the flags from the repo (or starts
 * empty if there is none) and adds defaults for any missing names; later queries read the cached
 * dictionary. An unknown name is logged and treated as off.
 */
using System;
using System.Collections.Generic;
using MelneDor.Common.Wrappers;

#pragma warning disable IDE0017
#pragma warning disable IDE0301
#pragma warning disable IDE0005

namespace MelneDor.Common.Parameters.FeatureFlagsFromFile
{
    public class FeatureFlagProvider : IFeatureFlagProvider
    {
        private Dictionary<FeatureFlagName, bool> _featureFlags;
        private IFeatureFlagRepo _repo;
        private ILogWrapper _logger;
        private IFeatureFlagsDefaultValues _defaultValues;

        private void SetFeatureFlags()
        {
            try
            {
                // With no repo only the defaults apply.
                _featureFlags = _repo == null ? new Dictionary<FeatureFlagName, bool>() : _repo.GetFeatureFlags();
                ApplyDefaultsWhereNeeded();
            }
            catch (Exception ex)
            {
                string methodName = this.GetType().Name + ".SetFeatureFlags()";
                string message = "An error occurred while setting feature flags. " + Environment.NewLine + ex.Message;
                // The error is logged only; _featureFlags is left as it was at the moment of the
                // failure.
                _logger.Error(methodName + " - " + message);
            }
        }

        private void ApplyDefaultsWhereNeeded()
        {
            foreach (KeyValuePair<FeatureFlagName, bool> kvp in _defaultValues.defaults)
            {
                // Values from the file take precedence: if the file sets
                // MultiProductPresentationsJSAPI=false, the default true is not applied.
                if (!_featureFlags.ContainsKey(kvp.Key))
                {
                    _featureFlags.Add(kvp.Key, kvp.Value);
                }
            }
        }

        public bool FeatureIsEnabled(FeatureFlagName featureFlagName)
        {
            if (_featureFlags == null)
            {
                SetFeatureFlags();
            }
            if (_featureFlags.ContainsKey(featureFlagName))
            {
                return _featureFlags[featureFlagName];
            }
            // Any name that is neither in the file nor in the defaults gives false.
            _logger.Error($"Feature Flag {featureFlagName} is not supported");
            return false;
        }

        /// <summary>
        /// Only stores its dependencies; nothing is loaded until the first FeatureIsEnabled call.
        /// </summary>
        public FeatureFlagProvider(IFeatureFlagRepo repo, ILogWrapper logger, IFeatureFlagsDefaultValues defaultValues)
        {
            _repo = repo;
            _logger = logger;
            _defaultValues = defaultValues;
        }
    }
}
