/*
 * Button that can show a MaskInputProgressRing built over itself, with at most one ring tracked in
 * _prgRing. StartProgressRing creates and starts it, while StopProgressRing and the Unloaded
 * handler stop and drop it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Controls;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;

namespace SeltaVo.View.Controls.ConnectedMode
{
    public class ProgressRingButton : Button
    {
        MaskInputProgressRing _prgRing;

        public ProgressRingButton()
          : this(new SolidColorBrush(Microsoft.UI.Colors.White))
        {
        }

        public ProgressRingButton(SolidColorBrush ringColor)
        {
            this.Unloaded += ButtonUnloaded;
            // A null brush falls back to white, as the parameterless constructor does; the ring
            // size defaults to 25.
            ProgressRingColor = ringColor ?? new SolidColorBrush(Microsoft.UI.Colors.White);
            ProgressRingSize = 25.0;
        }

        public SolidColorBrush ProgressRingColor { get; set; }
        public double ProgressRingSize { get; set;}

        /// <summary>
        /// By default does nothing while offline, and a call while a ring is showing is ignored, so
        /// rings do not stack.
        /// </summary>
        public void StartProgressRing(bool startWhenInterentON = true)
        {
            if (startWhenInterentON && !SeltaVo.Sync.CommFunc.IsInternet())
            {
                return;
            }

            if (IsShowingProgressRing()) return;

            _prgRing = new MaskInputProgressRing(this, 0, ProgressRingSize);
            _prgRing.RingColor = ProgressRingColor;
            _prgRing.StartProgressRing();
        }

        public void StopProgressRing()
        {
            if (IsShowingProgressRing())
            {
                _prgRing.StopProgressRing();
                _prgRing = null;
            }
        }

        public bool IsShowingProgressRing()
        {
            // Null check first, since the ring is dropped after each stop.
            return _prgRing!=null && _prgRing.IsShowingProgressRing();
        }

        private void ButtonUnloaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so it runs only once for this button.
            this.Unloaded -= ButtonUnloaded;

            if (_prgRing != null)
            {
                _prgRing.StopProgressRing();
                _prgRing = null;
            }
        }
    }
}
