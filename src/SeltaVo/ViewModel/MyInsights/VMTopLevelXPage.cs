/*
 * Sets up an XPage basic page that uses the TopLevel entry point.
 */
namespace SeltaVo.ViewModel.MyInsights
{
    public class VMTopLevelXPage : VMXPageBasicPage
    {
        public VMTopLevelXPage() 
        {
            XPageEntryPoint = SeltaVo.Utils.JavaScriptHandler.EntryPoints.TopLevel;
        }
    }
}
