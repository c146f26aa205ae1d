using CommunityToolkit.Mvvm.ComponentModel;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Linq;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Filter item represents checkboxes display in manage sheet filter menu
    /// </summary>
    public partial class ManageSheetFilterItem : ObservableObject, IEMRecordFilter
    {
        [ObservableProperty]
        private bool _isSelected;

        public string Name { get; }
        public string Value { get; }

        /// <summary>
        /// Items built from raw record values are always enabled; only picklist-based items can be
        /// disabled.
        /// </summary>
        public bool IsEnabled { get; }

        // Construct from a metadata provider picklist entry
        public ManageSheetFilterItem(PicklistEntry entry)
        {
            Name = entry.Label;
            Value = entry.Name;
            // Inactive picklist entries stay listed but disabled.
            IsEnabled = entry.Active;
        }

        // Constructed from a dataservice query result
        public ManageSheetFilterItem(string displayName, string rawValue)
        {
            Name = displayName;
            Value = rawValue;
            IsEnabled = true;
        }

        public void Reset() => IsSelected = false;
    }
}
