/*
 * Builds address page sections. Every field becomes a DescribeAddressFieldControl. The license,
 * license status, license expiration and DEA address fields are forced read-only, and map__v is
 * shown as a button. Sections render as AddressSection views.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.Address;
using global::SeltaVo.View.Address;

internal class DescribeAddressSection : DescribeSectionConfig
{
    public DescribeAddressSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) 
        : base(parentPage, section)
    {
    }

    internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem? item, DescribeSectionConfig section)
    {
        var c = new DescribeAddressFieldControl(field, item, section);
        switch (field.Name)
        {
            case "license__v":
            case "license_status__v":
            case "license_expiration_date__v":
            case "dea_address__v":
                c.ReadOnly = true;
                break;
            // map__v keeps its editability; only its control type is changed to a button.
            case "map__v":
                c.DescribeField.CtrlType = global::Metadata.ControlType.BUTTON_FIELD;
                break;
            default:
                break;
        }
        
        return c;
    }
    
    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        return new AddressSection(tortenexPage, this);
    }
}
