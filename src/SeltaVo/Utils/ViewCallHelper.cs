/*
 * Implements IViewCallHelper by handing the call to VMCallUtils.ViewCall.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;


namespace SeltaVo.Utils
{
	public class ViewCallHelper : IViewCallHelper
	{
        public void ViewCall(MCall call)
        {
            VMCallUtils.ViewCall(call);
		}
	}
}
