using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// Rules the records keep themselves: the order account plans are listed in, and the change
    /// log of a product rating. The metadata (not built yet) is a test double that knows no field.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ModelRulesTests
    {
        public ModelRulesTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);
        }

        [Fact]
        public void Account_plans_list_named_ones_first_whatever_order_they_come_in()
        {
            var plans = new List<MAccountPlan> { new MAccountPlan { name__v = "Growth" }, new MAccountPlan { name__v = "" } };
            plans.Sort();
            Assert.Equal(new[] { "Growth", "" }, plans.Select(p => p.name__v));

            plans.Reverse();
            plans.Sort();
            Assert.Equal(new[] { "Growth", "" }, plans.Select(p => p.name__v));
        }

        [Fact]
        public void A_cleared_rating_is_logged_with_its_first_value()
        {
            var metrics = new MProductMetrics();
            metrics.AddModifiedField("segment__c", "A", "B");
            metrics.AddModifiedField("segment__c", "B", null);

            Assert.Equal(Tuple.Create("segment__c", "A", (string)null), Assert.Single(metrics.ModifiedFields));
        }
    }
}
