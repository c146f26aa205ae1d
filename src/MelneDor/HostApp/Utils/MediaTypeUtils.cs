/*
 * Classifies the downloaded content of a CLM key message into a MediaType by inspecting files on
 * disk, then uses that result to decide whether a presentation counts as a PowerPoint or website
 * presentation. Detection first looks in the key message folder given by the download status
 * manager. It falls back to a subfolder named after the media file name without its extension when
 * that folder is empty or holds none of the fixed default file names. The "valid" PowerPoint
 * checks are also gated by a feature flag. GetPowerPointFile finds the actual file using a folder
 * built from the file system service's media folder and the key message id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Utils
{

	public class MediaTypeUtils : IMediaTypeUtils, IMediaTypeHelper
	{
		private readonly IFileSystemService _fileSystemService;
		private readonly IKeyMessageDownloadStatusManager _keyMessageDownloadStatus;
		private readonly ILogWrapper _logger;
		private readonly IFeatureFlags _featureFlags;

		public MediaTypeUtils(
		  IFileSystemService fileSystemService,
		  ILogWrapper logger,
		  IFeatureFlags featureFlags,
		  IKeyMessageDownloadStatusManager keyMessageDownloadStatus)
		{
			_fileSystemService = fileSystemService;
			_keyMessageDownloadStatus = keyMessageDownloadStatus;
			_logger = logger;
			_featureFlags = featureFlags;
		}

		/// <summary>
		/// True only when the presentation exists, its initial status load has been triggered and
		/// it has exactly one key message; a null KeyMessages makes the comparison null == 1, which
		/// is false.
		/// </summary>
		public bool HasMinPowerPointRequirements(
		  IMediaLibraryClmPresentationViewModel pres)
		{
			return pres != null && pres.HasInitialStatusLoadBeenTriggered && pres.KeyMessages?.Count == 1;
		}

		public bool IsPowerPointPresentation(
		  IMediaLibraryClmPresentationViewModel pres)
		{
			if (!HasMinPowerPointRequirements(pres))
				return false;
			// The requirements above guarantee exactly one key message, so Any just classifies
			// that single message.
			return pres.KeyMessages.Any(x => (this.GetKeyMessageMediaType(x) == MediaTypeUtils.MediaType.PowerPoint));
		}

		public bool IsWebsitePresentation(IMediaLibraryClmPresentationViewModel pres)
		{
			// The content decision is left to ClmHelperService; unlike the PowerPoint checks, any
			// nonzero number of key messages is accepted.
			return pres != null && pres.HasInitialStatusLoadBeenTriggered && pres.KeyMessages != null && pres.KeyMessages.Count != 0 && ClmHelperService.IsWebsitePresentationSupported(pres.KeyMessages);
		}

		/// <summary>
		/// Needs the PowerPoint feature flag, exactly one key message and no sub-presentations; a
		/// null or an empty SubPresentationIds both pass.
		/// </summary>
		public bool IsValidPowerPointPresentation(LogicalPresentation pres)
		{
			return this._featureFlags.IsPowerPointEnabled && pres != null && pres.KeyMessages != null && pres.KeyMessages.Count == 1 && (pres.SubPresentationIds == null || pres.SubPresentationIds.Count <= 0) && this.GetKeyMessageMediaType(pres.KeyMessages.FirstOrDefault<LogicalKeyMessage>()) == MediaTypeUtils.MediaType.PowerPoint;
		}

		/// <summary>
		/// Same rules as the LogicalPresentation overload, except that sub-presentations are judged
		/// by SubPresKeyMessages and the initial status load must have been triggered.
		/// </summary>
		public bool IsValidPowerPointPresentation(
		  IMediaLibraryClmPresentationViewModel pres)
		{
			return this._featureFlags.IsPowerPointEnabled && pres != null && pres.HasInitialStatusLoadBeenTriggered && pres.KeyMessages != null && pres.KeyMessages.Count == 1 && (pres.SubPresKeyMessages == null || pres.SubPresKeyMessages.Count <= 0) && this.GetKeyMessageMediaType(pres.KeyMessages.FirstOrDefault<LogicalKeyMessage>()) == MediaTypeUtils.MediaType.PowerPoint;
		}

		/// <summary>
		/// Every failure path, including exceptions (which are logged), ends in MediaType.Invalid.
		/// </summary>
		public MediaTypeUtils.MediaType GetKeyMessageMediaType(
		  LogicalKeyMessage keyMsg)
		{
			try
			{
				if (keyMsg == null || string.IsNullOrEmpty(keyMsg.KeyMessageId))
					return MediaTypeUtils.MediaType.Invalid;

				var mediaFolder = _keyMessageDownloadStatus.GetKeyMessageFolderPath(keyMsg);
				// This is only needed for the fallback below; with no MediaFileName the subfolder
				// name is empty.
				string keyMsgFolder = _fileSystemService.BuildPath(mediaFolder, GetKeyMessageMediaFolderName(keyMsg));
				if (!_fileSystemService.FolderExists(mediaFolder))
				{
					return MediaTypeUtils.MediaType.Invalid;
				}

				FileInfo[] folderContents = _fileSystemService.GetFolderContents(mediaFolder);

				// A PowerPoint file in the top folder wins at once, before any name matching.
				if (folderContents != null && folderContents.Any(x => isPowerPointFile(x)))
				{
					return MediaTypeUtils.MediaType.PowerPoint;
				}

				// Fallback: when the top folder is empty or has none of index.html, image.png,
				// pdf.pdf and video.mp4, its contents are replaced by the subfolder's; a top
				// folder holding any of those names is used as it is.
				if (folderContents == null || folderContents.Count() == 0 || !folderContents.Any(x => _alternateNamingFileNames.Contains(x.Name.ToLower())))
				{
					if (!_fileSystemService.FolderExists(keyMsgFolder))
					{
						return MediaTypeUtils.MediaType.Invalid;
					}
					folderContents = _fileSystemService.GetFolderContents(keyMsgFolder);
					if (folderContents == null || folderContents.Count() == 0)
					{
						return MediaTypeUtils.MediaType.Invalid;
					}
				}


				// List order breaks ties, so a folder holding both index.html and video.mp4 is
				// reported as HTML.
				List<MediaType> mediaTypes = new List<MediaType>
				{
					MediaType.HTML,
					MediaType.Image,
					MediaType.PDF,
					MediaType.Video
				};

				foreach (MediaType mediaType in mediaTypes)
				{
					List<string> ValidFileName = this.getValidMediaFileNames(keyMsg, mediaType);

					// File names are lowered before comparison; the candidate names are lowercase
					// as well (fixed literals, or generated names passed through ToLower).
					if (folderContents.Any(x => ValidFileName.Contains(x.Name.ToLower())))
					{
						return mediaType;
					}
				}

				// Catches PowerPoint files that appear only in the substituted subfolder, since
				// the top folder was already checked above.
				if (folderContents != null && folderContents.Any(x => isPowerPointFile(x)))
				{
					return MediaTypeUtils.MediaType.PowerPoint;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
			return MediaTypeUtils.MediaType.Invalid;
		}
		
		private bool isPowerPointFile(FileInfo file)
		{
			if (file == null || string.IsNullOrEmpty(file.Name))
			{
				return false;
			}
			
			// Case-insensitive suffix match against each supported PowerPoint extension.
			foreach (var ppExt in ConstantsClm.SupportedPowerPointFileExtensions)
			{
				if (file.Name.EndsWith(ppExt, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Returns the fixed default name for the type, plus the media file name's stem joined with
		/// each supported extension when the key message has a media file name. For example,
		/// MediaFileName "Intro.zip" with a video extension "mp4" yields "video.mp4" and
		/// "intro.mp4".
		/// </summary>
		private List<string> getValidMediaFileNames(LogicalKeyMessage keymsg, MediaType mediaType)
		{
			var result = new List<string>();
			List<string> mediaExtensions = null;

			switch (mediaType)
			{
				case MediaType.HTML:
				{
					result.Add("index.html");
					mediaExtensions = ConstantsClm.SupportedHTMLFileExtensions;
				}
				break;
				case MediaType.Image:
				{
					result.Add("image.png");
					mediaExtensions = ConstantsClm.SupportedPictureFileExtensions;
				}
				break;
				case MediaType.PDF:
				{
					result.Add("pdf.pdf");
					mediaExtensions = ConstantsClm.SupportedPDFFileExtensions;
				}
				break;
				case MediaType.Video:
				{
					result.Add("video.mp4");
					mediaExtensions = ConstantsClm.SupportedVideoFileExtensions;
				}
				break;
			}
			if (keymsg != null && !string.IsNullOrEmpty(keymsg.MediaFileName))
			{
				var mediaDir = GetKeyMessageMediaFolderName(keymsg);
				if (!string.IsNullOrEmpty(mediaDir))
				{
					// Each of the four handled cases sets mediaExtensions, and
					// GetKeyMessageMediaType passes only those four types.
					foreach (string ext in mediaExtensions)
					{
						result.Add($"{mediaDir}.{ext}".ToLower());
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike GetKeyMessageMediaType, the folder here comes from the file system service's
		/// MediaFolder and the key message id, not from the download status manager.
		/// </summary>
		public FileInfo GetPowerPointFile(LogicalKeyMessage keyMsg)
		{
			if (keyMsg == null || string.IsNullOrEmpty(keyMsg.KeyMessageId))
			{
				return null;
			}
			var keyMsgFolder = _fileSystemService.BuildPath(_fileSystemService.MediaFolder, keyMsg.KeyMessageId);
			string mediaSubFolder = this._fileSystemService.BuildPath(keyMsgFolder, GetKeyMessageMediaFolderName(keyMsg));

			if (!_fileSystemService.FolderExists(keyMsgFolder))
			{
				return null;
			}

			FileInfo[] fileInfos = _fileSystemService.GetFolderContents(keyMsgFolder);
			// The subfolder is used only when the top folder is empty, not when it merely lacks a
			// PowerPoint file.
			if (fileInfos == null || fileInfos.Count() == 0)
			{
				if (!_fileSystemService.FolderExists(mediaSubFolder))
				{
					return null;
				}
				fileInfos = _fileSystemService.GetFolderContents(mediaSubFolder);
				if (fileInfos == null || fileInfos.Count() == 0)
				{
					return null;
				}
			}

			IEnumerable<FileInfo> files = new List<FileInfo>();
			// Extensions are tried in list order, and the first one with a match returns its first
			// file, so the list order sets priority when several files are present.
			foreach (var pptExt in ConstantsClm.SupportedPowerPointFileExtensions)
			{
				files = fileInfos.Where(x => x.Name.EndsWith(pptExt, StringComparison.InvariantCultureIgnoreCase));
				if (files.Count() > 0)
				{
					return files.FirstOrDefault();
				}
			}
			return null;
		}

		/// <summary>
		/// "Deck.pptx" gives "Deck"; a null key message or an empty media file name gives an empty
		/// string.
		/// </summary>
		public string GetKeyMessageMediaFolderName(LogicalKeyMessage keyMsg)
		{
			if (keyMsg != null && !string.IsNullOrEmpty(keyMsg.MediaFileName))
			{
				return Path.GetFileNameWithoutExtension(keyMsg.MediaFileName);
			}
			return string.Empty;
		}
        /// <summary>
        /// If any one of these names is found in the key message folder, detection stays in that
        /// folder.
        /// </summary>
        private static List<string> _alternateNamingFileNames = new List<string>
        {
            "index.html",
            "image.png",
            "pdf.pdf",
            "video.mp4",
        };
		

		/// <summary>
		/// Invalid is the default (zero) value and is returned whenever classification fails.
		/// </summary>
		public enum MediaType
		{
			Invalid,
			Image,
			HTML,
			Video,
			PDF,
			PowerPoint
		}
	}
}
