/*
 * Declares the completed, cancelled and back events of the ship-to selection control, each raised
 * by a private helper that does nothing when no handler is attached.
 */
using System;

namespace SeltaVo.View.Controls.Call
{
    public partial class VSelectShipTo
    {
        public event EventHandler<EventArgs> Completed;
        private void OnCompleted()
        {
            if (Completed != null)
            {
                // Handlers receive null rather than EventArgs.Empty as the event arguments, so
                // they must not read from e.
                Completed(this, null);
            }
        }

        public event EventHandler<EventArgs> Cancelled;
        private void OnCancelled()
        {
            if (Cancelled != null)
            {
                Cancelled(this, null);
            }
        }

        public event EventHandler<EventArgs> BackClicked;
        private void OnBackClicked()
        {
            if(BackClicked != null)
            {
                BackClicked(this, null);
            }
        }
    }
}
