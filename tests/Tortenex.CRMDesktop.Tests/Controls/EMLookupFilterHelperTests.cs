/*
 * Tests EMLookupFilterHelper.GetPredicate, which builds a where-clause for a lookup from the
 * object name, the field name and the current record. Each test installs a metadata double behind
 * the global ServiceLocator. Its DoesFieldExist answers from a set of "object.field" names, and
 * its GetObjectTypeIdByApi answers only for em_catalog__v. The cases show a rule's predicate,
 * "FALSE" when the rule's field or value is missing, and "TRUE" for a field without a rule.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.View.Controls.GenericView.Lookup.EM;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Controls
{
    /// <summary>
    /// The extra where-clause of the event-management lookups (EMLookupFilterHelper.GetPredicate): the real helper;
    /// the metadata provider (its tables are the server's) is a double that knows the given fields and object types.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class EMLookupFilterHelperTests
    {
        /// <summary>
        /// Each call replaces the global locator, so one test can switch metadata partway through.
        /// The collection keeps these tests from running in parallel with others that set the
        /// locator.
        /// </summary>
        private static void UseMetadata(ISet<string> existingFields, string catalogTypeId = null)
        {
            // Members are matched by name, and a[0] and a[1] are the call's arguments, joined as
            // "object.field".
            var metadata = Fake<IMetadataProvider>.Create(
                ("DoesFieldExist", a => existingFields.Contains((string)a[0] + "." + (string)a[1])),
                ("GetObjectTypeIdByApi", a => (string)a[1] == "em_catalog__v" ? catalogTypeId : null)).Service;
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        [Fact]
        public void Event_venue_lookup_offers_eligible_venues_when_the_status_field_exists()
        {
            UseMetadata(new HashSet<string> { "em_venue__v.em_venue_status__v" });
            // The status field exists, so venues are limited to the eligible status.
            Assert.Equal("em_venue_status__v = 'eligible__v'", EMLookupFilterHelper.GetPredicate("em_event__v", "venue__v", new SObject()));

            UseMetadata(new HashSet<string>());
            // Without that field the lookup offers nothing.
            Assert.Equal("FALSE", EMLookupFilterHelper.GetPredicate("em_event__v", "venue__v", new SObject()));
        }

        [Fact]
        public void An_object_and_field_without_a_rule_leave_the_lookup_unrestricted()
        {
            UseMetadata(new HashSet<string>());
            Assert.Equal("TRUE", EMLookupFilterHelper.GetPredicate("em_event__v", "name__v", new SObject()));
        }

        [Fact]
        public void Child_account_lookup_of_an_attendee_quotes_the_account_id()
        {
            UseMetadata(new HashSet<string> { "child_account__v.child_account__v", "child_account__v.parent_account__v" });
            // The apostrophe in the id checks quoting: a single quote is doubled inside the SQL
            // literal.
            var attendee = new MEMAttendee { account__v = "a'1" };

            Assert.Equal("child_account__v = 'a''1' AND parent_account__v IN (SELECT id FROM account__v)",
                EMLookupFilterHelper.GetPredicate("em_attendee__v", "child_account__v", attendee));
            // An attendee without an account leaves no id to filter on, which gives FALSE.
            Assert.Equal("FALSE", EMLookupFilterHelper.GetPredicate("em_attendee__v", "child_account__v", new MEMAttendee()));
        }

        [Fact]
        public void Event_topic_lookup_needs_the_catalog_object_type()
        {
            // The catalog object type id is quoted the same way; without a type id the topic
            // lookup offers nothing.
            UseMetadata(new HashSet<string> { "em_catalog__v.object_type__v" }, catalogTypeId: "ot'7");
            Assert.Equal("object_type__v = 'ot''7'", EMLookupFilterHelper.GetPredicate("em_event__v", "topic__v", new SObject()));

            UseMetadata(new HashSet<string> { "em_catalog__v.object_type__v" });
            Assert.Equal("FALSE", EMLookupFilterHelper.GetPredicate("em_event__v", "topic__v", new SObject()));
        }
    }
}
