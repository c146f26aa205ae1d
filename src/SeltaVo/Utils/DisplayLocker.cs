/*
 * Keeps the display awake by calling RequestActive and RequestRelease on one shared
 * DisplayRequest, and counts active requests in _requests. Both methods do their work through
 * ThreadingUtil.RunOnUI. UnlockScreen does nothing while the count is zero, so each unlock should
 * pair with an earlier LockScreen.
 */
using Windows.System.Display;

namespace SeltaVo.Utils
{
    public sealed class DisplayLocker
    {
        private static DisplayRequest _displayRequest;
        private static int _requests = 0;

        public static void LockScreen()
        {
            ThreadingUtil.RunOnUI(() =>
            {
                if (_displayRequest == null)
                {
                    _displayRequest = new DisplayRequest();
                }

                _displayRequest.RequestActive();

                // The count is raised inside the UI callback, after RequestActive, so it tracks
                // requests actually made.
                _requests++;
            });
        }

        public static void UnlockScreen()
        {
            // The count is checked before the callback is queued; with no outstanding lock there
            // is nothing to release.
            if (_requests > 0)
            {
                ThreadingUtil.RunOnUI(() =>
                {
                    if (_displayRequest == null)
                    {
                        _displayRequest = new DisplayRequest();
                    }

                    _requests--;

                    _displayRequest.RequestRelease();
                });
            }
        }
    }
}
