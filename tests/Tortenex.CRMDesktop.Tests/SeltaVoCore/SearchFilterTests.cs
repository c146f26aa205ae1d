/*
 * Checks the answer type a search filter expects for a dotted field path. Each segment is resolved
 * against the described objects. The metadata double answers both object descriptions and single
 * field definitions from the Objects table, and it is installed as the global locator before the
 * helpers are created. A reference field leads on to its target object, and the type of the last
 * field decides the answer.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Validation.SearchFilter;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The answer type a lookup search filter expects for a field path: the real helper walking
    /// reference fields through the object descriptions (the server's metadata, a double).
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SearchFilterTests
    {
        /// <summary>
        /// Only account__v and user__sys are described; both doubles return null for any other
        /// object name. parent_account__v points back to account__v, so paths can chain through it.
        /// </summary>
        private static readonly Dictionary<string, Field[]> Objects = new()
        {
            ["account__v"] = new[]
            {
                new Field { Name = "name__v", Type = FieldType.String },
                new Field { Name = "parent_account__v", Type = FieldType.Object, ReferenceTo = "account__v" },
                new Field { Name = "do_not_call__v", Type = FieldType.Boolean },
                new Field { Name = "rank__v", Type = FieldType.Number },
                new Field { Name = "birth_date__v", Type = FieldType.Date },
                new Field { Name = "specialty__v", Type = FieldType.Picklist },
            },
            ["user__sys"] = new[] { new Field { Name = "email__sys", Type = FieldType.String } },
        };

        [Fact]
        public void The_expected_type_follows_reference_fields_to_the_last_field_of_the_path()
        {
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => Objects.TryGetValue((string)a[0], out var fields) ? new DescribeObjectResult { Name = (string)a[0], Fields = fields } : null),
                ("GetFieldDefn", a => Objects.TryGetValue((string)a[0], out var fields) ? fields.FirstOrDefault(f => f.Name == (string)a[1]) : null)).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var helpers = new SearchFilterHelpers();

            Assert.Equal(ExpectedResultType.Boolean, helpers.GetExpectedType("call2__v", "account__v.do_not_call__v"));
            Assert.Equal(ExpectedResultType.Numerical, helpers.GetExpectedType("call2__v", "account__v.rank__v"));
            Assert.Equal(ExpectedResultType.Date, helpers.GetExpectedType("call2__v", "account__v.birth_date__v"));
            Assert.Equal(ExpectedResultType.PickList, helpers.GetExpectedType("call2__v", "account__v.specialty__v"));
            // parent_account__v resolves to account__v again, whose name__v is a string.
            Assert.Equal(ExpectedResultType.String, helpers.GetExpectedType("call2__v", "account__v.parent_account__v.name__v"));
            Assert.Equal(ExpectedResultType.String, helpers.GetExpectedType("call2__v", "@User.email__sys"));
            // Only a reference field leads on; a path through any other field, or an unknown one, is invalid.
            Assert.Equal(ExpectedResultType.Invalid, helpers.GetExpectedType("call2__v", "account__v.name__v.name__v"));
            Assert.Equal(ExpectedResultType.Invalid, helpers.GetExpectedType("call2__v", "account__v.nothing__v"));
            // Profile.Name gives String although neither Profile nor Name is described, unlike the
            // unknown field just above it.
            Assert.Equal(ExpectedResultType.String, helpers.GetExpectedType("call2__v", "Profile.Name"));
        }
    }
}
