/*
 * Builds MCCPTargetGenericFilters on the path MCCPProducts.product_attainment__v with a null
 * decimal? value. It runs their expressions through LINQ over an in-memory query of two targets. A
 * container with only a metadata provider is installed as the global locator first.
 */
using System.Linq.Expressions;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Model.MCCP;
using SeltaVo.ViewModel.MCCP;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The cycle plan target list's filters, built as VMMCCPTargets builds them and run over the
    /// targets as FilterTargetData runs them.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class MCCPTargetFilterTests
    {
        /// <summary>
        /// Each target gets exactly one cycle plan product, so a filter on the collection path is
        /// decided by that single attainment value.
        /// </summary>
        private static VMMCCPTarget Target(decimal? attainment)
        {
            var target = new VMMCCPTarget();
            target.MCCPProducts.Add(new MMCCyclePlanProduct { product_attainment__v = attainment });
            return target;
        }

        [Fact]
        public void An_empty_number_value_filters_a_product_metric_on_having_no_value()
        {
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var empty = Target(null);
            var filled = Target(50m);
            // AsQueryable lets Where take the Expression that GetExpression returns, rather than a
            // compiled delegate.
            var targets = new[] { empty, filled }.AsQueryable();

            // A number filter whose value box is left empty carries a null value of type decimal?.
            var isEmpty = new MCCPTargetGenericFilters<VMMCCPTarget>();
            // The typeof(decimal?) argument types the null, so it is compared as an empty number,
            // not as an untyped null.
            isEmpty.Add("MCCPProducts.product_attainment__v", ExpressionType.Equal, null, typeof(decimal?), 0);
            var isNotEmpty = new MCCPTargetGenericFilters<VMMCCPTarget>();
            isNotEmpty.Add("MCCPProducts.product_attainment__v", ExpressionType.NotEqual, null, typeof(decimal?), 0);

            // Worked example: attainment null passes Equal null and fails NotEqual null, while 50
            // does the reverse. Each filter therefore returns exactly one target.
            Assert.Equal(new[] { empty }, targets.Where(isEmpty.GetExpression()));
            Assert.Equal(new[] { filled }, targets.Where(isNotEmpty.GetExpression()));
        }
    }
}
