using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.GenericFilters;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// Filter criteria values split on ",," and are typed by the field: currency numbers in
    /// brackets are negative, text that is no number stays an empty slot, NULL is a marker.
    /// </summary>
    public class FilterValueTests
    {
        [Fact]
        public void Currency_values_split_and_bracketed_amounts_turn_negative()
        {
            var currency = new Field { Name = "amount__v", Type = FieldType.Number, SubType = "Currency" };

            var values = CollectionFilterUtils.ConvertComparisonValue("3,,(4.5),,abc", currency);

            Assert.Equal(new object[] { 3m, -4.5m, null }, values);
        }

        [Fact]
        public void Plain_numbers_keep_brackets_as_text_and_null_is_a_marker()
        {
            var number = new Field { Name = "count__v", Type = FieldType.Number };

            Assert.Equal(new object[] { null, 1200.5m }, CollectionFilterUtils.ConvertComparisonValue("(4),,1,200.50", number));
            Assert.Equal(new object[] { "NULL" }, CollectionFilterUtils.ConvertComparisonValue(" null ", number));
            Assert.Null(CollectionFilterUtils.ConvertComparisonValue("", number));
        }
    }
}
