using Microsoft.UI.Xaml.Controls.Primitives;

namespace SeltaVo.View.EM.General;

/// <summary>
/// A page shown inside a popup keeps the popup handle so it can close itself, and leaves its
/// outcome in EndResult for the host page to read once the popup has closed.
/// </summary>
public interface IGenericPagePopup {
    // popup page will own the popup via the handle
    public Popup PopupHandle { get; set; }

    // the popup when closed, host page will pickup the result
    public object EndResult { get; set; }
}
