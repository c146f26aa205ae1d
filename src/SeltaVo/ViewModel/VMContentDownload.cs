/*
 * Drives the popup shown while one content record's file downloads, exposing localized labels,
 * status text and progress flags to the view. InvokeSync starts the download on a worker thread
 * with a fresh cancellation token. The cancel command fires that token, updates the status and
 * closes the popup.
 */
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Sync.Vault;

namespace SeltaVo.ViewModel
{
	public class VMContentDownload : TortenexObservableObject
	{
		private string _statusText = "";
		private IContentDownloader? _contentDownloader;
		/// <summary>
		/// Set by InvokeSync, so cancel does nothing before the first call.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		private bool _popupOpen = true;

		private double _syncProgressValue;
		private bool _isProgressRingActive;

		public SObject ContentObject { get; set; }

		public string StatusText
		{
			get { return _statusText; }
			set
			{
				_statusText = value;
				RaisePropertyChanged("StatusText");
			}
		}

		public string ErrorText => MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DOCUMENT_NOT_DOWNLOADED, MessageCatalogConstants.MSG_CAT_IPAD, "Document not downloaded");

		public double SyncProgressValue
		{
			get { return _syncProgressValue; }
			set
			{
				_syncProgressValue = value;
				RaisePropertyChanged("SyncProgressValue");
			}
		}

		public bool IsProgressRingActive
		{
			get { return _isProgressRingActive; }
			set
			{
				_isProgressRingActive = value;
				RaisePropertyChanged("IsProgressRingActive");
			}
		}

		public bool PopupOpen
		{
			get { return _popupOpen; }
			set
			{
				_popupOpen = value;
				RaisePropertyChanged("PopupOpen");
			}
		}

	

		/// <summary>
		/// Each localized label falls back to the given English text when the catalog has no entry.
		/// </summary>
		public string CancelContent => MessageManager.getMessageCatalogWithDefault("CANCEL",MessageCatalogConstants.MSG_CAT_COMMON,"Cancel");

		public string OKContent=> MessageManager.getMessageCatalogWithDefault("OK", MessageCatalogConstants.MSG_CAT_COMMON, "Ok");

		/// <summary>
		/// A new command object is created on every read.
		/// </summary>
		public RelayCommand Commandcancel__v => new RelayCommand(() => cancel());

		private void cancel()
		{
			if(cancellationTokenSource != null)
			{
				StatusText = MessageManager.getMessageCatalogWithDefault("CANCELING", MessageCatalogConstants.MSG_CAT_TABLET, "Canceling, please wait...");
				cancellationTokenSource.Cancel();
				PopupOpen = false;

			}
		}

		public string DownloadingText=> MessageManager.getMessageCatalogWithDefault("DOWNLOAD_FILE", MessageCatalogConstants.MSG_CAT_COMMON, "Download File");



		public VMContentDownload(SObject contentObject)
		{
			ContentObject = contentObject;

			// The second format argument is blank, so only the record name fills the message.
			StatusText = MessageManager.getMessageCatalogWithDefault("DOWNLOADING_MEDIA", MessageCatalogConstants.MSG_CAT_IPAD, "Downloading {0} {1}", contentObject.name__v, "");
		}

		internal async Task<bool> InvokeSync()
		{
			IsProgressRingActive = true;
			// Each call gets its own token source, so cancel affects only the latest download.
			cancellationTokenSource = new CancellationTokenSource();
			CancellationToken cancellationToken = cancellationTokenSource.Token;

			// The downloader is resolved through the service locator on first use and reused by
			// later calls.
			_contentDownloader = (_contentDownloader ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<IContentDownloader>());

			// Runs the download off the calling thread and passes the downloader's bool result
			// back to the awaiting caller.
			return await Task.Run(() =>
			{
				return _contentDownloader.DownloadContentFile(ContentObject, cancellationToken, string.Empty);
			});
		}
	}
}
