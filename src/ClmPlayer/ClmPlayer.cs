/*
 * Declares the delegate for a new slide: ids, media type, present state and stamp flag.
 */
using ClmPlayer.View.Controls;
using ClmPlayer.ViewModel;

namespace ClmPlayer
{
    public delegate void NewSlideDelegate(string presId, string mobilePresId, string keyMessageId, string slideMediaType, Tortenex.CrmDesktop.Common.Features.ClmPresentState presentState, bool stampLastOpened);
}
