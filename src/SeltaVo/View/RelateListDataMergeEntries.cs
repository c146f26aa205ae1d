using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SeltaVo.Sync.AutoSyncMerge;
using CommonServiceLocator;

namespace SeltaVo.View
{
    /// <summary>
    /// Monitors for data merge events caused by user operations originating
    /// from the related-lists page, helping the app refresh other data only once per session when needed.
    /// </summary>
    public class RelateListDataMergeEntries
    {
        public RelateListDataMergeEntries()
        {

        }

        /// <summary>
        /// Indicates whether user modified data, such as My Setup,
        /// that happens to affect the shared relateListEntries variable contents.
        /// </summary>
        private bool MergeHappened
        {
            get
            {
                bool ret = false;
                lock (_lock)
                {
                    ret = _mergeHappened;
                }

                return ret;
            }

            set
            {
                // An unchanged value returns before taking the lock, so repeated writes of the
                // same value cost nothing.
                if (_mergeHappened == value)
                    return;

                lock (_lock)
                {
                    _mergeHappened = value;
                }
            }
        }
        private bool _mergeHappened;

        /// <summary>
        /// Whenever the OnDataMergeOccurred event occurs, the view module registers
        /// the changed SOBJ names in this set. Any time the user is viewing a
        /// related list page where one of the changed SOBJ names appears in its entries,
        /// the flag is set.
        /// </summary>
        private readonly HashSet<string> _monitorRelatedListSObjs = [];

        /// <summary>
        /// Provides thread-safe access to _mergeHappened.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Returns true if a merge happened.
        /// NOTE:  Only call this when window shuts down because of thread safety.
        /// </summary>
        public bool IsMergeHappended(bool resetAfterRead = true)
        {
            // With the default resetAfterRead the flag is read and cleared together, so a second
            // call returns false until another matching merge arrives.
            var ret = MergeHappened;

            if (ret && resetAfterRead)
                MergeHappened = false;

            return ret;
        }

        /// <summary>
        /// Unhooks before clearing the flag, so a merge arriving during cleanup cannot set it again
        /// afterwards.
        /// </summary>
        public void Cleanup()
        {
            DataMergeHook(false);
            MergeHappened = false;
        }
        private void DataMergeOccurredCallback(HashSet<string> obj)
        {
            // A null or empty change set can never intersect the monitored names, so it is
            // ignored.
            if (obj is null || obj.Count == 0)
                return;

            // Checks the flag first, so the intersection runs only while no merge has been
            // recorded yet.
            if (!MergeHappened && _monitorRelatedListSObjs.Intersect(obj).Any())
            {
                // important:  Only set merge happened if something changed, once.  This prevents
                // infinite binding between this callback and the Users/Me screen where MergeHappened
                // is reset and new data merge callback happens.
                MergeHappened = true;
            }
        }

        private void DataMergeHook(bool setHook)
        {
            // With no merge manager resolved, no hook is set and the flag is never raised by
            // merges.
            var hootSuiteMergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            if (hootSuiteMergeManager is null)
                return;

            if (setHook)
            {
                hootSuiteMergeManager.OnDataMergeOccurred += DataMergeOccurredCallback;
                return;
            }

            // remove hook
            hootSuiteMergeManager.OnDataMergeOccurred -= DataMergeOccurredCallback;
        }

        /// <summary>
        /// The list of SObj names that when merged should cause us to
        /// set MergeHappened indicating to other pages that switching to
        /// the page can cause a refresh.  Also registers to listen for
        /// the merges, if any names are set.
        /// </summary>
        public void SetMonitorSObjs(IEnumerable<string> relatedListSObjNames)
        {
            // The monitored set is replaced, not extended; names from an earlier call are dropped.
            _monitorRelatedListSObjs.Clear();

            // A null sequence is treated as empty, which leaves the set empty and skips hooking.
            if (relatedListSObjNames is not null)
            {
                foreach (var x in relatedListSObjNames)
                    _monitorRelatedListSObjs.Add(x);
            }

            // only hook when there's a reason to do so.
            if (_monitorRelatedListSObjs.Count > 0)
                DataMergeHook(true);
        }

    }
}
