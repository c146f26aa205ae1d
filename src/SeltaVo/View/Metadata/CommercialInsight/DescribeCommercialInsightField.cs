/*
 * Chooses the page-field control that a Commercial Insight field renders as. The choice depends on
 * the field definition's type, its name and whether it is product-dependent. Rich-text fields get
 * no binding converter and a dedicated rich-text control. The product__v field gets a product
 * control. Product-dependent picklists get a single- or multi-value picklist control. Anything
 * else falls back to the base describe-field behavior.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.CommercialInsights;

namespace SeltaVo.View.Metadata.CommercialInsight
{
    /// <summary>
    /// Describes Commercial Insight Field
    /// </summary>
    public class DescribeCommercialInsightField : DescribeFieldConfig
    {
        public DescribeCommercialInsightField() { }

        public DescribeCommercialInsightField(Field field, DescribeLayoutItem describeLayoutItem, DescribeSectionConfig parentSection, bool isProductDependent)
            : base(field, describeLayoutItem, parentSection)
        {
            this.IsProductDependent = isProductDependent;
            // A product-dependent field also has its controlling field disabled, so this
            // constructor gives both flags the same value.
            this.DisableControllingField = isProductDependent;
        }

        /// <summary>
        /// Returns True if Product is Controlling field for this field
        /// </summary>
        public bool IsProductDependent { get; set; }

        /// <inheritdoc/>
        internal override IValueConverter GetBindingConverter()
        {
            if (DefnField.Type == FieldType.RichText)
            {
                // We don't want to display the raw field value
                return null;
            }
            return base.GetBindingConverter();
        }

        /// <inheritdoc/>
        public override TortenexPageField CreateTortenexPageField()
        {
            // Order matters here. The rich-text test runs first, so a rich-text field never
            // reaches the name or picklist tests. product__v is matched by name before the
            // product-dependent picklist test, so it gets the product control even if it is a
            // dependent picklist.
            if (DefnField.Type == FieldType.RichText)
            {
                return new CommercialInsightRichTextPageField(this);
            }
            else if (DefnField.Name == "product__v")
            {
                return new CommercialInsightProductPageField(this);
            }
            else if (IsProductDependent && DefnField.Type == FieldType.Picklist)
            {
                // The Multivalue flag of the definition chooses between the single-select and the
                // multi-select picklist control.
                if (!DefnField.Multivalue)
                {
                    return new CommercialInsightPicklistPageField(this);
                }
                return new CommercialInsightMultiPicklistPageField(this);
            }
            return base.CreateTortenexPageField();
        }
    }
}
