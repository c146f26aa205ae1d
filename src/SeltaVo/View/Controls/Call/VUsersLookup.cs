/*
 * Declares UserSelected, raised with null event arguments by a helper that skips raising when no
 * handler is attached.
 */
using System;

namespace SeltaVo.View.Controls.Call
{
    public partial class VUsersLookup
    {
        public event EventHandler<EventArgs> UserSelected;
        
        private void OnUserSelected()
        {
            if (UserSelected != null)
            {
                UserSelected(this, null);
            }
        }
    }
}
