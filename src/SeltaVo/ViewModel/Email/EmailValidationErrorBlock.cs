using System.Collections.ObjectModel;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// View model for the email validation error block displayed in the collapsible error panel.
    /// </summary>
    public class EmailValidationErrorBlock : TortenexObservableObject
    {
        #region Fields

        /// <summary>
        /// Both fields are set through SetProperty so that bound views get change notifications.
        /// </summary>
        private string _title;
        private string _pillTitle;

        #endregion

        #region Properties

        /// <summary>
        /// Recipient name label
        /// </summary>
        public string RecipientLabel =>
            MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_RECIPIENT_V,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Recipient");

        /// <summary>
        /// Error label text
        /// </summary>
        public string ErrorLabel =>
            MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_ERROR,
                MessageCatalogConstants.MSG_CAT_COMMON, "Error");

        /// <summary>
        /// Title text for the first error message
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Title text for the error pill (e.g., "1 Error", "2 Errors")
        /// </summary>
        public string PillTitle
        {
            get => _pillTitle;
            set => SetProperty(ref _pillTitle, value);
        }

        /// <summary>
        /// Collection of validation errors to display in the collapsible panel
        /// </summary>
        public ObservableCollection<MELREZAMailValidationErrorInfo> Errors { get; } = new ObservableCollection<MELREZAMailValidationErrorInfo>();

        #endregion
    }
}
