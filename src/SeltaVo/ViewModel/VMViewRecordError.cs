/*
 * Modal view model that lists record errors as numbered items under a count title.
 * UpdateRecordErrors replaces the whole list and rebuilds the title, and the Reactive attributes
 * mark properties for woven change notification.
 */
using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class VMViewRecordErrors : ModalVM
    {
        private ITortenexMessageManager MessageManager;
        public VMViewRecordErrors(ITortenexMessageManager MessageManager)
        {
            this.MessageManager = MessageManager;
            ErrorTitleLabel = string.Empty;
            RecordErrors = new ObservableCollection<RecordErrorItem>();
        }
        [ReactiveUI.Fody.Helpers.Reactive]
        public string ErrorTitleLabel { get; private set; }

        /// <summary>
        /// The caption is looked up in the catalog on every read rather than stored.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]

        public string CloseButtonLabel { get { return MessageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");} }

        [ReactiveUI.Fody.Helpers.Reactive]

        public ObservableCollection<RecordErrorItem> RecordErrors { get; private set; }

        public void UpdateRecordErrors(IEnumerable<string> newRecordErrors)
        {
            // Clearing first means each call shows only the new errors; an empty sequence leaves
            // an empty list titled with 0 and the plural label.
            RecordErrors.Clear();
            int index = 1;
            foreach (string recordError in newRecordErrors)
            {
                RecordErrors.Add(new RecordErrorItem($"{index}.", recordError));
                index++;
            }
            // The singular label is used only for exactly one error: with the English defaults,
            // three errors give "3 Errors" and one gives "1 Error".
            string errorLabel = RecordErrors.Count == 1 ? MessageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error") : MessageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Errors");
            ErrorTitleLabel = $"{RecordErrors.Count} {errorLabel}";

        }
    }

    /// <summary>
    /// Row for one error: IndexLabel is the number with a trailing dot, such as "2.", and
    /// RecordErrorText is the message.
    /// </summary>
    public class RecordErrorItem
    {
        [ReactiveUI.Fody.Helpers.Reactive]

        public string IndexLabel { get; private set; } = string.Empty;

        [ReactiveUI.Fody.Helpers.Reactive]

        public string RecordErrorText { get; private set; } = string.Empty;

        public RecordErrorItem(string indexLabel, string recordErrorText)
        {
            IndexLabel = indexLabel;
            RecordErrorText = recordErrorText;
        }
    }
}
