/*
 * Tests the territory page's custom filters. TerritoryFeedbackGenericFilters reads the rule's
 * field by key from each row's dictionary, which DictionaryName names as the AlignedData property,
 * and builds an expression that LINQ runs over the rows. VMTerritoryFilterPopup turns the date
 * picked for a field into the stored comparison value. The second test changes the current culture
 * and sets it back in a finally block.
 */
using System.Globalization;
using SeltaVo.Sync.Align;
using SeltaVo.ViewModel.Align;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The territory page's custom filter rules: the value the popup stores for a rule, and the
    /// row filter built from the rules.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class TerritoryFilterTests
    {
        /// <summary>
        /// Only the dictionary property is needed, since the filter is told to look values up under
        /// the property named AlignedData.
        /// </summary>
        public class Row
        {
            public IDictionary<string, object> AlignedData { get; set; }
        }

        private static Row NewRow(int? calls) => new Row { AlignedData = new Dictionary<string, object> { ["calls__c"] = calls } };

        [Fact]
        public void A_rule_whose_value_could_not_be_read_matches_no_row()
        {
            // A number rule on text that is no number keeps a null value.
            var filters = new TerritoryFeedbackGenericFilters<Row> { DictionaryName = "AlignedData" };
            // The null comparison value stands for a rule whose value could not be parsed.
            filters.Add(new TerritoryFilterItem { FieldName = "calls__c", ComparisonOperator = FilterExpressionType.Equal, ComparisonValue = null });

            var rows = new[] { NewRow(3), NewRow(null) };

            // Neither the row holding 3 nor the row holding null passes, so a null rule value does
            // not match a null row value either.
            Assert.Empty(rows.AsQueryable().Where(filters.GetExpression()));
        }

        [Fact]
        public void A_date_rule_reads_the_picked_date_back_in_the_users_culture()
        {
            DispatcherHelper.Initialize(true);
            var culture = CultureInfo.CurrentCulture;
            // en-GB writes the day before the month; with a day below 13, as here, reading the
            // value back with the month first would give a different date.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                var popup = new VMTerritoryFilterPopup();
                popup.FieldPickList.Add(new AlignField { name = "review_date__c", label = "Review date", type = AlignFieldType.Date });
                popup.SelectedFieldPickListIndex = 0;
                // Index 0 selects the only field, a Date field, and the first operator in the
                // list.
                popup.SelectedOperatorPickListIndex = 0;
                popup.DateTimeEntryValue = new DateTime(2024, 3, 5);

                // Adding the filter turns the entered date into the rule's stored comparison
                // value.
                popup.AddCustomFilterCommand.Execute(null);

                Assert.Equal(new DateTime(2024, 3, 5), Assert.Single(popup.CustomFilters).ComparisonValue);
            }
            finally
            {
                // Restores the previous culture, so later tests on this thread do not run under
                // en-GB.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
