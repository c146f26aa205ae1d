/*
 * Supplies navigation JavaScript to inject and processes navigation requests from script or keys.
 * allowedActions defaults to null.
 */
using Windows.System;

namespace ClmPlayer.Utils;

public interface IPresentModeNavigationControls
{
    string GetInjectableJS();
    string GetRemoteClmInjectableJS();
    bool ProcessNaviJSRequest(string request);
    bool ProcessNaviKey(VirtualKey key, VirtualKeyModifiers modifierKeys, Actions[] allowedActions = null);
    void CleanUp();
}
