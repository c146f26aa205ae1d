/*
 * An empty observable view model that adds no state or behavior of its own.
 */
namespace SeltaVo.ViewModel.ConsentCapture
{
    public class VMConsentGap : TortenexObservableObject
    {
        public VMConsentGap()
        {
        }
    }
}
