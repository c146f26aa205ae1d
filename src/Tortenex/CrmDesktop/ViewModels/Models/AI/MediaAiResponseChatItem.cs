/*
 * Chat row for one AI media answer: the answer text plus a list of citation details. Only the
 * first two citations are shown until the user toggles to all of them. Validation runs over every
 * citation, including hidden ones, and sets one block-level error flag and label. Presentation
 * status updates are applied to the citations whose slide belongs to that presentation.
 */
using Tortenex.CrmDesktop.ViewModels.Features;
using SeltaVo.AI;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.Localization;

namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

public class MediaAiResponseChatItem : AiChatItem
{
    #region Fields

    private readonly IReadOnlyList<MediaAiCitationDetails> _allCitations;
    private bool _isShowingAll;
    private bool _showErrorMessage;
    private string _citationsToggleLabel;

    #endregion

    public MediaAiResponseChatItem(MediaAiChatResult result)
    {
        // Text parts are joined with a blank line between them.
        Text = String.Join("\n\n", result.Texts);
        _allCitations = result.Citations.Select(c => new MediaAiCitationDetails(c)).ToList();
        CitationsToggleLabel = ShowAllCitations;

        // Only two citations are shown at first; HasMoreCitations tells the view whether a toggle
        // is needed.
        foreach (var citation in _allCitations.Take(2))
        {
            Citations.Add(citation);
        }

        // Each citation already looked up its slide in its constructor, and this call does it
        // again and sets its flags.
        ValidateCitations();
        ToggleCitationsCommand = new RelayCommand(ToggleCitations);
    }

    #region Properties

    public bool ShowErrorMessage
    {
        get => _showErrorMessage;
        private set => this.RaiseAndSetIfChangedTS(ref _showErrorMessage, value);
    }

    public ObservableCollection<MediaAiCitationDetails> Citations { get; } = new ObservableCollection<MediaAiCitationDetails>();
    
    public bool HasMoreCitations => _allCitations?.Count > 2;

    public string CitationsToggleLabel
    {
        get => _citationsToggleLabel;
        private set => this.RaiseAndSetIfChangedTS(ref _citationsToggleLabel, value);
    }

    #endregion

    #region Commands

    public ICommand ToggleCitationsCommand { get; }

    #endregion

    #region Private Methods

    private void ToggleCitations()
    {
        _isShowingAll = !_isShowingAll;
        Citations.Clear();

        // Example: with five citations, the list switches between the first two and all five, and
        // the label switches between the show and hide text.
        var citationsToShow = _isShowingAll ? _allCitations : _allCitations.Take(2);
        foreach (var citation in citationsToShow)
        {
            Citations.Add(citation);
        }

        CitationsToggleLabel = _isShowingAll ? HideAllCitations : ShowAllCitations;
    }

    #endregion

    #region Public Methods

    public void UpdateCitationsInfo()
    {
        foreach (var citation in _allCitations)
        {
            citation.UpdateCitationSlideInfo();
        }

        // Unlike ValidateCitations, this also refreshes citation names and raises
        // CitationBlockErrorLabel, which reads the new flags.
        ShowErrorMessage = _allCitations.Any(c => c.IsMissing || !c.IsAvailable);

        this.RaisePropertyChangedTS(nameof(CitationBlockErrorLabel));
    }

    public void ValidateCitations()
    {
        foreach (var citation in _allCitations)
        {
            citation.ValidateCitation();
        }

        ShowErrorMessage = _allCitations.Any(c => c.IsMissing || !c.IsAvailable);
    }

    public void UpdateSlideStatus(string presId, PresentationStatus presentationStatus, bool? isDownloading = null)
    {
        foreach (var citation in _allCitations.Where(c => c.SlideDetails?.Presentation?.Id == presId))
        {
            citation.SlideDetails.PresentationStatus = presentationStatus;
            // When isDownloading is not given, it is derived from the status: true only for
            // Downloading.
            citation.SlideDetails.IsDownloading =
                isDownloading ?? presentationStatus == PresentationStatus.Downloading;
            citation.SlideDetails.UpdateThumbnailPath();
        }
    }

    #endregion
    
    public string CitationBlockErrorLabel
    {
        get
        {
            // If any citation is missing, the "no longer available" text wins over the "currently
            // unavailable" text.
            if (_allCitations.Any(c => c.IsMissing))
            {
                return CrmAIMessageManager.CitationsNoLongerAvailableMessage;
            }
            return CrmAIMessageManager.OneOrMoreSlideCurrentlyUnavailableMessage;
        }
    }

    /// <summary>
    /// The count in the label is the total number of citations, not the number currently shown.
    /// </summary>
    private string ShowAllCitations => CrmAIMessageManager.FormatShowAllSourcesMessage(_allCitations.Count.ToString());
    private string HideAllCitations => CrmAIMessageManager.FormatHideAllSourcesMessage(_allCitations.Count.ToString());
}
