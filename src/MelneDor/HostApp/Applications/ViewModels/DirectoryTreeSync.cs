using System;
using System.Collections.ObjectModel;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// Syncs an observable collection (<c>bound</c>) against the "correct" list
    /// (<c>allKnown</c>). Each dvm in <c>allKnown</c> is added to <c>bound</c> if its
    /// IsValidToShow is true, and removed otherwise, with the caller-supplied callbacks
    /// letting them keep whatever extra bookkeeping they need.
    /// </summary>
    internal static class DirectoryTreeSync
    {
        /// <summary>
        /// A single pass: onAdded runs before the item is inserted, and onRemoved runs after it is
        /// removed. Items in bound that are missing from allKnown are left as they are.
        /// </summary>
        public static void SyncMembership(
            ObservableCollection<IDirectoryViewModel> bound,
            IEnumerable<DirectoryViewModel> allKnown,
            Action<DirectoryViewModel> onAdded,
            Action<DirectoryViewModel> onRemoved)
        {
            // Set snapshot for O(1) lookup. Each child is visited once, so updating bound during
            // the loop cannot affect it.
            var boundSet = new HashSet<IDirectoryViewModel>(bound);
            foreach (var child in allKnown)
            {
                var isBound = boundSet.Contains(child);
                if (child.IsValidToShow && !isBound)
                {
                    onAdded(child);
                    bound.Add(child);
                }
                else if (!child.IsValidToShow && isBound)
                {
                    bound.Remove(child);
                    onRemoved(child);
                }
            }
        }
    }
}
