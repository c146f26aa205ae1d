/*
 * Configures a medical inquiry layout section. It decides which field configuration, if any, each
 * layout item becomes, and which section control the page builds. The constructor scans the layout
 * items once to record whether the multi-product control and the delivery_method__v field are
 * present. CreateTortenexSection uses the first flag to choose the multi-product section when the
 * page's data context is a VMMedicalInquiry, and otherwise defers to the base class.
 */
namespace SeltaVo.View.Metadata.MedicalInquiry;

using global::Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.MedicalInquiry;

internal class DescribeMedicalInqDetailSection : DescribeSectionConfig
{
    /// <summary>
    /// The four app-control references this section recognises, exposed through
    /// ValidAppControlFields.
    /// </summary>
    private readonly HashSet<string> _validAppControlFields = new HashSet<string>
    {
        "delivery_method_field_control__v",
        "mi_assign_to_user_field_control__v",
        "disclaimer_field_control__v",
        "multiple_product_inquiries_field_control__v"
    };

    public DescribeMedicalInqDetailSection()
    {
    }

    public DescribeMedicalInqDetailSection(DescribePageConfigBase parentPage, DescribeLayoutDetailSection section) :
        base(parentPage, section)
    {
        // Both flags are computed once here and are read-only afterwards, so later changes to
        // section.Items do not affect them.
        MultiProductEnabled =
            section.Items.Any(i => i.Reference == "multiple_product_inquiries_field_control__v");
        HasDeliveryMethodField = section.Items.Any(i => i.Field == "delivery_method__v");
    }

    public bool HasDeliveryMethodOnPageLayout
    {
        get
        {
            // Gives false when the parent page is not a DescribeMedicalInqPage, which removes the
            // delivery method control.
            if (ParentPage is DescribeMedicalInqPage MedInqPage)
            {
                return MedInqPage.HasDeliveryMethodFieldOnPageLayout;
            }

            return false;
        }
    }

    public bool MultiProductEnabled { get; }

    public bool HasDeliveryMethodField { get; }

    internal override HashSet<string> ValidAppControlFields => _validAppControlFields;

    internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item,
        DescribeSectionConfig section)
    {
        // A null field yields no control, before the item is inspected.
        if (field == null)
        {
            return null;
        }

        if (!string.IsNullOrEmpty(item.Reference))
        {
            switch (item.Reference)
            {
                // The delivery method control needs the field on the page layout; its label is
                // then overwritten with the reference name, and it falls through to the generic
                // field config below.
                case "delivery_method_field_control__v":
                {
                    if (!HasDeliveryMethodOnPageLayout)
                        return null;
                    field.Label = "delivery_method_field_control__v";
                    break;
                }
                case "mi_assign_to_user_field_control__v":
                    // The passed field is ignored and the assign_to_user__v definition is loaded
                    // instead; if metadata lacks it, no control is created.
                    Field assignField = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>()
                        .GetFieldDefn("medical_inquiry__v", "assign_to_user__v"); // special case
                    if (assignField != null)
                        // Creates a dummy field config with the selected field's properties but different datasource context
                        return new DescribeMedicalInqField(assignField.Clone(), item, section);
                    return null;
                case "disclaimer_field_control__v":
                    return new DescribeMedicalInquiryControlFieldConfig(field, item, section);
                case "multiple_product_inquiries_field_control__v": // Controls the item list pickers, should not add
                    return null;
            }
        }
        // Items with no reference, or with a reference not handled above, become a plain medical
        // inquiry field.
        return new DescribeMedicalInqField(field, item, section);
    }

    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        // With any other data context the base section is used, and neither specialised section is
        // built.
        VMMedicalInquiry vmmi = tortenexPage.DataContext as VMMedicalInquiry;
        if (vmmi == null)
        {
            return base.CreateTortenexSection(tortenexPage);
        }

        if (MultiProductEnabled)
        {
            return new MedicalInqMultiProdSection(tortenexPage, this, vmmi);
        }
        else
        {
            return new MedicalInqSection(tortenexPage, this, vmmi);
        }
    }
}
