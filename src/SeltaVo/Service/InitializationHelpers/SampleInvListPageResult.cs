/*
 * Result for the sample inventory list page, carrying that page's view model.
 */
using SeltaVo.ViewModel.MySample;

namespace SeltaVo.Service.InitializationHelpers
{
    public class SampleInvListPageResult: BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get { return PageTypeEnum.VSampleInventoryListPage; }
        }

        public VMMySampleList VMSampleInvList { get; set; }
    }
}
