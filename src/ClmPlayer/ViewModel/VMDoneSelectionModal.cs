/*
 * Shows a modal with four choices (cancel, save for later, discard changes, select account), with
 * labels read from the message catalog and English fallback text. Every command goes through
 * SelectOption, which records the choice in SelectedResponse and then runs the inherited
 * PositiveCmd. Because even Cancel takes that same positive path, callers can tell the choices
 * apart only by reading SelectedResponse afterwards. The message service is resolved once in the
 * constructor and reused by every label getter.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Settings;

namespace ClmPlayer.ViewModel
{
    public class VMDoneSelectionModal : ModalVM
    {
        #region Fields

        /// <summary>
        /// Resolved from the service locator in the constructor, so it must be registered before
        /// this modal is built.
        /// </summary>
        private readonly IMessageService _messageService;

        public VMDoneSelectionModal() : base()
        {
            _messageService = ServiceLocator.Current.GetInstance<IMessageService>();
            CancelCommand = new RelayCommand(OnCancel);
            SaveForLaterCommand = new RelayCommand(OnSaveForLater);
            DiscardCommand = new RelayCommand(OnDiscard);
            SelectAccountCommand = new RelayCommand(OnSelectAccount);
        }

        #endregion Fields

        #region public

        #region Property
        /// <summary>
        /// Each label is looked up again on every read and no change notification is raised here,
        /// so a binding shows whatever the catalog returns when it first reads the property.
        /// </summary>
        public string CaptionLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_EXIT_CONFIRMATION_MESSAGE, MessageCatalogConstants.MSG_CAT_CLM, "Please select an account to save all the activities.");
            }
        }
        public string CancelLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string SaveForLaterLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SAVE_FOR_LATER, MessageCatalogConstants.MSG_CAT_CLM, "Save For Later");
            }
        }

        public string SelectAccountLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_ACCOUNT, MessageCatalogConstants.MSG_CAT_CLM, "Select Account");
            }
        }

        public string DiscardLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DISCARD_CHANGES, MessageCatalogConstants.MSG_CAT_CLM, "Discard Changes");
            }
        }

        /// <summary>
        /// Stores the last selected response type
        /// </summary>
        public SelectedResponse SelectedResponse
        {
            get; set;
        }

        /// <summary>
        /// Resolves ICallReportService on every read and returns its flag, so the value is not
        /// cached in this view model.
        /// </summary>
        public bool IsSaveForLaterVisible
        {
            get { return ServiceLocator.Current.GetInstance<ICallReportService>().IsSave4LaterAllowed; }
        }
        #endregion Property

        #region Command

        public RelayCommand CancelCommand { get; }
        public RelayCommand SaveForLaterCommand { get; }
        public RelayCommand DiscardCommand { get; }
        public RelayCommand SelectAccountCommand { get; }
        #endregion Command

        #endregion  public

        #region private

        #region Methods

        private void OnCancel()
        {
            SelectOption(SelectedResponse.Cancel);
        }

        private void OnSaveForLater()
        {
            SelectOption(SelectedResponse.SaveForLater);
        }

        private void OnSelectAccount()
        {
            SelectOption(SelectedResponse.SelectAccount);
        }
        private void OnDiscard()
        {
            SelectOption(SelectedResponse.Discard);
        }

        /// <summary>
        /// SelectedResponse is assigned before PositiveCmd runs, so anything reacting to that
        /// command already sees the choice. For example, clicking Discard sets Discard and then
        /// runs PositiveCmd, exactly as Save For Later would.
        /// </summary>
        private void SelectOption(SelectedResponse response)
        {
            SelectedResponse = response;
            PositiveCmd.Execute(null);
        }
        #endregion Methods

        #endregion private
    }
}
