/*
 * Event arguments carrying a navigation action and a flag handlers set to cancel it.
 */
using ClmPlayer.View.Userctrls.KeyMessageContentItems;
using Metadata;
using System;


namespace ClmPlayer.Interfaces
{
    public class BeforeProcessNaviActionEventArgs: EventArgs
    {
        public ClmPlayer.Utils.Actions eAction;
        public bool isCancelled;
    }
}
