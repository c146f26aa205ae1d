/*
 * Names the known feature flags, answers whether a given flag is enabled, and can be reset; the
 * repository interface returns each flag's enabled state keyed by name.
 */
using System.Collections.Generic;
using SeltaVo.Service;

namespace SeltaVo.FeatureFlags
{
    public enum FeatureFlagName
    {
        SubmitCventMeetingRequest,
        SalesforceFileUpload,
        DynamicAttributesMultiSelectPicklists,
        DisplayLocalDateTime,
        GoOnlineRemoveParameter,
        UnitTest_Feature1,
        UnitTest_Feature2,
        UnitTest_Feature3
    }
    
    public interface IFeatureFlagProvider
    {
        bool FeatureIsEnabled(FeatureFlagName featureFlagName);
        void Reset();
    }

    public interface IFeatureFlagRepo
    {
        Dictionary<FeatureFlagName, bool> GetFeatureFlags();
    }

}
