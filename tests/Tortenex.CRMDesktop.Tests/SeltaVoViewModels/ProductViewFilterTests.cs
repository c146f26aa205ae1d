/*
 * Parses an order product view's filter criteria whose text ends in a space, then runs the
 * resulting filter over two products. The fake metadata knows a single field, the string field
 * name__v of product__v, so the criteria can only be resolved through that pair. The product whose
 * name equals the quoted value must pass and the other must not.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// An order's product view: its filter criteria parsed and run over the order's products.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ProductViewFilterTests
    {
        [Fact]
        public void Criteria_ending_in_a_space_filter_like_the_same_criteria_without_it()
        {
            DispatcherHelper.Initialize(true);
            var name = new Field { Name = "name__v", Type = FieldType.String };
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetObjectField", a => (string)a[0] == "name__v" && (string)a[1] == "product__v" ? name : null)).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);

            // The only extra character is the space after the closing parenthesis; the test
            // expects it to make no difference to validity or filtering.
            var view = new OrderProductView(new MProductView { id = "PV-TRAILING-SPACE", filter_criteria__v = "(product__v.name__v = 'Alpha') " });

            Assert.True(view.IsValid);
            // The expression is rebuilt after the validity check and before any product is run
            // through it.
            view.RebuildFilterExpression();
            Assert.True(view.RunFilter(new OrderProduct { Product = new MProduct { name__v = "Alpha" } }));
            // Only the name differs between the two products, so this shows the comparison is made
            // on name__v.
            Assert.False(view.RunFilter(new OrderProduct { Product = new MProduct { name__v = "Beta" } }));
        }
    }
}
