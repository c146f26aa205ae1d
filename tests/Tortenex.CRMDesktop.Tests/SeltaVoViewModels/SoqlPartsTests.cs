/*
 * Turns a stored SOQL query into the WHERE clause of a local query through SoqlParts. UseMetadata
 * registers a fake metadata provider that resolves fields from the ones a test passes, together
 * with a fake database connection provider, and installs them as the global locator. One test
 * checks how a date-time literal is written; the other checks a territory bind variable and an
 * includes list when no view is given.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// A view's stored SOQL turned into the WHERE clause of a local query.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SoqlPartsTests
    {
        /// <summary>
        /// GetObjectFields always answers an empty array, and GetObjectField matches on the field
        /// name alone, ignoring the object argument; when no fields are passed every lookup returns
        /// null.
        /// </summary>
        private static void UseMetadata(params Field[] callFields)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create(
                ("GetObjectFields", a => Array.Empty<Field>()),
                ("GetObjectField", a => callFields.FirstOrDefault(f => f.Name == (string)a[0]))).Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<IDbConnectionProvider>.Create().Service).As<IDbConnectionProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        [Fact]
        public void A_datetime_literal_is_quoted_whole()
        {
            UseMetadata(new Field { Name = "call_datetime__v", Type = FieldType.DateTime });

            // The literal is unquoted in the SOQL; the field's DateTime type is what lets it be
            // treated as one value.
            var parts = new SoqlParts("SELECT name__v FROM call2__v WHERE call_datetime__v > 2024-01-05T10:00:00Z", null);

            // Both sides are wrapped in datetime(), and the literal, time and zone included, is
            // quoted as a single string; the clause ends with a space.
            Assert.Equal("datetime(call_datetime__v) > datetime('2024-01-05T10:00:00Z') ", parts.WhereClause);
        }

        [Fact]
        public void Without_a_view_the_territory_filter_matches_all_and_listed_values_lose_their_spaces()
        {
            UseMetadata();
            var parts = new SoqlParts("SELECT name__v FROM call2__v WHERE territory__v In (:territory__v) AND topics__v includes ('a', 'b')", null);

            // Passing no view leaves the territory bind variable without values.
            var where = parts.GetDataService(null).WhereClause;

            // The unfilled territory list becomes a LIKE on '%', which matches every row, and each
            // includes value becomes an equality or a prefix match, joined by OR, with the space
            // after the comma gone.
            Assert.StartsWith("territory__v Like ('%') AND (topics__v = 'a' OR", where);
            Assert.Contains("topics__v = 'b' OR topics__v LIKE 'b;%'", where);
        }
    }
}
