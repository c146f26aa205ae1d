/*
 * Orders AlignField values by their label alone, using the string's own CompareTo, so two fields
 * with equal labels compare as equal.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Sync.Align;

namespace SeltaVo.ViewModel.Align
{
    public class AlignFieldComparer : Comparer<AlignField>
    {
        public override int Compare(AlignField x, AlignField y)
        {
            if (x.label.CompareTo(y.label) != 0)
            {
                return x.label.CompareTo(y.label);
            }
           
            return 0;
        }
    }
}
