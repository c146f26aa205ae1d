/*
 * Tests RelatedListComparer, which orders related-list records by one field, ascending or
 * descending. When a relationship name is given, the comparer uses the referenced record's name
 * instead. A metadata double behind the global ServiceLocator supplies the field definition, so a
 * picklist compares by label. Each record is a call2__v with a rating and, optionally, an account
 * reference.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Controls
{
    /// <summary>
    /// The sort of a related list (RelatedListComparer): the real comparer over real records; the field definitions come
    /// from a metadata double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class RelatedListComparerTests
    {
        /// <summary>
        /// Every GetFieldDefn call returns the given field whatever is asked for, and null means no
        /// definition.
        /// </summary>
        private static void UseMetadata(Field field)
        {
            var metadata = Fake<IMetadataProvider>.Create(("GetFieldDefn", a => field)).Service;
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>
        /// rating__v goes into CustomFields, and a given name goes on a referenced record under
        /// account__vr.
        /// </summary>
        private static SObject Record(string status, string accountName = null)
        {
            var record = new SObject { SObjName = "call2__v" };
            record.CustomFields["rating__v"] = status;
            if (accountName != null)
            {
                record.References["account__vr"] = new SObject { name__v = accountName };
            }
            return record;
        }

        [Fact]
        public void A_picklist_sorts_by_its_label_and_descending_turns_the_order()
        {
            UseMetadata(new Field
            {
                Name = "rating__v",
                Type = FieldType.Picklist,
                PicklistValues = new[] { new PicklistEntry { Name = "a__v", Label = "Zulu" }, new PicklistEntry { Name = "b__v", Label = "Alpha" } }
            });
            SObject a = Record("a__v"), b = Record("b__v");

            // By value a__v precedes b__v, but by label Alpha precedes Zulu, so b comes first
            // ascending and last descending.
            Assert.True(new RelatedListComparer(typeof(SObject), "rating__v", true, null).Compare(b, a) < 0);
            Assert.True(new RelatedListComparer(typeof(SObject), "rating__v", false, null).Compare(b, a) > 0);
        }

        [Fact]
        public void A_reference_sorts_by_the_referenced_name_with_missing_values_first_when_ascending()
        {
            // There is no field definition, so the order comes from the referenced record's name.
            UseMetadata(null);
            var ascending = new RelatedListComparer(typeof(SObject), "account__v", true, "account__vr");
            var descending = new RelatedListComparer(typeof(SObject), "account__v", false, "account__vr");
            SObject anna = Record("a__v", "Anna"), bob = Record("a__v", "Bob"), none = Record("a__v", null);
            // A reference whose name is unset counts as a missing value.
            none.References["account__vr"] = new SObject();

            Assert.True(ascending.Compare(anna, bob) < 0);
            Assert.True(ascending.Compare(none, anna) < 0);
            // Descending also moves missing values to the end.
            Assert.True(descending.Compare(none, anna) > 0);
            // A record without the reference at all cannot be read: the pair counts as equal.
            Assert.Equal(0, ascending.Compare(Record("a__v"), anna));
        }
    }
}
