/*
 * Represents one row of an account lookup: an account, an optional child account, one address, and
 * UI flags. DisplayName prefers the parent-child name when child accounts are enabled and that
 * name exists. Otherwise it falls back to the account's formatted name. Setting DisplayGeoDistance
 * also refreshes ShowDistance. A static comparer orders rows by child-account furigana, then by
 * account name.
 */
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    public class VMAccountLookup : MelneDor.Common.Applications.Infrastructure.BindableBaseThreadSafe
    {
        private bool _attending;
        private bool _showParentChildName = true;
        private bool _enabled = true;
        private double? _geoDistnace;
        private string _displayGeoDistance;

        public MAccount Account { get; set; }
        public MChildAccount ChildAccount { get; set; }
        public MAddress Address { get; set; }
        public string Location { get; set; }
        public bool Selected { get; set; }
        public VMCallEntity CallEntity { get; set; }

        public bool Attending
        {
            get => _attending;
            set => SetProperty(ref _attending, value);
        }

        public bool ShowParentChildName
        {
            get => _showParentChildName;
            set => SetProperty(ref _showParentChildName, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public string DisplayName
        {
            get
            {
                // All four conditions must hold for the parent-child name to be used. Otherwise
                // Account is read, so Account must be set on every row that reaches the fallback.
                if (ChildAccount != null 
                    && !string.IsNullOrEmpty(ChildAccount.parent_child_name__v) 
                    && TortenexSettings.EnableChildAccount 
                    && ShowParentChildName)
                {
                    return ChildAccount.parent_child_name__v;
                }
                else
                {
                    return Account.formatted_name__v;
                }
            }
        }

        public double? GeoDistance
        {
            get => _geoDistnace;
            set => SetProperty(ref _geoDistnace, value);
        }

        public string DisplayGeoDistance
        {
            get => _displayGeoDistance;
            set
            {
                // ShowDistance is computed from this text, so its change is raised here. An empty
                // or null distance text hides the distance.
                SetProperty(ref _displayGeoDistance, value);
                //command bindings to enable UI update
                OnPropertyChanged(nameof(ShowDistance));
            }
        }

        public bool ShowDistance
        {
            get => !string.IsNullOrEmpty(DisplayGeoDistance);
        }
        /// <summary>
        /// Rows tie on child-account furigana before falling back to the account's formatted name.
        /// The result is negative, zero or positive, as Comparison&lt;T&gt; expects.
        /// </summary>
        public static int CompareByChildAccountFurigana(VMAccountLookup x, VMAccountLookup y)
        {
            var result = MChildAccount.CompareByFurigana(x.ChildAccount, y.ChildAccount);
            if (result == 0)
            {
                result = MAccount.CompareByFormattedName(x.Account, y.Account);
            }
            return result;
        }
    }
}
