/*
 * Describes the commercial insight related list: its object name, its plural-label title and its
 * columns. The columns come from the comma-separated setting commercial_insights_columns__v and
 * are matched against the object's metadata fields; duplicate and unknown names are skipped. If
 * nothing matches, the list falls back to name__v, and ColumnCount is set to the number of columns
 * that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.CommercialInsights
{
    internal class DescribeCommercialInsightsRelatedList : DescribeRelatedListConfig
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public DescribeCommercialInsightsRelatedList(DescribePageConfigBase page)
            : base(page)
        {
            ObjectName = "commercial_insight__v";
            
           var describeObject = _metadataProvider.GetDescribeObjectResult("commercial_insight__v", null);

            // If the object metadata cannot be found, the title is an empty string.
            Title = describeObject?.LabelPlural ?? string.Empty;
        }

        public override void InitializeRelatedlistFromMetadata(DescribeLayoutRelatedObjectSection section)
        {
            // The list is cleared first so that initializing again replaces the columns instead of
            // adding to them. If the metadata is missing, the list stays empty and ColumnCount
            // keeps its earlier value.
            PageFields.Clear();

            var describeObject = _metadataProvider.GetDescribeObjectResult("commercial_insight__v", null);
            if (describeObject == null)
            {
                return;
            }

            string columnsSetting = TortenexSettings.GetSetting("commercial_insights_columns__v", "tortenex_settings__v", null);
            if (!String.IsNullOrWhiteSpace(columnsSetting))
            {
                // Names are compared exactly as split, with spaces kept. For example,
                // "name__v,status__v,name__v" adds name__v and then status__v, once each, in that
                // order.
                string[] additionalFields = columnsSetting.Split(',');
                
                HashSet<string> addedFields = new HashSet<string>();
                foreach (var field in additionalFields)
                {
                    // HashSet.Add returns false for a name already seen, so a repeated name is
                    // looked up only once.
                    if (addedFields.Add(field))
                    {
                        var foundField = describeObject.Fields.FirstOrDefault(i => i.Name == field);
                        if (foundField != null)
                        {
                            PageFields.Add(new DescribeFieldConfig(foundField, this, true));
                        }
                    }
                }
            }

            // Ensure at least the name__v field is shown
            if (!PageFields.Any())
            {
                var foundField = describeObject.Fields.FirstOrDefault(i => i.Name == "name__v");

                if (foundField != null)
                {
                    PageFields.Add(new DescribeFieldConfig(foundField, this, true));
                }
            }

            // ColumnCount can be zero when neither the setting nor name__v matched a field.
            ColumnCount = PageFields.Count;
        }
    }
}
