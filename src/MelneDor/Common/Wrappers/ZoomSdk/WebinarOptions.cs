/*
 * Holds webinar behaviour flags that can be set freely; the only derived flag is private chat,
 * which depends on chat.
 */
using MelneDor.Common.Applications.MeetingSettings;

namespace MelneDor.Common.Wrappers.ZoomSdk
{
	public class WebinarOptions
	{
		private bool _allowPrivateChat;
		public bool IsWebinar { get; set; }
		public string HostUserNameDisplay { get; set; }
		public bool AllowChat { get; set; }
		/// <summary>
		/// Reads true only when AllowChat is also true. The setter keeps the raw value, so turning
		/// chat back on restores the earlier private-chat choice.
		/// </summary>
		public bool AllowPrivateChat
		{
			get => AllowChat && _allowPrivateChat;
			set => _allowPrivateChat = value;
		}
		public bool AllowPanelistOnHold { get; set; }
		public bool AllowInvitation { get; set; }
		public bool AllowChime { get; set; }
		public bool AllowQandA { get; set; }
		public bool AllowLeaveWebinar { get; set; }
		public bool AllowPoll { get; set; }
		public bool AllowReaction { get; set; }
		public bool AllowRecording { get; set; }
	}
}
