/*
 * Leaf node returning one part result chosen by a 1-based index: PartID 3 reads FunctionItems[2],
 * and an index larger than the list count throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.Validation.SearchFilter
{
    public class FilterFunctionItemResult : BaseFilterFunction                                                    
    {
        public FilterFunctionItemResult() : base()
        {
        }

        public int? PartID
        {
            get;
            set;
        }

        public override bool Result(List<bool> FunctionItems)
        {
            // The index is set by the parser from the digits it reads.
            if (!PartID.HasValue)
            {
                throw new FilterFunctionExecption("Index not set for Part");
            }
            if (PartID.Value > FunctionItems.Count)
            {
                throw new FilterFunctionExecption("Index out of range");
            }

            return FunctionItems[PartID.Value - 1];
        }
    }
}
