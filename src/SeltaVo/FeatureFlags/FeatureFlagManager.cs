/*
 * Gives the app one shared, lazily created object that answers whether a flag is on. It hands each
 * check to a provider that reads the local flag file and fills gaps from the built-in defaults.
 * Unit tests can swap in their own provider and later restore the default one. Clear makes the
 * provider forget its loaded flags, so the next check reads them again.
 */
namespace SeltaVo.FeatureFlags
{
    public class FeatureFlagManager
    {
        /// <summary>
        /// Lazy builds the single instance on the first access to Instance, and its default mode
        /// runs the constructor only once across threads.
        /// </summary>
        private static Lazy<FeatureFlagManager> _lazy = new Lazy<FeatureFlagManager>(() => new FeatureFlagManager());

        public static FeatureFlagManager Instance => _lazy.Value;        
        /// <summary>
        /// Flags that the flag file does not mention take these values.
        /// </summary>
        private Dictionary<FeatureFlagName, bool> DefaultFeatureFlags { get; set; } = new Dictionary<FeatureFlagName, bool>()
        {
            { FeatureFlagName.SubmitCventMeetingRequest, true },
            { FeatureFlagName.DynamicAttributesMultiSelectPicklists, true },
            { FeatureFlagName.SalesforceFileUpload, true },
            { FeatureFlagName.DisplayLocalDateTime, true },
            { FeatureFlagName.GoOnlineRemoveParameter, true }
        };
        
        private IFeatureFlagProvider _provider;

        private FeatureFlagManager()
        {
            SetDefaultProvider();
        }
        
        private void SetDefaultProvider()
        {
            IFeatureFlagRepo repo = new LocalFeatureFlagRepo();
            _provider = new FeatureFlagProvider(repo, DefaultFeatureFlags);
        }

        public bool FeatureIsEnabled(FeatureFlagName featureFlagName)
        {
            return _provider.FeatureIsEnabled(featureFlagName);
        }

        /// <summary>
        /// The test provider stays in use until SetProviderBackToDefault_OnlyUsedByUnitTests is
        /// called.
        /// </summary>
        public void SetProvider_OnlyUsedByUnitTests(IFeatureFlagProvider testFeatureFlagProvider)
        {
            _provider = testFeatureFlagProvider;
        }

        public void SetProviderBackToDefault_OnlyUsedByUnitTests()
        {
            // Builds a fresh provider, so flags cached by the old one are not carried over.
            SetDefaultProvider();
        }
        
        /// <summary>
        /// Only drops the provider's cached flags; the next FeatureIsEnabled call loads them again.
        /// </summary>
        public void Clear()
        {
            _provider.Reset();
        }
        
    }
}
