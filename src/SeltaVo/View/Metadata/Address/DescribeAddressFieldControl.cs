/*
 * Picks the view control for an address field: name__v is shown as an AddressLine1PageField and
 * every other field uses the base control. When DCR records can be created for address management,
 * the field's view model gets the matching DCR field type from the owning DescribeAddressPage,
 * whose list is loaded on first use and then reused.
 */
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.View.Address;
using SeltaVo.ViewModel.CLM;

namespace SeltaVo.View.Metadata.Address;


internal class DescribeAddressFieldControl : Metadata.DescribeFieldConfig
{
    public DescribeAddressFieldControl() : base()
    {
    }

    internal DescribeAddressFieldControl(Field field, DescribeLayoutItem? item, DescribeSectionConfig section) : base(
        field, item, section)
    {
    }

    public override TortenexPageField CreateTortenexPageField()
    {
        TortenexPageField? result = null;
        switch (DefnField.Name)
        {
            case "name__v":
                result = new AddressLine1PageField(this);
                break;
            default:
                result = base.CreateTortenexPageField();
                break;
        }

        // No DCR type is attached when the control or its view model is null. The definition stays
        // null when no DCR type carries this field's API name, and the cast requires the page to
        // be a DescribeAddressPage.
        if (result != null && result.VMField != null && 
            ServiceLocator.Current.GetInstance<IDataChangeRequestService>()
                .CanCreateDCRRecords(VObjectTypeName.ADDRESS_MANAGEMENT))
        {
            result.VMField.DCRFieldTypeDefn =
                ((DescribeAddressPage)Parent.ParentPage).DCRFieldTypes.FirstOrDefault(x =>
                    x.field_api_name__v == DefnField.Name);
        }

        return result;
    }
}
