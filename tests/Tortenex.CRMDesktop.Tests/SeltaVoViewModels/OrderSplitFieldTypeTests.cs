/*
 * Builds an order view model with delivery dates, puts fake services into the process-wide service
 * locator through an Autofac container, and builds a VMSplitHeader over the order to inspect the
 * split entries it makes. The first test checks how the editable split types its date, wholesaler
 * and quantity fields, and that the date field reports a delivery error set after the split was
 * built. The second test gives the page a billing and shipping section, adds a ship address to a
 * live header and checks that the two entries keep indices 0 and 1. Each test sets the global
 * locator provider itself, and the class joins ServiceLocatorCollection, so xUnit does not run it
 * in parallel with the other tests that replace the provider.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.NewSplitHeader;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// An editable order's delivery split, built as the order page builds it (VMSplitHeader over the
    /// order's delivery dates): the date field is typed as the date picker and the wholesaler as the
    /// combo box, the two types NewSplitFieldTemplateSelector and the field's date-error check read.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class OrderSplitFieldTypeTests
    {
        [Fact]
        public void An_editable_split_types_its_date_and_wholesaler_fields_as_the_selector_reads_them_and_the_date_takes_the_date_error()
        {
            // Initializes the dispatcher helper before any view model is created; every test in
            // this class does this first.
            DispatcherHelper.Initialize(true);
            // GetFieldDefn answers with a Field whose name and label are the call's second
            // argument, so each field key the split asks for comes back as a field named after
            // that key; a null argument gives a null name.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetFieldDefn", a => new Field { Name = a[1]?.ToString(), Label = a[1]?.ToString() })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<INavigationService>.Create().Service).As<INavigationService>();
            builder.RegisterInstance(Fake<IAuthProvider>.Create().Service).As<IAuthProvider>();
            builder.RegisterInstance(Fake<IMetadataDbService>.Create().Service).As<IMetadataDbService>();
            var locator = new AutofacServiceLocator(builder.Build());
            // The provider is global, so the container built here serves every locator lookup
            // until another test replaces it.
            ServiceLocator.SetLocatorProvider(() => locator);

            var page = new DescribeOrderPageConfig("order__v", "standard__v", null, false);
            // These three flags make the split show fields that the assertions below find as Date,
            // WholeSaler and DeliveryQuantity.
            page.NewSplitFieldFlags.AddRange(new[] { "delivery_date__v", "delivery_wholesaler__v", "delivery_total_quantity__v" });
            var order = new VMOrder { DescrPageControl = page };
            var delivery = new DeliveryDate();
            order.DeliveryDates.Add(delivery);

            // One delivery date goes in, so exactly one split entry is expected; Assert.Single
            // fails on any other count and returns that entry.
            var split = Assert.Single(new VMSplitHeader(order, false).Dates);

            var date = split.Fields.Single(f => f.FieldName == "Date");
            // In an editable split only the date and the wholesaler can be edited, by a date
            // picker and a combo box; the quantity is shown as read-only text.
            Assert.Equal(SplitFieldType.DatePicker, date.SplitFieldType);
            Assert.Equal(SplitFieldType.ComboBox, split.Fields.Single(f => f.FieldName == "WholeSaler").SplitFieldType);
            Assert.Equal(SplitFieldType.ReadOnlyText, split.Fields.Single(f => f.FieldName == "DeliveryQuantity").SplitFieldType);

            // The error is set on the model after the split exists, and the test expects the date
            // field to report it at once while the wholesaler field stays without one.
            delivery.ErrorDate = "Too early";
            Assert.Equal("Too early", date.ErrorText);
            Assert.Null(split.Fields.Single(f => f.FieldName == "WholeSaler").ErrorText);
        }

        [Fact]
        public void Delivery_entries_rebuilt_after_a_ship_address_change_keep_their_positions()
        {
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            // This metadata fake answers no calls, unlike the first test's, because only the
            // delivery date flag is set here.
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<INavigationService>.Create().Service).As<INavigationService>();
            builder.RegisterInstance(Fake<IAuthProvider>.Create().Service).As<IAuthProvider>();
            builder.RegisterInstance(Fake<IMetadataDbService>.Create().Service).As<IMetadataDbService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);

            var page = new DescribeOrderPageConfig("order__v", "standard__v", null, false);
            page.NewSplitFieldFlags.Add("delivery_date__v");
            var addressSection = new DescribeLayoutControlSection();
            // A section signalling billing and shipping fields is the case in which the test
            // expects a ship address change to rebuild the delivery entries.
            addressSection.SectionSignals.Add(new DescribeLayoutSectionSignal(SectionSignalType.Billing_Shipping_Fields, true));
            page.VSections.Add(new DescribeSectionConfig { DescrSection = addressSection });
            var order = new VMOrder { DescrPageControl = page };
            order.DeliveryDates.Add(new DeliveryDate());
            order.DeliveryDates.Add(new DeliveryDate());
            // The header is built before the address is added, so the change reaches a header that
            // already holds two entries.
            var header = new VMSplitHeader(order, false);

            order.ShipAddresses.Add(new MAddress { id = "address1" });

            // Each entry's index names its quantity slot, which deleting an earlier date moves.
            Assert.Equal(new[] { 0, 1 }, header.Dates.Select(d => d.Index));
            // Releases the header after the check; a failed assertion above ends the test before
            // this call.
            header.Cleanup();
        }
    }
}
