/*
 * Handles attendees for a call report where each attendee has its own call. Before a selection is
 * removed, it asks for confirmation if that attendee already has a saved call. Removing an
 * attendee queues its saved or planned call for deletion and detaches linked action items. An
 * attendee call is created only when the entity has none, and the action item warning is always
 * suppressed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.SynoTor;
using Tortenex.CrmDesktop.SynoTor.PlatformHandler;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    public class VMUniqueAccountAttendeeHub : VMAccountAttendeeHub
    {
        internal VMUniqueAccountAttendeeHub(VMCallReport callData, VMCallAttendees parent) : base(callData, parent)
        {
        }

        /// <summary>
        /// The hub entry is matched by account id, or through FindVMCallEntity when child accounts
        /// are enabled. It returns true without prompting when there is no match, no attendee call,
        /// or the call is not saved.
        /// </summary>
        protected override async Task<bool> CheckSavedUniqueAttendeeCall(VMCallAccountEntityInHub item)
        {
            VMCallEntity callEntity = null;
            if (!TortenexSettings.EnableChildAccount)
            {
                callEntity = CallReport.Attendees.FirstOrDefault(x => x.Entity.id == item.Account.id);
            }
            else
            {
                callEntity = CallReport.Attendees.FirstOrDefault(x => FindVMCallEntity(item, x));
            }

            if (callEntity != null && callEntity.AttendeeCall != null && callEntity.AttendeeCall.IsSavedCall)
            {
                string warning = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ATTENDEE_DESELECT_PROMPT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Removing this Attendee will delete all associated activity. Are you sure?");
                string yesText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
                string noText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");
                
                bool result = false;
                // Yes sets result to true. No leaves it false and sets Attending back to true, so
                // the attendee stays selected. The result is read after Show completes and stays
                // false if neither callback ran.
                var tortenexWarningControl = new View.Controls.TortenexWarning(warning, yesText, noText, (s, a) => {
                    result = true;
                }, (s, a) => {
                    result = false;
                    item.Attending = true;
                });

                await tortenexWarningControl.Show();

                return result;
            }
            return true;
        }

        protected override void RemoveAttendee(VMCallEntity item)
        {
            if (item.AttendeeCall != null)
            {
                // Only saved or planned attendee calls go into RemovedCalls. Their action items
                // have call2__v cleared, so they no longer point at the removed call.
                if (item.AttendeeCall.IsSavedCall || item.AttendeeCall.IsPlannedCall)
                {
                    CallReport.RemovedCalls.Add(item.AttendeeCall.Call);
                    foreach (MActionItem aItem in item.AttendeeCall?.Call?.GetChild(EntityConstants.ACTION_ITEM_NAV)?.OfType<MActionItem>() ?? Array.Empty<MActionItem>())
                    {
                        aItem.call2__v = string.Empty;
                    }
                }
            }
            // The entity's call and its attending and receiver flags are reset even when it had no
            // attendee call.
            item.ClearEntityCall();
            item.Attending = false;
            item.SampleReceiver = false;
        }

        protected override void CheckUniqueInitAttendeeCall(VMCallEntity item)
        {
            // A new attendee call is made only when the entity has none, so repeated checks keep
            // the existing call.
            if (item.AttendeeCall == null)
            {
                item.InitAttendeeCall(null);
            }
        }

        public override bool ShouldShowActionItemWarning()
        {
            return false;
        }

    }
}
