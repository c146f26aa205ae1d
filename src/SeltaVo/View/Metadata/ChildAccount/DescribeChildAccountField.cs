/*
 * Selects the view control for a child account field. The parent account becomes a business-only
 * link label, and the TSF and best-times placeholders become dedicated page fields. The rest use
 * the base control. When DCR records can be created for child account management, the field's view
 * model receives the DCR field type matching its API name from the owning
 * DescribeChildAccountPage.
 */
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Settings;
using SeltaVo.View.ChildAccount;
using SeltaVo.View.Controls;

namespace SeltaVo.View.Metadata.ChildAccount;

internal class DescribeChildAccountField : Metadata.DescribeFieldConfig
{
    public DescribeChildAccountField() : base()
    {
    }

    internal DescribeChildAccountField(Field field, DescribeLayoutItem? item, DescribeSectionConfig section) : base(
        field, item, section)
    {
    }

    public override TortenexPageField CreateTortenexPageField()
    {
        TortenexPageField? result = null;
        switch (DefnField.Name)
        {
            case "parent_account__v":
                result = new TortenexLinkLabel(this) { IsBusinessOnly = true };
                break;
            case "zvod_ChildAccount_TSF_vod__c":
                result = new ChildAccountTSFField(this);
                break;
            case "zvod_Best_Time_Page_vod__c":
                result = new ChildAccountBestTimesPageField(this);
                break;
            default:
                result = base.CreateTortenexPageField();
                break;
        }

        // The cast requires the section's page to be a DescribeChildAccountPage; a field with no
        // matching DCR type gets null.
        if (result != null && result.VMField != null && ServiceLocator.Current
                .GetInstance<IDataChangeRequestService>()
                .CanCreateDCRRecords(VObjectTypeName.CHILD_ACCOUNT_MANAGEMENT))
        {
            result.VMField.DCRFieldTypeDefn =
                ((DescribeChildAccountPage)Parent.ParentPage).DCRFieldTypes.FirstOrDefault(x =>
                    x.field_api_name__v == DefnField.Name);
        }

        return result;
    }
}
