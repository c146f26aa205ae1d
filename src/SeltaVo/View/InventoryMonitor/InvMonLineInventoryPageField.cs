/*
 * Numeric entry field for an inventory monitoring line. When the base control is an ExtField, it
 * is switched to case-and-box entry with a one-way binding to the product's quantity per case.
 * When the line's product has a positive quantity per case, the unit and case labels are filled
 * from the product's sample unit picklist and the message catalog.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

using CommonServiceLocator;

using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.InventoryMonitor;


namespace SeltaVo.View.InventoryMonitor
{
    internal class InvMonLineInventoryPageField : TortenexNumericField
    {
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public InvMonLineInventoryPageField(Metadata.DescribeFieldConfig descr)
            : base(descr) { }

        internal override FrameworkElement CreateControlInstance()
        {
            // The data context is expected to be a VMInvMonLine, because line.Product is read
            // below when an ExtField is created.
            VMInvMonLine line = GetDataContext() as VMInvMonLine;
            FrameworkElement element = base.CreateControlInstance();
            ExtField searchBox = element as ExtField;

            if (searchBox != null)
            {
                // BoxPerCase follows the product's quantity per case one-way, so later product
                // changes reach the control.
                searchBox.SetBinding(ExtField.BoxPerCaseProperty, new Binding { 
                Path = new PropertyPath("Product.quantity_per_case__v"), 
                    Mode = BindingMode.OneWay});

                searchBox.FieldType = ExtFieldType.CaseBox;
                if(line.Product != null && line.Product.quantity_per_case__v.HasValue)
                {
                    // A null, zero or negative quantity per case leaves the labels unset.
                    if (line.Product.quantity_per_case__v.Value > 0)
                    {
                        // The box label is the picklist label of the product's sample unit of
                        // measure, resolved through the product__v field definition.
                        searchBox.LabelBoxes = ValueFormatter.ValueToPicklistLabel(line.Product.sample_u_m__v, _metadataProvider.GetFieldDefn("product__v", "sample_u_m__v", true));
                        searchBox.LabelCases = MessageManager.getMessageCatalogWithDefault("CASE", "SAMPLES_MGMT", "Case");
                        searchBox.LabelCasesPerCase = MessageManager.getMessageCatalogWithDefault("QUANTITY_PER_CASE", "SAMPLES_MGMT", "({0} per case)");
                    }
                }
            }
            
            return element;
        }
    }
}
