/*
 * View model for a modal that offers two choices when a slideshow is started: cancel, or go to the
 * main app's media tab. Both commands record the choice in SelectedResponse and then execute the
 * inherited PositiveCmd. Both buttons therefore take the positive path, and the caller reads
 * SelectedResponse to tell them apart. Labels are fetched from the message service on every read,
 * with an English default text as the fallback.
 */
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Settings;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;

namespace Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;

public class ActivateMediaLibraryModalVM : ModalVM
{
	private readonly IMessageService _messageService;

	public SelectedResponse SelectedResponse { get; set; }
	public RelayCommand CancelCommand { get; }

	public RelayCommand SwitchToMedialLibraryCommand { get; }

	public string TitleLabel => _messageService.GetMessageText(MessageCatalogConstants.MSC_CLM_START_SLIDESHOW, MessageCatalogConstants.MSG_CAT_CLM, "Start Slideshow");
	public string CaptionLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_OPEN_MEDIA_TAB_BEFORE_PRESENTING, MessageCatalogConstants.MSG_CAT_CORE2, "Please Open the Media Tab in the Main App Before Presenting");
	public string SwitchToMedialLibraryLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_GO_TO_MAIN_APP, MessageCatalogConstants.MSG_CAT_CORE2, "Go to Main App");
	public string CancelLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

	public ActivateMediaLibraryModalVM()
	{
		_messageService = ServiceLocator.Current.GetInstance<IMessageService>();
		CancelCommand = new RelayCommand(OnCancel);
		SwitchToMedialLibraryCommand = new RelayCommand(SwitchToMedialLibrary);
	}

	private void SwitchToMedialLibrary()
	{
		SelectOption(SelectedResponse.SwitchToMedialLibrary);
	}

	private void OnCancel()
	{
		SelectOption(SelectedResponse.Cancel);
	}

	private void SelectOption(SelectedResponse response)
	{
		this.SelectedResponse = response;
		// SelectedResponse is set first, so it is already in place when PositiveCmd's handlers
		// run.
		PositiveCmd.Execute(null);
	}
}
