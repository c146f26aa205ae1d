using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// An order pricing sub-rule on an inventory monitoring line field: the line's value (typed as
    /// the data service reads it) against the rule's text value, by the field's type.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class PricingRuleSubRuleTests
    {
        [Fact]
        public void A_line_value_matches_the_rule_value_by_the_fields_type()
        {
            var fields = new[]
            {
                new Field { Name = "shelf_count__v", Type = FieldType.Number, MaxValue = 99999 },
                new Field { Name = "big_count__v", Type = FieldType.Number, MaxValue = 999999999999 },
                new Field { Name = "price__v", Type = FieldType.Number, Scale = 2, MaxValue = 99999999.99m },
                new Field { Name = "promo__v", Type = FieldType.Boolean },
                new Field { Name = "displays__v", Type = FieldType.Picklist },
                new Field { Name = "layer__v", Type = FieldType.String },
            };
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetObjectField", a => (string)a[1] == "inventory_monitoring_line__v" ? fields.FirstOrDefault(f => f.Name == (string)a[0]) : null)).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);

            var line = new MInventoryMonitoringLine { layer__v = "top" };
            line.CustomFields["shelf_count__v"] = 5;
            line.CustomFields["big_count__v"] = 5000000000L;
            line.CustomFields["price__v"] = 12.50m;
            line.CustomFields["promo__v"] = true;
            line.CustomFields["displays__v"] = "a;b;c";
            bool Match(string field, string value) =>
                PricingRuleEngine.CheckIMSubRule(new OrderSubRule { inventory_monitoring_line_field__v = field, inventory_monitoring_field_value__v = value }, line);

            Assert.True(Match("shelf_count__v", "5"));
            Assert.False(Match("shelf_count__v", "6"));
            Assert.True(Match("big_count__v", "5000000000"));
            Assert.True(Match("price__v", "12.5"));
            Assert.True(Match("promo__v", "true"));
            Assert.False(Match("promo__v", "false"));
            // Every value the rule names must be among the line's, in any order.
            Assert.True(Match("displays__v", "c;a"));
            Assert.False(Match("displays__v", "a;d"));
            // A rule with no value does not match a line that has values.
            Assert.False(Match("displays__v", null));
            Assert.True(Match("layer__v", "top"));
            Assert.False(Match("layer__v", "Top"));
            // An empty line value matches only an empty rule value; an unknown field or no line never.
            line.CustomFields["displays__v"] = "";
            Assert.True(Match("displays__v", null));
            Assert.False(Match("displays__v", "a"));
            Assert.False(Match("nothing__v", "x"));
            Assert.False(PricingRuleEngine.CheckIMSubRule(new OrderSubRule { inventory_monitoring_line_field__v = "layer__v", inventory_monitoring_field_value__v = "top" }, null));
        }
    }
}
