/*
 * Part of the jump-to-attendee control: an Attendees dependency property that holds the attendee
 * view models of a call and can be bound from XAML, with OnAttendeesChanged running each time the
 * property value changes.
 */
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI.Xaml;
using System.Collections;
using System.Collections.Generic;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class JumpToAttendee : SeltaVo.View.UserControlBase
    {
        #region Dependecy Properties
        public static readonly DependencyProperty AttendeesProperty = DependencyProperty.Register(nameof(Attendees), typeof(IList<VMCallEntity>), typeof(JumpToAttendee), new PropertyMetadata(null, OnAttendeesChanged));

        public IList<VMCallEntity> Attendees
        {
            get => (IList<VMCallEntity>)GetValue(JumpToAttendee.AttendeesProperty);
            set => SetValue(JumpToAttendee.AttendeesProperty, value);
        }
        #endregion
    }
}
