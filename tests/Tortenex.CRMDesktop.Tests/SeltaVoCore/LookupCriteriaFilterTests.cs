/*
 * Checks how a lookup field's criteria text becomes a SQLite WHERE fragment, and how such a
 * fragment is spliced into a lookup query. Each filter test calls Filter, which puts a metadata
 * double in the global service locator and builds the filter for product__v on a
 * medical_inquiry__v parent. That double answers from the given criteria string and the Fields
 * set. The test then reads the filter's predicate and its error state. The last test calls the
 * query-merging string extension directly.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.LookupCriteriaFilter;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// A lookup field's criteria VQL (from the metadata) turned into the SQLite filter of the lookup list: the real
    /// analyzer and token-to-predicate converter; the metadata provider (its database is the server's) is a double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class LookupCriteriaFilterTests
    {
        /// <summary>
        /// Only these two names pass DoesFieldExist, so any other field in the criteria, such as
        /// secret__v, makes the filter report an error.
        /// </summary>
        private static readonly HashSet<string> Fields = new() { "status__v", "price__v" };

        // price__v holds more digits than a double keeps exactly, so comparisons on it are cast to DECIMAL.
        private static Field Defn(string name) => name == "price__v"
            ? new Field { Name = name, Type = FieldType.Number, Scale = 2, MaxValue = 999999999999999999m }
            : new Field { Name = name, Type = FieldType.String };

        /// <summary>
        /// With typeLevel false, the type-level criteria lookup returns null, so the filter must
        /// fall back to the field-level lookup, which always returns the same criteria.
        /// </summary>
        private static LookupCriteriaFilter Filter(string criteria, bool typeLevel = true)
        {
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetObjectTypeFieldRelationshipCriteria", a => typeLevel ? criteria : null),
                ("GetObjectField", a => new Field { Name = (string)a[0] }),
                ("GetFieldRelationshipCriteria", a => criteria),
                ("DoesFieldExist", a => Fields.Contains((string)a[1])),
                ("GetFieldDefn", a => Defn((string)a[1]))).Service;
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            // The locator is process-global, and tests in one xUnit collection run one after
            // another, so each test's double stays in place while that test runs.
            ServiceLocator.SetLocatorProvider(() => locator);
            var parent = new SObject { SObjName = "medical_inquiry__v", object_type__v = "ot1" };
            return new LookupCriteriaFilter(parent, "product__v", "product__v", logging: false);
        }

        [Fact]
        public void Turns_the_criteria_into_a_where_fragment()
        {
            var filter = Filter("status__v = 'active__v' AND (price__v > 10)");
            var predicate = filter.GetCriteriaPredicate();

            Assert.False(filter.HasError);
            // Only the numeric field is wrapped in a cast; the string comparison and the
            // parentheses pass through unchanged.
            Assert.Equal("status__v = 'active__v' AND (CAST(price__v as DECIMAL) > 10)", predicate);
        }

        [Fact]
        public void Falls_back_to_the_field_criteria_when_the_type_has_none()
        {
            Assert.Equal("status__v != 'retired__v'", Filter("status__v != 'retired__v'", typeLevel: false).GetCriteriaPredicate());
        }

        [Fact]
        public void An_unknown_field_gives_no_filter_and_an_error()
        {
            var filter = Filter("secret__v = 'x'");
            Assert.Equal(string.Empty, filter.GetCriteriaPredicate());
            Assert.True(filter.HasError);
            Assert.Contains("cannot access field product__v.secret__v", filter.GetErrorMessages());
        }

        [Fact]
        public void The_criteria_join_the_lookup_query_before_its_order_by()
        {
            // With an existing WHERE, both conditions are parenthesised and joined with AND;
            // without one, a WHERE is inserted before ORDER BY.
            Assert.Equal("SELECT id FROM product__v WHERE (a = 1) AND (status__v = 'x') ORDER BY name__v",
                "SELECT id FROM product__v WHERE a = 1 ORDER BY name__v".CombineWhereQueryWithPredicate("status__v = 'x'"));
            Assert.Equal("SELECT id FROM product__v WHERE status__v = 'x' ORDER BY name__v",
                "SELECT id FROM product__v ORDER BY name__v".CombineWhereQueryWithPredicate("status__v = 'x'"));
        }
    }
}
