/*
 * Pairs one sample limit with a set of child product ids; the set is created with the object and
 * filled by callers in place.
 */
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    internal class GroupedProductSampleLimits
    {
        public ISet<string> ChildProductIds
        {
            get
            {
                return _childProductIds;
            }
        }
        private ISet<string> _childProductIds = new HashSet<string>();
        public MSampleLimit SampleLimit { get; set; }
    }
}
