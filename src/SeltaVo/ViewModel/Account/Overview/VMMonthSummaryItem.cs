/*
 * Holds one activity kind, its count and its label for a month summary tile. Ordinary setters
 * raise a change notification only when the value changes. The derived properties are computed
 * again on every read, and the size values follow the current window bounds.
 */
using SeltaVo.Base;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMMonthSummaryItem : TortenexObservableObject
    {
        private ActivityType _activityType;
        private int _count;
        private string _name;

        public ActivityType ActivityType
        {
            get { return _activityType; }
            set
            {
                if (_activityType != value)
                {
                    _activityType = value;
                    RaisePropertyChanged(nameof(ActivityType));
                }
            }
        }

        /// <summary>
        /// The enum member name as a string, such as "Call".
        /// </summary>
        public string AutomationType => _activityType.ToString();

        public int Count
        {
            get { return _count; }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    RaisePropertyChanged(nameof(Count));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// For example, Count 3 and Name "Calls" give "3 Calls".
        /// </summary>
        public string ItemName => $"{Count} {Name}";
        public bool IsBlank => _activityType == ActivityType.Blank;
        public double MinHeight => (App.Window.Bounds.Height * 0.06);
        public double MinWidth
        {
            get
            {
                if (_activityType == ActivityType.Blank)
                {
                    // A blank tile is wider. In a 1000-wide window it gets 200 rather than the 60
                    // used for other tiles.
                    return (App.Window.Bounds.Width * 0.2);
                }

                return (App.Window.Bounds.Width * 0.06);
            }
        }
    }
}
