/*
 * Hosts a TapToSign control in a popup sized to the app window so callers can open it and read
 * back its strokes. Accepting in the control closes the popup, and every popup close is passed on
 * through EventClose.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
    internal class TapToSignPopup
    {
        private TapToSign _tapToSign;
        private Popup _popup;

        public event EventHandler EventClose;

        public TapToSignPopup(VMBase vm, string strokes, bool hideSigneePanel = false)
        {
            // The size comes from the window bounds once, here, and does not follow later window
            // resizes.
            _tapToSign = new TapToSign(vm, strokes, hideSigneePanel)
            {
                Width = App.Window.Bounds.Width,
                Height = App.Window.Bounds.Height
            };

            _popup = new Popup
            {
                Child = _tapToSign,
                XamlRoot = App.XamlRoot
            };

            _tapToSign.EventAccept += (s, e) =>
            {
                _popup.IsOpen = false;
            };

            _popup.Closed += (s, e) =>
            {
                // The null check avoids an exception when no one has subscribed. The sender passed
                // on is the popup, not this wrapper.
                if (EventClose != null)
                    EventClose(s, EventArgs.Empty);
            };
        }

        public void Show()
        {
            _tapToSign.ClearResize();
            _popup.IsOpen = true;
        }

        /// <summary>
        /// This is meant to be read after EventClose fires. It returns whatever the control holds
        /// at that moment.
        /// </summary>
        public string GetStrokes()
        {
            return _tapToSign.Strokes;
        }
    }
}
