/*
 * Builds the fields of a call page section. Field creation is routed by field name: several fields
 * get call-specific page field types, some are adjusted before the default field is made, and the
 * rest fall through to the base class. In edit mode, fields that MCall reports as pull-in fields
 * are dropped unless their definition exists and is editable. Sections named buttons__c,
 * attendee_specific_fields__c or unique_person_fields_vod__c are never rendered. A section holding
 * the account field also gets the page's unique person fields appended.
 */
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Universal.Commands;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.Repository;
using SeltaVo.View.Controls;

namespace SeltaVo.View.Call;

public class CallSection : TortenexSection
{
    readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public CallSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr) { }

    protected override TortenexPageField? CreateTortenexPageField(DescribeFieldConfig descrField)
    {
        var viewModel = ParentPage.DataContext as VMCallReport;
        if (viewModel.IsEditMode())
        {
            // Self-managed call2__v need to create control if they exists at least 
            if (MCall.IsCallPullInFields(descrField.DefnField.Name))
            {
                var fld = _metadataProvider.GetFieldDefn(MCall.GetObjectName, descrField.DefnField.Name, true);
                // A missing or non-editable definition returns null, so no field is created for
                // it.
                if (fld == null || !fld.Editable)
                    return null;
            }
        }
        
        // Create particular page field...
        switch(descrField.DescribeField.DefnField.Name)
        {
            // The channel field is built through the base class only while the required call
            // channel setting is disabled; otherwise it is left out.
            case MCall.call_channel__v_Constant: return SeltaVo.Utils.CallChannelUtils.IsRequiredCallChannelSettingDisabled ? base.CreateTortenexPageField(descrField) : null;
            case MCall.address__v_Constant: return new CallAddressPageField(descrField);
            case MCall.object_type__v_Constant: return new CallRecordTypePageField(descrField);
            case MCall.territory__v_Constant: return new CallTerritoryPageField(descrField);
            case MCall.account_plan__v_Constant: return new CallAccountPlanPageField(descrField);
            case MCall.sample_card__v_Constant: 
            case MCall.sample_card_reason__v_Constant:
            case MCall.sample_send_card__v_Constant:
            {
                // Card fields keep their control but are never marked required on this page,
                // whatever the metadata says.
                var field = base.CreateTortenexPageField(descrField);
                if (field != null)
                    field.VMField.IsRequired = false;
                return field;
            }
            case "medical_event__v":
            {
                // When the call already has a medical event, the field is switched to a plain text
                // control and made read-only, so the value is shown but cannot be changed.
                if (viewModel.Call.medical_event__v.IsSomething())
                {
                    descrField.DescribeField.CtrlType = global::Metadata.ControlType.Text;
                    var field = base.CreateTortenexPageField(descrField);
                    field!.VMField.ReadOnly = true;
                    return field;
                }

                return base.CreateTortenexPageField(descrField);
            }
            case MCall.account__v_Constant: return new CallAccountField(descrField);
            case MCall.call_date__v_Constant: return new CallDateOrDateTimePageField(descrField);
            case MCall.call_datetime__v_Constant: return new CallDateOrDateTimePageField(descrField);
            case MCall.attendee_list__v_Constant: return new ConcurAttendeeList(descrField);
            case MCall.supervising_physician__v_Constant: return new CallSupervisingAccountPageField(descrField);
            case MCall.child_account__v_Constant: return new CallChildAccountPageField(descrField);
            case MCall.suggestion_title__v_Constant:
                // Suggestion title and reason are always read-only, and the flag is set on the
                // config before the field is built.
                descrField.ReadOnly = true;
                return new CallSuggestionTitlePageField(descrField);
            case MCall.suggestion_reason__v_Constant:
                descrField.ReadOnly = true;
                return new CallSuggestionReasonPageField(descrField);
            case "expense_amount__v": 
            {
                // The single expense field replaces the amount field only in single line mode;
                // other expense modes keep the default amount field.
                if (viewModel.MultiExpenseMode != CallMultiExpenseMode.SingleLineMode)
                    return base.CreateTortenexPageField(descrField);
                return new CallSingleExpensePageField(descrField);

            }
        }

        //...or create simple page field
        return base.CreateTortenexPageField(descrField);
    }



    internal override Microsoft.UI.Xaml.Visibility ToRender()
    {
        var secName = DescribeSection.DescrSection.Name;
        // These three sections are collapsed whatever the base class would decide.
        var isWrongSectionName = secName is "buttons__c" or "attendee_specific_fields__c" or "unique_person_fields_vod__c";
        return isWrongSectionName ? Microsoft.UI.Xaml.Visibility.Collapsed : base.ToRender();
    }

    internal override void InitControls()
    {
        var describeSection = DescribeSection;
        // When the section has the account field and the page has unique person fields, those
        // fields are appended after the section's own fields and built together. For example,
        // section fields A and B plus unique person field C yield A, B, C.
        if (describeSection is DescribeCallSectionConfig { ContainsAccountField: true } sec)
        {
            if (describeSection.ParentPage is DescribeCallPageConfig page && page.UniquePersonFields != null)
            {
                CreatePageFields(describeSection.PageFields.Concat(page.UniquePersonFields.PageFields).ToList());
                return;
            }
        }

        CreatePageFields(DescribeSection.PageFields);
    }
}
