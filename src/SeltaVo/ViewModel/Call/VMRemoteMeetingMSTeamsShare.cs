/*
 * View model for a sharing dialog whose owner awaits WaitAsync until Close completes it with true;
 * repeated Close calls have no further effect.
 */
using System.Threading.Tasks;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call
{
    public class VMRemoteMeetingMSTeamsShare : TortenexObservableObject
    {
        private readonly TaskCompletionSource<bool> _completion = new();
        public VMRemoteMeetingMSTeamsShare()
        {
        }

        public void Close() => _completion.TrySetResult(true);
        public Task<bool> WaitAsync() => _completion.Task;
    }
}
