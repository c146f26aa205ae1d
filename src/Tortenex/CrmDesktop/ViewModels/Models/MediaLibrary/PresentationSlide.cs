/*
 * View model for one slide of a media library presentation. It wraps the presentation, slide and
 * key message records along with download and thumbnail state. The full constructor sets the
 * records, wires HasThumbnail to ThumbnailPath, and then calls UpdateThumbnailPath, which looks
 * for a thumbnail file on disk. Setting ThumbnailPath, IsDownloading or IsDownloadButtonEnabled
 * rebuilds the immutable ThumbnailData snapshot. Setting PresentationStatus recomputes
 * IsDownloadButtonEnabled, so a status change also refreshes that snapshot. Download requests go
 * to the DownloadPresentation delegate, which receives this slide.
 */
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using ReactiveUI;
using System;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using System.Reactive.Linq;
using System.IO;
using MediaType = Tortenex.CrmDesktop.Common.Features.MediaType;

namespace Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;

public class PresentationSlide : ReactiveObject
{
	/// <summary>
	/// Callback invoked with the slide to download; the slide itself performs no download.
	/// </summary>
	public delegate void DownloadPresentationDelegate(PresentationSlide pres);

	private MediaType _MediaType;
	private LogicalPresentation _Presentation;
	private LogicalPresentationSlide _Slide;
	private LogicalKeyMessage _KeyMessage;
	private DateTime? _LastOpened;
	private string _LastOpenedFormated;
	private PresentationStatus _PresentationStatus;
	private string _ThumbnailPath;
	private ThumbnailData _ThumbnailData;
	private bool _IsDownloadButtonEnabled = true;
	private bool _IsDownloading;
	private bool _ShowPowerPointIcon;
	private bool _IsSelected;
	/// <summary>
	/// Derived from ThumbnailPath. It stays null when the parameterless constructor is used, and
	/// HasThumbnail then reads false.
	/// </summary>
	private readonly ObservableAsPropertyHelper<bool> _HasThumbnail;
	private RelayCommand _downloadPresentationCommand;

	public string SlideId => Slide?.Id;
	
	public string SlideName => KeyMessage?.Name;

	public MediaType MediaType
	{
		get => _MediaType;
		private set => this.RaiseAndSetIfChangedTS(ref _MediaType, value);
	}
	/// <summary>
	/// Falls back to 0 when Slide is null.
	/// </summary>
	public double DisplayOrder => Slide?.DisplayOrder ?? 0;

	public LogicalPresentation Presentation
	{
		get => _Presentation;
		private set => this.RaiseAndSetIfChangedTS(ref _Presentation, value);
	}

	public LogicalPresentationSlide Slide
	{
		get => _Slide;
		private set => this.RaiseAndSetIfChangedTS(ref _Slide, value);
	}

	public LogicalKeyMessage KeyMessage
	{
		get => _KeyMessage;
		private set => this.RaiseAndSetIfChangedTS(ref _KeyMessage, value);
	}

	public DateTime? LastOpened 
	{
		get => _LastOpened;
		set => this.RaiseAndSetIfChangedTS(ref _LastOpened, value);
	}

	public DateTime? LastModifiedDate => Slide?.LastModified;

	public string LastOpenedFormated
	{
		get => _LastOpenedFormated;
		set => this.RaiseAndSetIfChangedTS(ref _LastOpenedFormated, value);
	}

	public PresentationStatus PresentationStatus
	{
		get => _PresentationStatus;
		set
		{
			this.RaiseAndSetIfChangedTS(ref _PresentationStatus, value);
			// Download is enabled only for NotDownloaded, UpdateNeeded and Error, and any other
			// status disables it. Because IsDownloadButtonEnabled's setter calls SetThumbnailData,
			// this also rebuilds ThumbnailData.
			IsDownloadButtonEnabled = _PresentationStatus == PresentationStatus.NotDownloaded || _PresentationStatus == PresentationStatus.UpdateNeeded || _PresentationStatus == PresentationStatus.Error;
		}
	}

	public string ThumbnailPath
	{
		get => _ThumbnailPath;
		set
		{
			this.RaiseAndSetIfChangedTS(ref _ThumbnailPath, value);
			// SetThumbnailData reads the new path, so it must run after the field is assigned.
			SetThumbnailData();
		}
	}

	public ThumbnailData ThumbnailData
	{
		get => _ThumbnailData;
		set => this.RaiseAndSetIfChangedTS(ref _ThumbnailData, value);
	}

	public DownloadPresentationDelegate DownloadPresentation { get; set; }

	public bool IsDownloadButtonEnabled
	{
		get => _IsDownloadButtonEnabled;
		set
		{
			this.RaiseAndSetIfChangedTS(ref _IsDownloadButtonEnabled, value);
			SetThumbnailData();
		}
	}

	public bool IsDownloading
	{
		get => _IsDownloading;
		set
		{
			this.RaiseAndSetIfChangedTS(ref _IsDownloading, value);
			SetThumbnailData();
		}
	}

	public bool ShowPowerPointIcon
	{
		get => _ShowPowerPointIcon;
		private set => this.RaiseAndSetIfChangedTS(ref _ShowPowerPointIcon, value);
	}

	public bool IsSelected
	{
		get { return _IsSelected; }
		set { this.RaiseAndSetIfChangedTS(ref _IsSelected, value); }
	}
	
	/// <summary>
	/// A null helper, as with the parameterless constructor, yields false.
	/// </summary>
	public bool HasThumbnail => _HasThumbnail?.Value ?? false;

