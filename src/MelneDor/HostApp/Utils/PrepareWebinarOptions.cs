/*
 * Turns a meeting's data into a WebinarOptions object and can render those options as readable
 * text. Prepare replaces Options on every call, so earlier settings never carry over. IsWebinar
 * and ShowWebinarOptions read whatever the last Prepare call, or the constructor, left in place.
 */
using System;
using System.Linq;
using System.Text;
using MelneDor.Common.Wrappers.ZoomSdk;
using static MelneDor.HostApp.Applications.Models.RemoteMeetingModel;

namespace MelneDor.HostApp.Utils
{
	public class PrepareWebinarOptions : IPrepareWebinarOptions
	{
		public WebinarOptions Options { get; private set; }

		// ctor
		public PrepareWebinarOptions()
		{
			// start out with disablement - and defaults are all disabled...
			this.Options = new WebinarOptions() { IsWebinar = false };
		}

		public bool IsWebinar
		{
			get
			{
				return this.Options.IsWebinar;
			}
		}

		public void Prepare(MeetingData data)
		{
			// start out with disablement - and defaults are all disabled...
			this.Options = new WebinarOptions() { IsWebinar = false };

			// The meeting type is matched case-insensitively through ToUpper; null data or a null
			// type leaves the non-webinar defaults.
			if (data?.MeetingType?.ToUpper() == "WEBINAR")
			{
				this.Options.IsWebinar = true;
				// Four options come from the meeting's permissions, and the six below are fixed
				// whatever the data says.
				this.Options.HostUserNameDisplay = data.HostFullName ?? string.Empty;
				this.Options.AllowChat = this.GetPermissionFromKeyword(data, "CHAT");
				this.Options.AllowPrivateChat = this.GetPermissionFromKeyword(data, "PRIVATE_CHAT");
				this.Options.AllowPanelistOnHold = this.GetPermissionFromKeyword(data, "ATTENDEE_HOLD");
				this.Options.AllowChime = this.GetPermissionFromKeyword(data, "ENTER_EXIT_CHIME");

				this.Options.AllowInvitation = false;
				this.Options.AllowQandA = true;
				this.Options.AllowLeaveWebinar = false;
				this.Options.AllowPoll = false;
				this.Options.AllowReaction = false;
				this.Options.AllowRecording = true;
			}
		}

		/// <summary>
		///  SHOW WEBINAR OPTIONS - create an output string and see - FYI to be called after RemoteMeeting._meetingData is set...
		/// </summary>
		public string ShowWebinarOptions()
		{
			// The text begins and ends with a blank line, so it stands apart in a log.
			var sb = new StringBuilder();
			sb.AppendLine();

			var opts = this.Options;
			if (opts != null && opts.IsWebinar == true)
			{
				sb.AppendLine("This is a WEBINAR with the following options:");

				sb.AppendLine($"{nameof(opts.AllowChat)} = {opts.AllowChat}");
				sb.AppendLine($"{nameof(opts.AllowPrivateChat)} = {opts.AllowPrivateChat}");
				sb.AppendLine($"{nameof(opts.AllowPanelistOnHold)} = {opts.AllowPanelistOnHold}");
				sb.AppendLine($"{nameof(opts.AllowChime)} = {opts.AllowChime}");
				sb.AppendLine($"{nameof(opts.AllowInvitation)} = {opts.AllowInvitation}");
				sb.AppendLine($"{nameof(opts.AllowQandA)} = {opts.AllowQandA}");
				sb.AppendLine($"{nameof(opts.AllowLeaveWebinar)} = {opts.AllowLeaveWebinar}");
				sb.AppendLine($"{nameof(opts.AllowPoll)} = {opts.AllowPoll}");
				sb.AppendLine($"{nameof(opts.AllowReaction)} = {opts.AllowReaction}");
				sb.AppendLine($"{nameof(opts.AllowRecording)} = {opts.AllowRecording}");
			}
			else
			{
				sb.AppendLine("Input is null OR this is NOT A WEBINAR, and there are no webinar options available.");
			}
			sb.AppendLine();

			return sb.ToString();
		}

		/// <summary>
		/// True only when some permission's Name equals the keyword exactly (case-sensitive); null
		/// Permissions gives false.
		/// </summary>
		private bool GetPermissionFromKeyword(MeetingData data, string keyword)
		{
			if (data.Permissions == null || string.IsNullOrEmpty(keyword))
			{
				return false;
			}
			return data.Permissions.Any(x => x.Name == keyword);
		}
	}
}
