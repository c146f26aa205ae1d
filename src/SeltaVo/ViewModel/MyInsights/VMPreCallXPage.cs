/*
 * Sets up an XPage basic page that uses the PreCall entry point.
 */
namespace SeltaVo.ViewModel.MyInsights
{
    public class VMPreCallXPage : VMXPageBasicPage
    {
        public VMPreCallXPage() 
        {
            XPageEntryPoint = SeltaVo.Utils.JavaScriptHandler.EntryPoints.PreCall;
        }
    }
}
