/*
 * Wraps another IShareProperties and forwards every member to it, changing only SendType, which
 * the constructor's flag fixes as RemoteClmInviteOnly or RemoteClm. A null inner object is
 * tolerated: the reference members then return null.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
	public class RemoteClmShareProperties : IShareProperties
	{
		private readonly IShareProperties _shareProps;
		private readonly bool _isInviteOnly;
		
		/// <summary>
		/// Neither argument is checked; both fields are readonly, so SendType cannot change after
		/// construction.
		/// </summary>
		public RemoteClmShareProperties( IShareProperties shareProps, bool isInviteOnly )
		{
			_shareProps   = shareProps;
			_isInviteOnly = isInviteOnly;
		}
		public LogicalPresentation Presentation => _shareProps?.Presentation;

		public IList<LogicalPresentationSlide> Slides => _shareProps?.Slides;

		public IList<LogicalKeyMessage> AllKeyMessages => _shareProps?.AllKeyMessages;

		public string ThumbnailPath => _shareProps?.ThumbnailPath;

		public SendPresentationType SendType => _isInviteOnly ? SendPresentationType.RemoteClmInviteOnly : SendPresentationType.RemoteClm;

		public string Link => _shareProps?.Link;

		public string CallId => _shareProps?.CallId;

		public string UserId => _shareProps?.UserId;

		/// <summary>
		/// The null-conditional makes this expression a bool?, so ?? false turns a missing inner
		/// object into false.
		/// </summary>
		public bool IsWebsitePresentation => _shareProps?.IsWebsitePresentation ?? false;
	}
}
