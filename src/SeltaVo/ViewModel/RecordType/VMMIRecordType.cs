/*
 * Record-type view model that, when its parameters hold an overlay controller, closes the
 * selection flyout and opens an overlay for the call report instead of the default new-record
 * action.
 */
using System;
using System.Collections.Generic;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;

namespace SeltaVo.ViewModel.RecordType
{
    class VMMIRecordType : VMRecordType
    {
        public const string FlipviewVMKey = "VMCLMFlipview";
        public const string MIOverlayControllerKey = "MIOverlayController";

        private OverlayController _miOverlayController = null;

        public VMMIRecordType(Dictionary<string, object> parameters) : base(parameters)
        {
            // Parameters is read without a null check, so a null dictionary throws here.
            if (Parameters.ContainsKey(MIOverlayControllerKey))
            {
                _miOverlayController = Parameters[MIOverlayControllerKey] as OverlayController;
            }
        }

        /// <summary>
        /// Nothing happens when Parameters is null.
        /// </summary>
        internal override void RecordTypeSelected(VMBase vm, TortenexFlyout flyout)
        {
            if (Parameters != null)
            {
                if (_miOverlayController != null)
                {
                    if (flyout != null)
                    {
                        flyout.IsOpen = false;   
                    }
                    // A view model that is not a VMCallReport is passed on as null.
                    OpenMIOverlay(vm as VMCallReport);
                } else
                {
                    base.RecordTypeSelected(vm, flyout);
                }
            }
        }

        public void OpenMIOverlay(VMCallReport callReport)
        {
            // Any exception from opening the overlay is caught and discarded, so no error reaches
            // the caller.
            try
            {
                _miOverlayController.OpenOverlayMI(callReport, Parameters);
            }
            catch (Exception)
            {

            }
        }
    }
}
