/*
 * Account attendee hub for mass calls, reusing VMAccountAttendeeHub and changing only its title,
 * its suggested-attendee check and its action item warning.
 */
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel.Call
{
    public class VMMassAccountAttendeeHub : VMAccountAttendeeHub
    {
        #region Constructors

        internal VMMassAccountAttendeeHub(VMCallReport callData, VMCallAttendees parent) : base(callData, parent)
        {
        }

        #endregion

        #region Bindable properties

        public override string AttendeeHubTitle =>
            MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CALLREPORT_ATTENDEES_RECORD_DETAILS,
               MessageCatalogConstants.MSG_CAT_CALLREPORT,
                "Attendees to Record Details");

        #endregion // Bindable properties

        #region Helpers

        /// <summary>
        /// An attendee counts as suggested when any suggested account attendee has the same account
        /// id.
        /// </summary>
        protected override bool CheckMassModeExistInSuggested(VMCallAccountEntityInHub attendee)
        {
            if (CallReport.SuggestedAccountAttendees.FirstOrDefault(x => x.Account.id == attendee.Account.id) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mass mode never shows the action item warning.
        /// </summary>
        public override bool ShouldShowActionItemWarning()
        {
            return false;
        }

        #endregion // Helpers
    }
}
