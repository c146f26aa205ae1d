/*
 * Links a control describe config to the page that owns it; the page can be reassigned, while the
 * config is fixed at construction.
 */
using SeltaVo.View.Metadata;

namespace SeltaVo.View
{    
    public class TortenexControl
    {
        public TortenexPage ParentPage { get; set; }
        public DescribeControlConfig DescribeControl { get; }

        public TortenexControl(DescribeControlConfig describeControlControl, TortenexPage parentPage)
        {
            DescribeControl = describeControlControl;
            ParentPage = parentPage;
        }
    }    
}
