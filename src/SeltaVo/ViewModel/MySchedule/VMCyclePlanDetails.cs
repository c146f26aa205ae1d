/*
 * Holds the state of a cycle plan details view: the channel list passed in, the selected channel,
 * whether the selection flyout is open, and whether the my activity or team activity side is
 * chosen. Each setter raises change notification through SetProperty, and the labels come from the
 * message catalog with English text as fallback.
 */
using System.Collections.Generic;
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MCCP;

namespace SeltaVo.ViewModel.MySchedule
{
    internal class VMCyclePlanDetails : TortenexObservableObject
    {
	    public string DoneLabel { get; } = CommonMessageManager.CloseMessage;

        private VMMCCyclePlanChannel _selectedChannel;
        public List<VMMCCyclePlanChannel> Channels { get; }

        public VMCyclePlanDetails(List<VMMCCyclePlanChannel> channels)
        {
            // Keeps the caller's list itself, so later changes to it by the caller show through
            // Channels.
            Channels = channels;
        }

        public VMMCCyclePlanChannel SelectedChannel
        {
            get => _selectedChannel;
            set => SetProperty(ref _selectedChannel, value, nameof(SelectedChannel));
        }

        private bool _selectionFlyoutOpen;
        public bool SelectionFlyoutOpen
        {
            get => _selectionFlyoutOpen;
            set => SetProperty(ref _selectionFlyoutOpen, value, nameof(SelectionFlyoutOpen));
        }

        /// <summary>
        /// Starts true, so my activity is chosen until the view changes it.
        /// </summary>
        private bool _isMyActivitySelected = true;
        public bool IsMyActivitySelected
        {
            get => _isMyActivitySelected;
            set => SetProperty(ref _isMyActivitySelected, value, nameof(IsMyActivitySelected));
        }

        public string MyActivityLabel => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_MCCP_MY_ACTIVITY, 
            MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
            "My Activity");

        public string TeamActivityLabel => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_MCCP_TEAM_ACTIVITY,
            MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
            "Team Activity");
    }
}
