/*
 * Wraps one AI citation with the media-library slide it points to and tracks whether that slide is
 * missing or currently unusable. ValidateCitation looks up the slide again and sets IsMissing and
 * IsAvailable. Those flags drive ShowErrorMessage, the error text, and what
 * OpenPresentationCommand does: show a dialog or open the presentation at the cited key message.
 */
using System.Windows.Input;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using SeltaVo.AI;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using System.Threading.Tasks;
using SeltaVo.Localization;
using static Tortenex.CrmDesktop.Common.Features.StringExtensions;

namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

public class MediaAiCitationDetails : ReactiveObject
{
    #region Members

    private readonly MediaAiCitation _citation;
    private string _unavailableErrorMessage;
    private PresentationSlide _slideDetails;
    private bool _isAvailable;
    private bool _isMissing;

    #endregion

    public MediaAiCitationDetails(MediaAiCitation citation)
    {
        _citation = citation;
        // The first lookup happens at construction. ValidateCitation repeats it, and that call is
        // what sets the flags.
        SlideDetails = ServiceLocator.Current.GetInstance<IMediaLibraryPresentationProvider>()
            .FindCitationSlide(_citation);

        OpenPresentationCommand = new AsyncRelayCommand(OpenPresentation);
    }

    #region Private Methods

    private async Task OpenPresentation()
    {
        // IsMissing and IsAvailable both start false. Until ValidateCitation runs, the command
        // falls into the "unavailable" branch below.
        if (IsMissing)
        {
            await ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(
                new UserPromptInfo(CrmAIMessageManager.MediaUnavailableMessage,
                    CrmAIMessageManager.SlideNoLongerAvailableMessage, 
                    CommonMessageManager.OKMessage), false);
            return;
        }

        if (!IsAvailable)
        {
            await ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(
                new UserPromptInfo(CrmAIMessageManager.MediaUnavailableMessage, _unavailableErrorMessage.IsSomething() ? _unavailableErrorMessage : CrmAIMessageManager.ClmValidationCallWarningMessage,
                    CommonMessageManager.OKMessage), false);
            return;
        }

        await ServiceLocator.Current.GetInstance<IMediaLibraryPresentationProvider>().OpenPresentation(SlideDetails?.Presentation?.Id, SlideDetails?.KeyMessage?.KeyMessageId);
    }

    #endregion

    #region Properties

    public PresentationSlide SlideDetails
    {
        get => _slideDetails;
        set => this.RaiseAndSetIfChangedTS(ref _slideDetails, value);
    }

    public string CitationErrorMessage
    {
        get
        {
            return IsMissing
                ? CrmAIMessageManager.SlideNoLongerAvailableMessage
                : CrmAIMessageManager.SlideIsCurrentlyUnavailableMessage;
        }
    }

    public string SlideName
    {
        get
        {
            // Without a key message, the citation's own name is shown. Otherwise the key message
            // description is preferred, and its name is used when the description is blank.
            if (SlideDetails?.KeyMessage == null)
            {
                return _citation.Name;
            }

            return SlideDetails.KeyMessage.Description.IsSomething()
                ? SlideDetails.KeyMessage.Description
                : SlideDetails.KeyMessage.Name;
        }
    }

    public string PresentationName => SlideDetails?.Presentation?.Name ?? string.Empty;

    public bool IsAvailable
    {
        get => _isAvailable;
        set
        {
            this.RaiseAndSetIfChangedTS(ref _isAvailable, value);
            // ShowErrorMessage is computed from both flags, so it must be raised by hand whenever
            // either flag changes.
            this.RaisePropertyChangedTS(nameof(ShowErrorMessage));
        }
    }

    public bool IsMissing
    {
        get => _isMissing;
        set
        {
            this.RaiseAndSetIfChangedTS(ref _isMissing, value);
            this.RaisePropertyChangedTS(nameof(ShowErrorMessage));
            // CitationErrorMessage depends only on IsMissing, so only this setter raises it.
            this.RaisePropertyChangedTS(nameof(CitationErrorMessage));
        }
    }

    public bool ShowErrorMessage => IsMissing || !IsAvailable;


    #endregion Properties

    #region Commands

    public ICommand OpenPresentationCommand { get; }

    #endregion

    #region Public Methods

    public void ValidateCitation()
    {
        SlideDetails = ServiceLocator.Current.GetInstance<IMediaLibraryPresentationProvider>().FindCitationSlide(_citation);

        IsMissing = SlideDetails is null;

        if (SlideDetails?.Presentation != null)
        {
            _unavailableErrorMessage = null;

            // The scan stops at the first key message that has a restriction message. If none has
            // one, the field ends up holding the last, empty result, and the slide counts as
            // available. An empty KeyMessages list leaves the field null, which also counts as
            // available.
            foreach (var keyMessage in SlideDetails.Presentation.KeyMessages)
            {
                _unavailableErrorMessage =  ServiceLocator.Current
                    .GetInstance<ICallReportService>().GetKeyMessageRestrictionMessage(keyMessage, SlideDetails.Presentation);

                if (_unavailableErrorMessage.IsSomething())
                {
                    break;
                }
            }

            IsAvailable = _unavailableErrorMessage.IsNothing();
        }
        else
        {
            // A slide with no presentation is unavailable but not missing.
            IsAvailable = false;
        }
    }

    public void UpdateCitationSlideInfo()
    {
        ValidateCitation();

        // The SlideDetails setter raises only SlideDetails itself. The names read through it, so
        // they are raised here after the new lookup.
        this.RaisePropertyChangedTS(nameof(PresentationName));
        this.RaisePropertyChangedTS(nameof(SlideName));
    }

    #endregion
}
