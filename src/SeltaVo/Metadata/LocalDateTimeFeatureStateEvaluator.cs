/*
 * Decides whether local date-time display is on. The DisplayLocalDateTime feature flag must be
 * enabled, and every listed medical_event__v field must be found in metadata and be editable.
 */
using SeltaVo.FeatureFlags;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Metadata
{
    public class LocalDateTimeFeatureStateEvaluator
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public bool FeatureIsEnabled()
        {
            // The flag is checked first, so field metadata is only queried when the flag is on.
            if (!FeatureFlagIsEnabled())
            {
                return false;
            }

            if (!HasFlsOnRequiredMedicalEventFields())
            {
                return false;
            }

            return true;
        }

        private bool FeatureFlagIsEnabled()
        {
            return FeatureFlagManager.Instance.FeatureIsEnabled(FeatureFlagName.DisplayLocalDateTime);
        }

        private bool HasFlsOnRequiredMedicalEventFields()
        {
            List<string> requiredFields = GetNamesOfMedicalEventFieldsThatRequireFls();

            return HasFlsOnFields("medical_event__v", requiredFields);
        }

        private bool HasFlsOnFields(string sobjectName, List<string> fieldNames)
        {
            foreach (var fieldName in fieldNames)
            {
                Field objectField = _metadataProvider.GetObjectField(fieldName, sobjectName, true);
                // A missing field counts the same as a read-only one. The first such field ends
                // the loop with false, and an empty name list would give true.
                if (objectField == null || !(objectField.Editable))
                {
                    return false;
                }
            }
            return true;
        }

        private List<string> GetNamesOfMedicalEventFieldsThatRequireFls()
        {
            return new List<string>()
                {
                    "start_date__v",
                    "end_date__v",
                    "start_time_local__v",
                    "end_time_local__v",
                    "start_time__v",
                    "end_time__v",
                };
        }
    }
}
