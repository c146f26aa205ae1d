/*
 * Field configuration for medical inquiry pages. It ties fields in the address__v section to the
 * Enable_New_mail__v flag, forces a fixed set of fields read-only, and substitutes special
 * controls for the account and assignee fields.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Metadata.MedicalInquiry;

using global::Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.GenericView.Lookup.Account;
using SeltaVo.View.MedicalInquiry;
using Field = global::Metadata.SeltaVo.Metadata.VaultObject.Field;

internal class DescribeMedicalInqField : DescribeFieldConfig
{
    private readonly IMetadataProvider _metadataProvider =
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public DescribeMedicalInqField()
    {
    }

    internal DescribeMedicalInqField(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(field,
        item, section)
    {
        // shows/hides the address fields based on the delivery method.
        if (section.Title.Equals("address__v"))
        {
            // Only sections whose Title is exactly "address__v" get this binding; every field in
            // them follows the same flag.
            EnableBinding = new Binding()
            {
                Path = new PropertyPath("Enable_New_" + DeliveryMethod.mail__v.ToString()),
                Mode = BindingMode.OneWay,
            };
        }
    
        // These run after the base constructor, so the six fields are read-only whatever the base
        // derived from the layout.
        switch (field.Name)
        {
            case "medical_inquiry_status__v":
            case "signature__v":
            case "signature_date__v":
            case "group_identifier__v":
            case "fulfillment_status__v":
            case "disclaimer__v":
                ReadOnly = true;
                break;
        }
    }

    public override TortenexPageField CreateTortenexPageField()
    {
        // Account shows as a person-only link label, using the MVVM variant when search layouts
        // are enabled; the assignee gets a dedicated lookup.
        switch (DefnField.Name)
        {
            case "account__v":
                TortenexLinkLabel rVal;
                if (_metadataProvider.SearchLayoutsEnabled())
                {
                    rVal = new AccountLinkLabelMVVM(this);
                }
                else
                {
                    rVal = new TortenexLinkLabel(this);
                }
                rVal.IsPersonOnly = true;
                return rVal;

            case "assign_to_user__v":
                return new MIAssignedUserLookup(this);
            case "assign_to_queue__v":
                // assign_to_queue__v produces no page field at all.
                return null;
            default:
                return base.CreateTortenexPageField();
        }
    }
}
