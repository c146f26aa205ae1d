namespace MelneDor.Common.Parameters.FeatureFlagsFromFile
{
    /// <summary>
    /// Flag names used as keys, with two UnitTest entries kept for tests.
    /// </summary>
    public enum FeatureFlagName
    {
        MultiProductPresentationsJSAPI,
        EnhancedSearchTesting,
        UnitTest_Feature1,
        UnitTest_Feature2,
        UnitTest_Feature3,
        RefreshPanelWhenFavoriteStatusChanged
    }

    // Provide method to check if some feature is enabled or disabled
    // Read *Flag State* from IFeatureFlagRepo, or take a default value
    public interface IFeatureFlagProvider
    {
        /// <summary>
        /// Falls back to the default when the repo has no state for the flag.
        /// </summary>
        bool FeatureIsEnabled(FeatureFlagName featureFlagName);
    }
}
