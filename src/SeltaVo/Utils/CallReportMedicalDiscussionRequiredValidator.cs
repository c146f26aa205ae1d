/*
 * Decides whether a call report meets the medical-discussion requirement. IsEnabled gates both
 * checks: a report is only checked when the command is Submit, the call is a group, person or
 * event call, the description page has the medical discussion field, and the setting is 1.
 * ValidateCallReport checks reports whose IsGroupUnique is false and needs at least one discussion
 * on the report. ValidateAttendee checks IsGroupUnique reports and needs discussions on each
 * person-account attendee. Both return true when the rule does not apply, and set errorMessage
 * only on failure.
 */
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.Utils
{
    public class CallReportMedicalDiscussionRequiredValidator : ICallReportMedicalDiscussionRequiredValidator
    {
        public bool IsEnabled(VMCallReport callReport, int tortenexSettingRequireMedicalDiscussion)
        {
            if (callReport.CommandName != KnownCommand.Submit)
                return false;

            if (!callReport.IsGroupCall() && !callReport.IsPersonCall() && !callReport.IsEventCall())
                return false;

            if(callReport.DescrPageControl.GetDescrFieldControl("zvod_Medical_Discussion_vod__c") == null)
                return false;

            // Any value other than exactly 1, including 0, leaves the rule off.
            if (tortenexSettingRequireMedicalDiscussion != 1)
                return false;

            return true;
        }

        public bool ValidateCallReport(VMCallReport callReport, int tortenexSettingRequireMedicalDiscussion, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!IsEnabled(callReport, tortenexSettingRequireMedicalDiscussion))
                return true;

            // With IsGroupUnique set, discussions are checked per attendee in ValidateAttendee
            // instead, so the report-level check passes here.
            if (callReport.IsGroupUnique)
                return true;

            if (!callReport.MedicalDiscussions.Any())
            {
                errorMessage = DefaultErrorMessage;
                return false;
            }

            return true;
        }

        public bool ValidateAttendee(VMCallEntity attendee, int tortenexSettingRequireMedicalDiscussion, out string errorMessage)
        {
            errorMessage = string.Empty;

            var callReport = attendee.CallReport;
            // An attendee not attached to a report has nothing to be checked against and passes.
            if (callReport == null)
                return true;

            if (!IsEnabled(callReport, tortenexSettingRequireMedicalDiscussion))
                return true;

            if (!callReport.IsGroupUnique)
                return true;

            if (!attendee.IsPersonAccount)
                return true;

            if (!attendee.HasMedicalDiscussions)
            {
                errorMessage = DefaultErrorMessage;
                return false;
            }

            return true;
        }

        public string DefaultErrorMessage
        {
            get
            {
                // The English sentence is passed as the default text for this catalog key and
                // category.
                return Settings.MessageManager.getMessageCatalogWithDefault("MEDICAL_DISCUSSION_REQUIRED", Settings.MessageCatalogConstants.MSG_CAT_CALLREPORT, "At least one Medical Discussion is required.");
            }
        }
    }
}
