/*
 * Builds the delivery-split grid for an order: fixed order-line columns from metadata, a computed
 * Remaining column, then one quantity column per delivery date of the VMOrder given to the
 * constructor. PageFields is cleared and rebuilt on each call, so the columns reflect
 * DeliveryDates at that moment, and ColumnCount ends up as the number of columns built.
 */
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.Settings;

namespace SeltaVo.View.Metadata.OrderManagement
{
    internal class DescribeDeliverySplit : DescribeRelatedListConfig
    {
        private VMOrder _vm;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public DescribeDeliverySplit(VMOrder order)
            : base(order.DescrPageControl)
        {
            this._vm = order;
            ObjectName = "order_line__v";
        }

        public override void InitializeRelatedlistFromMetadata(DescribeLayoutRelatedObjectSection section)
        {
            PageFields.Clear();

            // Initialize delivery fields
            DescribeFieldConfig field;
            Field fieldMetadata;
            fieldMetadata = _metadataProvider.GetFieldDefn("order_line__v", "product__v");
            field = new DescribeFieldConfig(fieldMetadata, this, false);
            PageFields.Add(field);
            // The product identifier column is optional and is added only when the provider
            // returns a definition for it.
            fieldMetadata = _metadataProvider.GetFieldDefn("order_line__v", "product_identifier__v");
            if (fieldMetadata != null)
            {
                field = new DescribeFieldConfig(fieldMetadata, this, false);
                PageFields.Add(field);
            }
            fieldMetadata = _metadataProvider.GetFieldDefn("order_line__v", "delivery_quantity__v");
            field = new DescribeFieldConfig(fieldMetadata, this, false);
            PageFields.Add(field);
            Field qtyMetadata = _metadataProvider.GetFieldDefn("order_line__v", "quantity__v");
            // Remaining is not an order_line__v field; it copies the quantity field's type and
            // min/max so it formats and limits like a quantity, and it binds to a property named
            // Remaining instead of a record field.
            Field remainingMetadataSnapshot = new Field()
            {
                Name = "Remaining",
                IsCustom = true,
                Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_REMAINING, MessageCatalogConstants.MSG_CAT_COMMON, "Remaining"),
                Type = qtyMetadata.Type,
                MinValue = qtyMetadata.MinValue,
                MaxValue = qtyMetadata.MaxValue
            };
            field = new DescribeFieldConfig(remainingMetadataSnapshot, this, false);
            field.DescribeField.BindProperty = "Remaining";
            PageFields.Add(field);
            // The loop index, not a running count, names and binds each column, so dates without a
            // value leave gaps: dates [d0, null, d2] give columns qty0 and qty2 bound to indexers
            // [0] and [2], matching their positions in DeliveryDates.
            for (int i = 0; i < _vm.DeliveryDates.Count; i++)
            {
                DeliveryDate date = _vm.DeliveryDates[i];
                if (date.Date != null)
                {
                    DescribeFieldConfig dateField = new DescribeFieldConfig(new Field()
                    {
                        Name = "qty" + i,
                        MinValue = qtyMetadata.MinValue,
                        MaxValue = qtyMetadata.MaxValue,
                        Type = qtyMetadata.Type,
                        IsCustom = true,
                        Label = date.Date.Value.ToString("d", LocalizationUtils.Culture)
                    }, this, false);
                    // Locked delivery dates show their quantity read-only, and no date column
                    // accepts a negative number.
                    dateField.ReadOnly = date.Locked;
                    dateField.AllowNegativeNumber = false;
                    field = dateField;
                    field.DescribeField.BindProperty = "[" + i.ToString() + "]";
                    PageFields.Add(field);
                }
            }
            ColumnCount = PageFields.Count;
            // Several delivery dates on the same day share one label, so such qty columns get a
            // 1-based suffix in list order: two columns labelled 05/03 become "05/03 (1)" and
            // "05/03 (2)". Groups of one, and groups whose first column is not a qty column, keep
            // their labels.
            foreach (var group in PageFields.GroupBy(x => x.DefnField.Label))
            {
                int count = group.Count();
                if (count == 1)
                    continue;
                if(group.ElementAt(0).DefnField.Name.StartsWith("qty"))
                {
                    for (int i = 0; i < count; i++)
                    {
                        DescribeFieldConfig deliveryDateField = group.ElementAt(i);
                        deliveryDateField.Label += " "+"(" + (i + 1) + ")";
                    }
                }
            }
        }
    }
}
