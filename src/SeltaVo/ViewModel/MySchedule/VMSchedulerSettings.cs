/*
 * View model for scheduler display settings. Week length and weekend visibility read and write
 * SchedulerInfo directly instead of keeping local state. Whether the list scheduler grid shows
 * depends on a setting and on the active business professional record type, and both are read once
 * per instance.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Models;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMSchedulerSettings : TortenexObservableObject
    {
        public bool DisplayTwoWeeks
        {
            get
            {
                return SchedulerInfo.SchedulerDisplayTwoWeeks;
            }

            set
            {
                // Change events fire only on a real change, and CurrentWeekDisplayMode is notified
                // too because it is derived from this value.
                if (value != SchedulerInfo.SchedulerDisplayTwoWeeks)
                {
                    SchedulerInfo.SchedulerDisplayTwoWeeks = value;
                    OnPropertyChanged("DisplayTwoWeeks");
                    OnPropertyChanged("CurrentWeekDisplayMode");
                }
            }
        }

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public bool ShowWeekend
        {
            get
            {
                return SchedulerInfo.EnabledWeekend;
            }
            // Unlike DisplayTwoWeeks, this raises a change even when the value is unchanged.
            set
            {
                SchedulerInfo.EnabledWeekend = value;
                OnPropertyChanged("ShowWeekend");
            }
        }
        private bool EnableListScheduler { get; } = TortenexSettings.GetBooleanWithDefault("enable_list_scheduler__v", false);
        private bool IsBusinessProfessionalRecordTypeActive { get; }
        /// <summary>
        /// The grid shows only when the list scheduler setting is on and no business professional
        /// record type is active.
        /// </summary>
        public bool ShowSchedulerGrid => EnableListScheduler && !IsBusinessProfessionalRecordTypeActive;
        public List<WeekDisplayMode> WeekDisplayModes { get; init; }

        public WeekDisplayMode CurrentWeekDisplayMode
        {
            // The constructor adds one mode for each flag value, so a match is always found here.
            get => WeekDisplayModes.FirstOrDefault(wdm => wdm.IsTwoWeekDisplay == DisplayTwoWeeks);
            set => DisplayTwoWeeks = value.IsTwoWeekDisplay;
        }

        public VMSchedulerSettings()
        {
            // A non-empty type id counts as an active business professional record type.
            IsBusinessProfessionalRecordTypeActive = !string.IsNullOrEmpty(_metadataProvider.GetActiveBusinessProfessionalObjectTypeId());
            WeekDisplayModes = new List<WeekDisplayMode>
            {
                new WeekDisplayMode { Label = SchedulerInfo.LABEL_ONE_WEEK, IsTwoWeekDisplay = false },
                new WeekDisplayMode { Label = SchedulerInfo.LABEL_TWO_WEEKS, IsTwoWeekDisplay = true }
            };
        }
        public class WeekDisplayMode
        {
            public string Label { get; init; }
            public bool IsTwoWeekDisplay { get; init; }
        }


    }
}
