/*
 * Declares a single operation that views an MCall.
 */
using SeltaVo.Model;

namespace SeltaVo.Utils
{
    public interface IViewCallHelper
    {
        void ViewCall(MCall call);
    }
}
