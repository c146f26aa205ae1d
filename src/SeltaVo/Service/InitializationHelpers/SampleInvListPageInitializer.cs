/*
 * Sample inventory list initializer: navigating to the page returns a new VMMySampleList and
 * ignores the page type and parameter, and navigating away does nothing.
 */
using System;
using System.Threading.Tasks;
using SeltaVo.ViewModel.MySample;


namespace SeltaVo.Service.InitializationHelpers
{
    public class SampleInvListPageInitializer : IPageInitializer
    {
        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            SampleInvListPageResult result = new SampleInvListPageResult();
            result.VMSampleInvList = new VMMySampleList();
            return result;
        }

        public Task NavigateFromPage(BaseInitializationResult result)
        {
            return Task.CompletedTask;
        }
    }
}
