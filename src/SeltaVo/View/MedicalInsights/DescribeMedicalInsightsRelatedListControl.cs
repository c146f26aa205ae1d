using System;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.MedicalInsights
{
	/// <summary>
	/// Related list of medical insights whose columns come from a setting instead of the layout.
	/// </summary>
	internal class DescribeMedicalInsightsRelatedListControl : DescribeRelatedListConfig
	{
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		private string[] configurableMedicalInsightsFields = [];

		public DescribeMedicalInsightsRelatedListControl(DescribePageConfigBase page) : base(page)
		{
			ObjectName = "medical_insight__v";
			var objDescribeObject = _metadataProvider.GetDescribeObjectResult("medical_insight__v");
			Title = objDescribeObject == null ? string.Empty : objDescribeObject.LabelPlural;
		}

		public override void InitializeRelatedlistFromMetadata(DescribeLayoutRelatedObjectSection section)
		{
			PageFields.Clear();

			// Used when the setting is empty or when the catalog has no entry.
			var defaultsettingValue = "date__v, summary__v, account__v,medical_event__v,clinical_trial__v,publication__v";
			var mobileSettingValue = TortenexSettings.GetSetting("medical_insights_columns__v", "tortenex_settings__v");
			var mobileSettingLabel = defaultsettingValue;

			if (!string.IsNullOrEmpty(mobileSettingValue))
			{
				//The mobileSettingValue behaves in one of two ways: the default user setting always begins with "MEDICAL_INSIGHTS_COLUMNS;;",
				//and then we treat it as a message catalog ID. Otherwise, we assume the value was explicitly changed by the user.
				if (mobileSettingValue.Trim().Equals("MEDICAL_INSIGHTS_COLUMNS;;Medical", StringComparison.OrdinalIgnoreCase))
				{
					mobileSettingLabel = MessageManager.getMessageCatalogWithDefault("MEDICAL_INSIGHTS_COLUMNS", "Medical", defaultsettingValue);
				}
				else
				{
					//Assume it's a custom configuration and trust the user input.
					mobileSettingLabel = mobileSettingValue;
				}
			}

			// Split never returns an empty array, so an unusable value gives entries that match no
			// field and the list ends up with no columns, not the defaults.
			configurableMedicalInsightsFields = mobileSettingLabel.Split(',');

			//This is redundant; mobileSettingLabel should have the correct data, but just to be safe
			//we'll fall back to the defaults if we didn't end up with anything.
			if (configurableMedicalInsightsFields.Length == 0)
			{
				configurableMedicalInsightsFields = defaultsettingValue.Split(',');
			}

			var describeMedicalInsights = _metadataProvider.GetDescribeObjectResult("medical_insight__v");
			// With no describe for the object the list stays empty; the column count is not
			// updated.
			if (describeMedicalInsights == null) return;
			
			var describe = new DescribeRelatedListConfig(null);
			describe.ObjectName = "medical_insight__v";
			var count = 0;

			foreach (var item in configurableMedicalInsightsFields)
			{
				// Entries are trimmed before matching, so "account__v, date__v" and
				// "account__v,date__v" select the same fields; entries naming no field are skipped
				// and do not count toward the limit.
				var fieldLabel = describeMedicalInsights.Fields.FirstOrDefault(x => x.Name.Trim() == item.Trim());
				if (fieldLabel != null)
				{
					DescribeFieldConfig viewModelFieldConfig;
					if (fieldLabel.Name == "description__v")
					{
						viewModelFieldConfig = new DescribeMedInsDescFieldControl(fieldLabel, describe, true) { ReadOnly = true };
					}
					else
					{
						viewModelFieldConfig = new DescribeFieldConfig(fieldLabel, describe, true);
					}
					PageFields.Add(viewModelFieldConfig);

					//There are some known catalog issues with too many configurable fields.
					//We'll arbitrarily cut it off at 15 to avoid that issue.
					if (++count == 15) { break; }
				}
			}
			// Equals the number of matched fields, which is at most 15.
			ColumnCount = PageFields.Count;
		}
	}
}
