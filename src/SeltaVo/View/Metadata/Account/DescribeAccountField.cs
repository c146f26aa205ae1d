/*
 * Chooses the view control for an account field. Parent-account fields become a lookup inside an
 * NAW section control and a business-only link label elsewhere. The territory link gets its own
 * page field, and all other fields fall back to the base control. When data change requests can be
 * created for account management, the new field's view model then receives the DCR field type
 * whose API name matches this field, taken from the owning DescribeAccountPage.
 */
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.View.AccountDetail;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.NAW;

namespace SeltaVo.View.Metadata.Account;

internal class DescribeAccountField : DescribeFieldConfig
{
    public DescribeAccountField() : base()
    {
    }

    internal DescribeAccountField(Field field, DescribeLayoutItem? item, DescribeSectionConfig section) : base(
        field, item, section)
    {
    }

    public override TortenexPageField? CreateTortenexPageField()
    {
        TortenexPageField? result = null;
        switch (DefnField.Name)
        {
            case "primary_parent__v":
                if (Parent is Metadata.NAW.DescribeNAWSectionControl)
                {
                    result = new NAWParentAccountLookup(this);
                }
                else
                {
                    // Outside NAW the link is enabled only while the field's view model is not
                    // read-only, through a negated binding to its ReadOnly entry.
                    result = new TortenexLinkLabel(this) { IsBusinessOnly = true };
                    result.EnableBinding = new Microsoft.UI.Xaml.Data.Binding()
                    {
                        Path = new Microsoft.UI.Xaml.PropertyPath("VMFields[primary_parent__v].ReadOnly"),
                        Converter = new BooleanNegationConverter()
                    };                    
                }
                break;
            // ParentId follows the same rules as primary_parent__v and binds to its own ReadOnly
            // entry.
            case "ParentId":
                if (Parent is Metadata.NAW.DescribeNAWSectionControl)
                {
                    result = new NAWParentAccountLookup(this);
                }
                else
                {
                    result = new TortenexLinkLabel(this) { IsBusinessOnly = true };
                    result.EnableBinding = new Microsoft.UI.Xaml.Data.Binding()
                    {
                        Path = new Microsoft.UI.Xaml.PropertyPath("VMFields[ParentId].ReadOnly"),
                        Converter = new BooleanNegationConverter()
                    };
                }
                break;
            case "TerritoryLink":
                result = new AccountTerritoryLinkPageField(this);
                break;
            default:
                result = base.CreateTortenexPageField();
                break;
        }

        // Skipped when no control or view model was created; FirstOrDefault leaves the DCR
        // definition null when no DCR type names this field. The cast requires the section's page
        // to be a DescribeAccountPage.
        if (result != null && result.VMField != null && ServiceLocator.Current
                .GetInstance<IDataChangeRequestService>()
                .CanCreateDCRRecords(VObjectTypeName.ACCOUNT_MANAGEMENT))
        {
            result.VMField.DCRFieldTypeDefn =
                ((DescribeAccountPage)Parent.ParentPage).DCRFieldTypes.FirstOrDefault(x =>
                    x.field_api_name__v == DefnField.Name);
        }

        return result;
    }
}
