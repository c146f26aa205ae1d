/*
 * Orders picklist entries by ascending label, using the label's own CompareTo, for Comparer-based
 * sorts of challenges.
 */
using System.Collections.Generic;
using SeltaVo.Sync.Align;

namespace SeltaVo.ViewModel.Align
{
    /// <summary>
    /// Sorts picklist entries (challenges) by their label.
    /// </summary>
    public class ChallengeSorter : Comparer<PicklistEntry>
    {
        public override int Compare(PicklistEntry x, PicklistEntry y)
        {
            if (x.label.CompareTo(y.label) != 0)
            {
                return x.label.CompareTo(y.label);
            }

            // Equal labels compare as equal, since no secondary key breaks ties.
            return 0;
        }
    }
}
