/*
 * Gives each manage sheet filter strategy shared selection state and change notification.
 * Subclasses expose their items through AllItems and replace them in UpdateRecords by way of
 * RebuildItems, which moves the PropertyChanged hooks from the old items to the new ones. Once
 * hooked, selecting or clearing an item raises FilterChanged, and callers then get a fresh
 * predicate from GetPredicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM
{
    public abstract class EMManageSheetFilterStrategyBase : IEMManageSheetFilterStrategy
    {
        public EMRecordFilterGroup[] Groups { get; protected set; } = Array.Empty<EMRecordFilterGroup>();

        // Helper methods that subclasses use to build and rebuild their filter groups.
        protected static EMRecordFilterGroup[] BuildGroups(params EMRecordFilterGroup?[] groups) => groups.OfType<EMRecordFilterGroup>().ToArray();

        /// <summary>
        /// While true, item property changes are ignored, so a batch of changes does not raise
        /// FilterChanged once per item.
        /// </summary>
        private bool _suppressFilterChanged;
        protected abstract IEnumerable<IEMRecordFilter> AllItems { get; }

        public event EventHandler? FilterChanged;

        public bool IsFilterApplied => AllItems.Any(f => f.IsSelected);

        /// <summary>
        /// Clears every item under suppression and then raises FilterChanged once, even if nothing
        /// was selected.
        /// </summary>
        public void Reset()
        {
            WithSuppressedNotifications(() =>
            {
                foreach (var filterItem in AllItems)
                {
                    filterItem.IsSelected = false;
                }
            });
            RaiseFilterChanged();
        }

        public abstract void UpdateRecords(IReadOnlyList<SObject> records);

        public abstract Predicate<SObject> GetPredicate();

        public virtual IEMRecordFilter? ToggleFilter => null;

        // Unhooks every filter item's change notifications, rebuilds the groups inside WithSuppressedNotifications to avoid
        // recalculate for bunches of times, then rehooks the notifications.
        protected void RebuildItems(Action rebuild)
        {
            // Only observe filter items that report property changes (ManageSheetFilterItem and EMBooleanFilterItem derive from ObservableObject).
            foreach (var inpcItem in AllItems.OfType<System.ComponentModel.INotifyPropertyChanged>())
            {
                inpcItem.PropertyChanged -= OnFilterItemChanged;
            }

            // New items are hooked only after this returns, so setting their restored selection
            // inside the rebuild raises nothing.
            WithSuppressedNotifications(rebuild);

            foreach (var inpcItem in AllItems.OfType<System.ComponentModel.INotifyPropertyChanged>())
            {
                inpcItem.PropertyChanged += OnFilterItemChanged;
            }
        }

        private void WithSuppressedNotifications(Action mutate)
        {
            _suppressFilterChanged = true;
            mutate();
            _suppressFilterChanged = false;
        }

        private void RaiseFilterChanged() => FilterChanged?.Invoke(this, EventArgs.Empty);

        private void OnFilterItemChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (_suppressFilterChanged)
            {
                return;
            }

            // The name is compared as the string IsSelected, which also matches the same property
            // on EMBooleanFilterItem; other property changes are ignored.
            if (args.PropertyName == nameof(ManageSheetFilterItem.IsSelected))
            {
                RaiseFilterChanged();
            }
        }
    }
}
