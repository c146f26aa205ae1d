/*
 * Blocks deleting a signed attendee. Once the base check passes, a signature date stops the delete
 * and shows an error.
 */
using System.Threading.Tasks;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM;

public class VMEMAttendee : VMEMObject
{
    public override async Task<bool> CanConfirmDeleteAsync()
    {
        if (!(await base.CanConfirmDeleteAsync()))
            return false;
        if (((MEMAttendee)Model).signature_datetime__v.HasValue)
        {
            // The object label comes from metadata, with a fixed fallback when none is found.
            string attendeeObjectName = MetadataProvider.GetDescribeObjectResult("em_attendee__v", null)?.Label ?? "Attendee";
            await new SeltaVo.View.Controls.TortenexMessageOK(SeltaVo.Localization.CommonMessageManager.ErrorMessage, SeltaVo.Localization.EMMessageManager.FormatNoDeleteSignedAttendeeMessage(attendeeObjectName)).Show();
            return false;
        }
        return true;
    }
}
