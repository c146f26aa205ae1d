/*
 * Wraps a field definition as a delivery-method control on the medical inquiry detail page. It
 * replaces the control's bind path and, for picklists, names the view-model collection that
 * supplies the choices.
 */
namespace SeltaVo.View.Metadata.MedicalInquiry;

using SeltaVo.View.MedicalInquiry;
using Field = global::Metadata.SeltaVo.Metadata.VaultObject.Field;
using FieldType = global::Metadata.SeltaVo.Metadata.VaultObject.FieldType;

internal class DescribeMedicalInqDetailField : DescribeFieldConfig
{
    /// <summary>
    /// Set only by the internal constructor; the parameterless constructor leaves it at the enum's
    /// default value.
    /// </summary>
    private DeliveryMethod _method;

    public DescribeMedicalInqDetailField()
    {
    }

    internal DescribeMedicalInqDetailField(DeliveryMethod method, string bind, Field fieldDefn,
        DescribeSectionConfig section) : base(fieldDefn, null,
        section)
    {
        _method = method;
        // Overrides whatever bind path the base constructor derived from the field definition.
        DescribeField.BindProperty = bind;

        // Only Picklist definitions get an items source; for example, phone__v uses "Phones" and
        // both mail kinds use "Addresses". Other methods leave it unset.
        if (DescribeField.DefnField.Type == FieldType.Picklist)
        {
            switch (_method)
            {
                case DeliveryMethod.email__v:
                    DescribeField.ItemsSourceBinding = "Emails";
                    break;
                case DeliveryMethod.phone__v:
                    DescribeField.ItemsSourceBinding = "Phones";
                    break;
                case DeliveryMethod.fax__v:
                    DescribeField.ItemsSourceBinding = "Faxes";
                    break;
                case DeliveryMethod.mail__v:
                case DeliveryMethod.urgent_mail__v:
                    DescribeField.ItemsSourceBinding = "Addresses";
                    break;
            }
        }
    }
}
