/*
 * Status area of the cycle plan screen: it keeps the selected plan, the scroll-view column data
 * built from it, and the My Activity / Team Activity switch. Assigning VMMCCyclePlan or changing
 * IsTeamActivityOn rebuilds VMColumnData from the plan and the activity status kept in MCCPUtils.
 * The switch writes that status first, so the rebuild reads the new value, and then copies it to
 * the parent's Targets view model unless Targets is on an event channel.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.MCCP
{
    public class VMMCCPStatus : TortenexObservableObject
    {
        private VMMCCP _vmMCCP;
        private VMMCCyclePlan _VMMCCyclePlan;
        private VMMCCPStatusScrollViewColumns _VMColumnData;
        private bool _isTeamActivityOn;
        private bool? _ShowTeamSwitch;
        public VMMCCP VMMCCP
        {
            get => _vmMCCP;
            private set
            {
                // Set only by the constructor that takes the parent.
                _vmMCCP = value;
                RaisePropertyChanged("VMMCCP");
            }
        }

        public VMMCCyclePlan VMMCCyclePlan
        {
            get => _VMMCCyclePlan;
            set
            {
                _VMMCCyclePlan = value;
                RaisePropertyChanged("VMMCCyclePlan");

                // Every new plan rebuilds the column data.
                InitalizeData();
            }
        }
        public VMMCCPStatusScrollViewColumns VMColumnData
        {
            get => _VMColumnData;
            set
            {
                _VMColumnData = value;
                RaisePropertyChanged("VMColumnData");
            }
        }

        public bool IsTeamActivityOn
        {
            get { return _isTeamActivityOn; }
            set
            {
                _isTeamActivityOn = value;

                // The activity status is written before InitalizeData, which reads it back from
                // MCCPUtils.
                if (_isTeamActivityOn == true)
                {
                    Utils.MCCPUtils.SetActivityStatus(Utils.MCCPActivityType.TeamActivity);
                }
                else
                {
                    Utils.MCCPUtils.SetActivityStatus(Utils.MCCPActivityType.MyActivity);
                }

                RaisePropertyChanged("IsTeamActivityOn");
                // IsMyActivityOn is derived from IsTeamActivityOn, so both notifications are
                // raised.
                RaisePropertyChanged("IsMyActivityOn");
                InitalizeData();

                if (VMMCCP != null && VMMCCP.VMTargets != null)
                {
                    // Targets is updated only when its value differs and it is not on an event
                    // channel, so an assignment that matches the current value is not repeated.
                    if (VMMCCP.VMTargets.IsTeamActivityOn != value && !VMMCCP.VMTargets.IsEventChannel)
                    {
                        VMMCCP.VMTargets.IsTeamActivityOn = value;
                    }
                }
            }
        }

        public bool IsMyActivityOn
        {
            get { return !IsTeamActivityOn; }
        }

        public bool ShowTeamSwitch
        {
            get
            {
                // Computed from the repository on the first read and cached for the life of this
                // instance.
                if (_ShowTeamSwitch == null)
                {
                    _ShowTeamSwitch = RepoMCCP.HasTeamSwitchVisibility();
                }
                return _ShowTeamSwitch.Value;
            }
        }

        public string SectionTitleText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    "STATUS_TAB",
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Status");
            }
        }
        public string ChannelHeaderText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    "CHANNEL_STATUS",
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Channel Status");
            }
        }
        public string ProductHeaderText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    "PRODUCT_STATUS",
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Product Status");
            }
        }
        public VMMCCPStatus() : base() { }
        public VMMCCPStatus(VMMCCP vmMCCP) : this()
        {
            VMMCCP = vmMCCP;
            // The backing field is set directly rather than through the property, so construction
            // neither writes the activity status nor rebuilds columns nor touches Targets.
            if (Utils.MCCPUtils.GetActivityStatus() == Utils.MCCPActivityType.MyActivity)
            {
                _isTeamActivityOn = false;
            }
            else
            {
                _isTeamActivityOn = true;
            }
        }

        private void InitalizeData()
        {
            // Each call creates a new column object from the plan's record and the stored activity
            // status, replacing the previous one.
            VMColumnData = new VMMCCPStatusScrollViewColumns(this.VMMCCyclePlan.CyclePlan, Utils.MCCPUtils.GetActivityStatus());
        }
    }
}
