/*
 * Times one send-presentation flow with two stopwatches and uploads the figures as a single
 * metrics log. InitSendPresentationLog must be called first, because it resets state and creates
 * the SendPresentationLogInfo record; before that, each of the other calls returns without effect.
 * The overall stopwatch runs from Init to OnSendPresentationCompleted, and
 * OnRecentAccountsInitiated samples it along the way. OnGenerateShortLink(true) and
 * OnGenerateShortLink(false) bracket the short-URL request with the second stopwatch. Completion
 * stops both stopwatches and passes the formatted values to an IEngageLogUploadService taken from
 * the service locator.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services
{
	public class SendPresentationLogService : ISendPresentationLogService
	{
		private ILogWrapper _logger;
		private SendPresentationLogInfo _sendPresentationLogInfo;
		private Stopwatch _sendPresentationStopwatch = new Stopwatch();
		private Stopwatch _generateShortUrlStopwatch = new Stopwatch();

		public SendPresentationLogService(ILogWrapper logger)
		{
			_logger = logger;
		}

		public void InitSendPresentationLog(string accountSelectionSetting)
		{
			Clear();
			// Restart sets the elapsed time to zero and starts it, so the time from a previous
			// flow does not carry over.
			_sendPresentationStopwatch.Restart();
			_sendPresentationLogInfo = new SendPresentationLogInfo(accountSelectionSetting);
		}

		public void OnRecentAccountsInitiated()
		{
			if (_sendPresentationLogInfo == null)
				return;

			// Records the total time since Init rather than a separate interval; a call made 1.5 s
			// after Init stores 1.5.
			_sendPresentationLogInfo.RecentAccountsInitTimeInSeconds = _sendPresentationStopwatch.Elapsed.TotalSeconds;
		}

		public void OnGenerateShortLink(bool isRequestStarted)
		{
			if(isRequestStarted)
				this.OnShortUrlServiceRequested();
			else
				this.OnShortUrlServiceResponded();
		}
		
		private void OnShortUrlServiceRequested()
		{
			if (_sendPresentationLogInfo == null)
				return;

			// Restart rather than Start, so a repeated request measures only the latest round
			// trip.
			_generateShortUrlStopwatch.Restart();
		}

		private void OnShortUrlServiceResponded()
		{
			if (_sendPresentationLogInfo == null)
				return;

			_generateShortUrlStopwatch.Stop();
			_sendPresentationLogInfo.ShortUrlServiceRespondTimeInSeconds = _generateShortUrlStopwatch.Elapsed.TotalSeconds;
		}

		public void OnSendPresentationCompleted(bool isCancelled)
		{
			if (_sendPresentationLogInfo == null)
				return;

			_sendPresentationStopwatch.Stop();
			// Also stops the short-URL stopwatch in case no response came; the respond time
			// already stored is left as it was.
			_generateShortUrlStopwatch.Stop();
			_sendPresentationLogInfo.SendPresentationFlowTimeInSeconds = _sendPresentationStopwatch.Elapsed.TotalSeconds;
			
			this.SaveLog(isCancelled);
		}

		private void SaveLog(bool isCancelled)
		{
			try
			{
				// Reported only when account selection is enabled; "0.00" with the invariant
				// culture turns 1.234 into "1.23" with a dot separator whatever the device locale.
				string recentAccountsInitialTime = _sendPresentationLogInfo.IsAccountSelectionEnabled ? _sendPresentationLogInfo.RecentAccountsInitTimeInSeconds.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty;
				// Zero is taken to mean no short-URL response was timed, so the field is sent
				// empty instead of "0.00".
				string shortUrlServiceTime = _sendPresentationLogInfo.ShortUrlServiceRespondTimeInSeconds != 0 ? _sendPresentationLogInfo.ShortUrlServiceRespondTimeInSeconds.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty;
				string engageLinkAccountSelectionSetting = _sendPresentationLogInfo.EngageLinkAccountSelectionSetting;
				string sendPresentationFlowTime = string.Empty;

				// A cancelled flow sends an empty flow time.
				if (!isCancelled)
					sendPresentationFlowTime = _sendPresentationLogInfo.SendPresentationFlowTimeInSeconds.ToString("0.00", CultureInfo.InvariantCulture);

				string platform = _sendPresentationLogInfo.Platform;


				// Resolved at upload time; a failure to resolve or to upload is caught below and
				// logged, so completion never throws to the caller.
				IEngageLogUploadService engageLogUploadService = ServiceLocator.Current.GetInstance<IEngageLogUploadService>();
				engageLogUploadService.UploadLog(
					EngageLogMessageType.SendPresentationMetrics,
					recentAccountsInitialTime,
					shortUrlServiceTime,
					engageLinkAccountSelectionSetting,
				sendPresentationFlowTime,
				platform);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}

		private void Clear()
		{
			_generateShortUrlStopwatch?.Stop();
			_sendPresentationStopwatch?.Stop();
			_sendPresentationLogInfo = null;
		}
	}
}