	public ICommand DownloadPresentationCommand
	{
		get
		{
			// Created lazily on first read and reused afterwards.
			if (_downloadPresentationCommand == null)
			{
				_downloadPresentationCommand = new RelayCommand(downloadPres);
			}

			return _downloadPresentationCommand;
		}
	}

	public PresentationSlide()
	{
	}

	public PresentationSlide(LogicalPresentation presentation, LogicalPresentationSlide slide, LogicalKeyMessage keyMessage, MediaType mediaType, DateTime? lastOpened,
		string lastOpenedFormatted, PresentationStatus status, DownloadPresentationDelegate downloadPresentationDelegate)
	{
		Presentation = presentation;
		Slide = slide;
		KeyMessage = keyMessage;
		MediaType = mediaType;
		LastOpened = lastOpened;
		LastOpenedFormated = lastOpenedFormatted;
		// Set through the property so IsDownloadButtonEnabled is computed. The resulting snapshot
		// still holds a null path because ThumbnailPath is not set yet.
		PresentationStatus = status;
		DownloadPresentation = downloadPresentationDelegate;
		// Null or whitespace-only paths count as no thumbnail. Values are observed on the main
		// thread scheduler, and false is the initial value.
		_HasThumbnail = this.WhenAnyValue(vm => vm.ThumbnailPath)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Select(x => !String.IsNullOrWhiteSpace(x))
			.ToProperty(this, x => x.HasThumbnail, false, null);
		// Runs after the HasThumbnail pipeline exists, so the path it finds flows into
		// HasThumbnail.
		UpdateThumbnailPath();
	}

	public void UpdateThumbnailPath()
	{
		string thumbnailPath = null;
		try
		{
			string keyMsgId = KeyMessage?.KeyMessageId;
			string keyMsgCdnPath = KeyMessage?.CdnPath;
			string keyMsgFileCrc = KeyMessage?.MediaFileCrc;
			string keyMsgFileName = KeyMessage?.MediaFileName;
			// All four key message values are null when KeyMessage is null. Any exception thrown
			// by the media utilities is caught below, and the slide is then left with no
			// thumbnail.
			string path = ServiceLocator.Current.GetInstance<IMediaUtils>().GetKeyMsgMediaRootFolderPath(keyMsgId, keyMsgCdnPath, keyMsgFileCrc, keyMsgFileName);

			// Non-standard folders are checked for a fixed thumb.png. Standard ones are checked
			// for "<folder>-thumb.<ext>" for each supported picture extension.
			if (!ServiceLocator.Current.GetInstance<IMediaUtils>().IsKeyMsgUsingStandardNamingConvention(keyMsgId, keyMsgCdnPath, keyMsgFileCrc, keyMsgFileName))
			{
				if (File.Exists(Path.Combine(path, "thumb.png")))
				{
					thumbnailPath = Path.Combine(path, "thumb.png");
				}
			}
			else
			{
				string folderName = ServiceLocator.Current.GetInstance<IMediaUtils>().GetKeyMsgMediaFolderName(keyMsgFileName);
				if (Directory.Exists(path))
				{
					// The loop does not stop at a match, so the last existing extension in
					// SupportedPictureFileExtensions wins. For example, if png and jpg thumbnails
					// both exist and jpg is listed later, the jpg path is kept.
					foreach (string supportedExtensionType in ConstantsClm.SupportedPictureFileExtensions)
					{
						string ext = supportedExtensionType;
						if (File.Exists(Path.Combine(path, string.Format("{0}-thumb.{1}", folderName, ext))))
						{
							thumbnailPath = Path.Combine(path, string.Format("{0}-thumb.{1}", folderName, ext));
						}
					}
				}
			}
		}
		catch (Exception)
		{
			thumbnailPath = null;
		}
		finally
		{
			// Assigned in finally so ThumbnailPath is always written, as null when nothing was
			// found or the lookup threw. Writing it also rebuilds ThumbnailData.
			ThumbnailPath = thumbnailPath;
		}

		// The PowerPoint icon shows only when ThumbnailPath passes IsSomething(true) and the
		// presentation is a valid PowerPoint one.
		ShowPowerPointIcon = this.ThumbnailPath.IsSomething(true) && ServiceLocator.Current.GetInstance<IMediaTypeHelper>().IsValidPowerPointPresentation(Presentation);
	}

	private void SetThumbnailData()
	{
		// HasThumb is always passed as false. The path is blanked for BadFileStructure, and the
		// website flag reflects MediaType.
		ThumbnailData = new ThumbnailData(
			IsDownloading,
			IsDownloadButtonEnabled,
			false,
			PresentationStatus == PresentationStatus.BadFileStructure ? string.Empty : ThumbnailPath,
			MediaType == MediaType.WebsitePresentation);
	}

	private void downloadPres()
	{
		// Does nothing if no delegate was supplied.
		DownloadPresentation?.Invoke(this);
	}
}

/// <summary>
/// Immutable snapshot of thumbnail-related state. Each change replaces the whole instance, so
/// bindings see a single reference update.
/// </summary>
public class ThumbnailData
{
	public bool IsDownloading { get; }
	public bool IsDownloadButtonEnabled { get; }
	public bool HasThumb { get; }
	public string ThumbnailPath { get; }
	public bool WebsitePresentationSupported { get; }
	public ThumbnailData(bool isDownloading, bool isDownloadButtonEnabled, bool hasThumb, string thumbnailPath,
		bool websitePresentationSupported)
	{
		IsDownloading = isDownloading;
		IsDownloadButtonEnabled = isDownloadButtonEnabled;
		HasThumb = hasThumb;
		ThumbnailPath = thumbnailPath;
		WebsitePresentationSupported = websitePresentationSupported;
	}
}
