/*
 * Collects a new label name and keeps save enabled only for a non-empty name that ILabelUtils does
 * not already know; on save it stores the name and announces it. Opening through
 * IsCreateLabelsOpen clears the input, and both save and cancel close the dialog and clear the
 * name. The name goes out as LabelCreatedEvent, which AddLabelVM turns into a checked row,
 * followed by AddLabelsCompletedEvent in grid mode. Display texts follow the message catalog.
 */
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Utils;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.ViewModels.Controls.Labels
{
    public class CreateLabelVM : ReactiveObject
    {
        #region Fields
        private bool _isSaveEnabled;
        private string _labelValue;

        private readonly IMessageService _messageService;
        private readonly ILabelUtils _labelUtils;
        private readonly IEventAggregator _eventAggregator;

        //UI Labels
        private string _Label_Create;
        private string _Label_Save;
        private string _Label_CreateNew;
        private string _Label_EditLabel;
        private string _Label_Cancel;
        private string _Label_LabelName;

        //UI Properties
        private bool _isCreateLabelsOpen;
        #endregion

        #region Bindable Properties + Getters
        public string Label_Create
        {
            get => _Label_Create;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _Label_Create, value, nameof(Label_Create));
            }
        }

        public string Label_Save
        {
            get => _Label_Save;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _Label_Save, value, nameof(Label_Save));
            }
        }

        public string Label_CreateNew
        {
            get => _Label_CreateNew;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _Label_CreateNew, value, nameof(Label_CreateNew));
            }
        }

        public string Label_EditLabel
        {
            get => _Label_EditLabel;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _Label_EditLabel, value, nameof(Label_EditLabel));
            }
        }

        public string Label_Cancel
        {
            get => _Label_Cancel;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _Label_Cancel, value, nameof(Label_Cancel));
            }
        }

        public string Label_LabelName
        {
            get => _Label_LabelName;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _Label_LabelName, value, nameof(Label_LabelName));
            }
        }

        /// <summary>
        /// A new RelayCommand is built on each read; AddLabelVM's cancel executes it directly to
        /// close this dialog.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(cancel);
            }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(save);
            }
        }

        /// <summary>
        /// Every assignment recomputes IsSaveEnabled, including the resets to null done by open,
        /// save and cancel.
        /// </summary>
        public string LabelValue
        {
            get { return _labelValue; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _labelValue, value, nameof(LabelValue));
                updateSaveBtn();
            }
        }

        /// <summary>
        /// Within this class it is set only by updateSaveBtn, from LabelValue.
        /// </summary>
        public bool IsSaveEnabled
        {
            get { return _isSaveEnabled; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isSaveEnabled, value, nameof(IsSaveEnabled));
            }
        }

        /// <summary>
        /// Opening clears any previous name, which through LabelValue also disables save.
        /// </summary>
        public bool IsCreateLabelsOpen
        {
            get { return _isCreateLabelsOpen; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isCreateLabelsOpen, value, nameof(IsCreateLabelsOpen));
                if (value)
                    clearInput();
            }
        }
        #endregion

        #region Constructors
        public CreateLabelVM(IMessageService messageService, ILabelUtils labelUtils, IEventAggregator eventAggregator)
        {
            _messageService = messageService;
            _labelUtils = labelUtils;
            _eventAggregator = eventAggregator;

            // WhenAnyValue emits the current count at once, so the texts are set during
            // construction and again on every catalog change, on the UI thread.
            _messageService.WhenAnyValue(x => x.MessageUpdateCount)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => UpdateLabelText());
        }
        #endregion

        #region Methods
        private void cancel()
        {
            IsCreateLabelsOpen = false;
            LabelValue = null;
        }

        /// <summary>
        /// The name is stored only when it is non-empty and new, but the cache is cleared and
        /// LabelCreatedEvent is published either way. The event carries LabelValue, so it must go
        /// out before the name is reset to null. The dialog then closes, and
        /// AddLabelsCompletedEvent reports a grid-mode save.
        /// </summary>
        private void save()
        {
            if (!String.IsNullOrEmpty(LabelValue) && !_labelUtils.IsLabelExisting(LabelValue))
            {
                _labelUtils.SaveNewLabelInDB(LabelValue);
            }
            _labelUtils.ClearCache();

            //Publish New Label Event
            _eventAggregator.GetEvent<LabelCreatedEvent>().Publish(LabelValue);

            IsCreateLabelsOpen = false;
            LabelValue = null;
            _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Publish(new AddLabelsCompletedEventParams() { SaveOccurred = true, SaveMode = SaveMode.Grid });
        }

        private void clearInput()
        {
            LabelValue = null;
        }

        private void updateSaveBtn()
        {
            // Example: an empty name, or one that IsLabelExisting reports, leaves save disabled,
            // and any other name enables it; each change of LabelValue queries ILabelUtils again.
            IsSaveEnabled = !String.IsNullOrEmpty(LabelValue) && !_labelUtils.IsLabelExisting(LabelValue);
        }

        private void UpdateLabelText()
        {
            // Some ids are literal strings and others are catalog constants; each call passes the
            // English text as the last argument.
            Label_Create = _messageService.GetMessageText("Create",
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Create");

            Label_Save = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE,
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Save");

            Label_CreateNew = _messageService.GetMessageText("CLM_CREATE_NEW_LABEL",
                MessageCatalogConstants.MSG_CAT_CLM,
                "Create New Label");

            Label_EditLabel = _messageService.GetMessageText("CLM_EDIT_LABEL",
                MessageCatalogConstants.MSG_CAT_CLM,
                "Edit Label");

            Label_Cancel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Cancel");

            Label_LabelName = _messageService.GetMessageText("CLM_LABEL_NAME",
                MessageCatalogConstants.MSG_CAT_CLM,
                "Label Name");
        }
        #endregion


    }
}
