/*
 * Declares start, allow or block, and status read of a merge, with a callback that receives a
 * string set when a merge occurs.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Sync.AutoSyncMerge
{
    public interface IAutoSyncMergeManager
    {
        void StartMergeProcess();
        void SetMergeStatus(bool Allowed);
        Action<HashSet<string>> OnDataMergeOccurred { get; set; }
        bool GetMergeSatus();
    }
}
