/*
 * Two bool checks, one for a whole call report and one per attendee. Each takes the same int
 * setting and an out error message that implementations must assign on every return path.
 */
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;



namespace SeltaVo.Utils
{
    public interface ICallReportMedicalDiscussionRequiredValidator
    {
        bool ValidateCallReport(VMCallReport callReport, int tortenexSettingRequireMedicalDiscussion, out string errorMessage);

        bool ValidateAttendee(VMCallEntity attendee, int tortenexSettingRequireMedicalDiscussion, out string errorMessage);
    }
}
