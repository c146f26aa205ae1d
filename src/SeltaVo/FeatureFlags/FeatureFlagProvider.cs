using SeltaVo.Service;

namespace SeltaVo.FeatureFlags {
	/// <summary>
	/// Merges repo flags over the defaults, caching them until Reset is called.
	/// </summary>
	public class FeatureFlagProvider : IFeatureFlagProvider
    {
        private Dictionary<FeatureFlagName, bool> _featureFlags;
        private Dictionary<FeatureFlagName, bool> _defaultFeatureFlags;
        private IFeatureFlagRepo _repo;

        public FeatureFlagProvider(IFeatureFlagRepo repo, Dictionary<FeatureFlagName, bool> defaultFeatureFlags)
		{
            _repo = repo;
            _defaultFeatureFlags = defaultFeatureFlags ?? new Dictionary<FeatureFlagName, bool>();
		}

        private void SetFeatureFlags()
        {
            // Get feature flags from repo - a "null" will be treated as default, and we assume every flag will exist in the default collection
            try
            {
                if (_repo == null)
                {
                    _featureFlags = new Dictionary<FeatureFlagName, bool>();
                }
                else
                {
                    // The repo's dictionary is used directly and then has defaults added to it.
                    _featureFlags = _repo.GetFeatureFlags();
                }

                ApplyDefaultsWhereNeeded();
            }
            catch (Exception ex)
            {
                string action = this.GetType().Name + ".SetFeatureFlags()";
                string msg = "An error occurred while setting feature flags. " + Environment.NewLine + ex.Message;
                ActivityLog.updateActionLog(action, "N/A", msg);
            }
        }

        private void ApplyDefaultsWhereNeeded()
        {
            // This adds any flags that were not found in the "repo" - they are stuck with the default
            foreach (var vkp in _defaultFeatureFlags)
            {
                if (!_featureFlags.ContainsKey(vkp.Key))
                {
                    _featureFlags.Add(vkp.Key, vkp.Value);
                }
            }
        }
        
		public bool FeatureIsEnabled(FeatureFlagName featureFlagName)
		{
            // Lazy load dictionary only when it is needed
            if (_featureFlags == null)
            {
                SetFeatureFlags();
            }

            // An unknown flag is reported as disabled, not as an error.
            return _featureFlags.ContainsKey(featureFlagName) && _featureFlags[featureFlagName];
		}

        public void Reset()
        {
            _featureFlags = null;
        }
    }
}
