/*
 * Lets the user check or uncheck labels across one or more presentations at once. OpenAddLabels or
 * OpenStagedAddLabels fills AddLabelsCollection with one LabelSelectedVM per known label and opens
 * the dialog, and each row's HasChanges drives CanSave and the save command. Saving either writes
 * adds and removes through ILabelUtils (grid mode) or stores the chosen names on one staged
 * presentation; save and cancel both close the dialog and publish AddLabelsCompletedEvent. While
 * the dialog is open, a LabelCreatedEvent from CreateLabelVM inserts the new label pre-checked.
 * CleanUp drops the event subscription and the Rx subscriptions.
 */
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels.Core;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Utils;
using NaturalSort.Extension;
using SeltaVo.Settings;
using System.Reactive;

namespace Tortenex.CrmDesktop.ViewModels.Controls.Labels
{
    public class AddLabelVM : ViewModelBase
    {
        #region Fields
        private IMessageService _messageService;
        private CreateLabelVM _createLabelVM;
        private IEventAggregator _eventAggregator;

        private readonly ObservableAsPropertyHelper<bool> _canSave;
        public bool CanSave => _canSave.Value;

        /// <summary>
        /// Ids of the presentations being edited, which also give the total count for rows added
        /// later; cancel sets it to null.
        /// </summary>
        private List<string> _addLabelPresentations;
        /// <summary>
        /// The single presentation edited in staged mode, null in grid mode; saveAddLabels picks
        /// its branch by this.
        /// </summary>
        private LogicalPresentation? _stagedPresentation;

        //Add Labels UI Labels
        private string _saveLabel;
        private string _cancelLabel;
        private string _addLabelsLabel;
        private string _createNewLabel;

        //Add Label Commands
        private ReactiveCommand<Unit,Unit> _saveAddLabels;
        private ReactiveCommand<Unit,Unit> _cancelAddLabels;
        private ReactiveCommand<Unit,Unit> _createNewLabelCommand;

        //Add Label UI Properties
        private bool _isAddLabelsOpen;
        #endregion

        #region Bindable Properties
        public BatchObservableCollection<LabelSelectedVM> AddLabelsCollection { get; } = new();
        /// <summary>
        /// Grid writes label changes through ILabelUtils on save, while Staged only records names
        /// on the staged presentation; the value is passed back in AddLabelsCompletedEvent.
        /// </summary>
        public SaveMode SaveMode { get; set; } = SaveMode.Grid;
        #endregion

        public AddLabelVM(IMessageService messageService, CreateLabelVM createLabelVm, IEventAggregator eventAggregator)
        {
            _messageService = messageService;
            _createLabelVM = createLabelVm;
            _eventAggregator = eventAggregator;

            // Subscribe
            _eventAggregator.GetEvent<LabelCreatedEvent>().Unsubscribe(OnLabelCreated);
            _eventAggregator.GetEvent<LabelCreatedEvent>().Subscribe(OnLabelCreated);

            // Re-evaluates on every collection change and whenever a row's HasChanges changes
            // (LabelSelectedVM raises it each time IsSelected is set), so Save is enabled only
            // while at least one row differs from its starting state; an empty collection gives
            // false.
            var canSaveAndCreate = AddLabelsCollection.ToObservableChangeSet()
            .AutoRefreshOnObservable(
                x => x.WhenAnyValue(item => item.HasChanges))
            .ToCollection()
            .Select(x =>
                x.Any(item => item.HasChanges)
            );

            // The same stream backs both the CanSave property and the save command's can-execute.
            canSaveAndCreate.ToProperty(this, x => x.CanSave, out _canSave);

            _saveAddLabels = ReactiveCommand.Create(OnSaveAddLabels, canSaveAndCreate);
            _cancelAddLabels = ReactiveCommand.Create(cancelAddLables);

            _createNewLabelCommand = ReactiveCommand.Create(OpenCreateNewLabel);

            // WhenAnyValue emits the current count at once, so the texts are filled during
            // construction and again on every catalog change; CleanUp disposes this subscription.
            AddRxDisposable(
            _messageService.WhenAnyValue(x => x.MessageUpdateCount)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateLabelText()));
        }

        #region Bindable Properties
        public string SaveLabel
        {
            get => _saveLabel;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _saveLabel, value, nameof(SaveLabel));
            }
        }

        public string CancelLabel
        {
            get => _cancelLabel;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _cancelLabel, value, nameof(CancelLabel));
            }
        }

        public string AddLabelsLabel
        {
            get => _addLabelsLabel;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _addLabelsLabel, value, nameof(AddLabelsLabel));
            }
        }

        public string CreateNewLabel
        {
            get => _createNewLabel;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _createNewLabel, value, nameof(CreateNewLabel));
            }
        }

        public ReactiveCommand<Unit,Unit> SaveAddLabels
        {
            get => _saveAddLabels;
        }

        public ReactiveCommand<Unit, Unit> CancelAddLabels
        {
            get
            {
                return _cancelAddLabels;
            }
        }

        public ReactiveCommand<Unit, Unit> CreateNewLabelCommand
        {
            get
            {
                return _createNewLabelCommand;
            }
        }

        public bool IsAddLabelsOpen
        {
            get { return _isAddLabelsOpen; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isAddLabelsOpen, value, nameof(IsAddLabelsOpen));
            }
        }
        #endregion

        #region Init + Cleanup Methods

        /// <summary>
        /// Undoes what the constructor set up: the LabelCreatedEvent handler and everything
        /// registered with AddRxDisposable.
        /// </summary>
        public void CleanUp()
        {
            _eventAggregator.GetEvent<LabelCreatedEvent>().Unsubscribe(OnLabelCreated);
            CleanupRxDisposables();
        }

        #endregion

        #region Events
      
        private void OpenCreateNewLabel()
        {
            _createLabelVM.IsCreateLabelsOpen = true;
        }
      
        /// <summary>
        /// Entry point for grid mode. A row's selected count is how many of the given presentations
        /// carry the label, with the list's count as the total. Example: with three presentations
        /// and a label on two of them, the row starts indeterminate (null); on all three it starts
        /// checked, and on none unchecked. An id listed twice is counted twice on both sides.
        /// </summary>
        public void OpenAddLabels(List<string> presentations)
        {
            _addLabelPresentations = presentations;

            _stagedPresentation = null;
            this.SaveMode = SaveMode.Grid;

            var labelsList = new List<LabelSelectedVM>();

            var labelUtils = ServiceLocator.Current.GetInstance<ILabelUtils>();

            foreach (var l in labelUtils.GetAllPresentationLabels())
            {
                int num = 0;

                foreach (var pres in presentations)
                {
                    if (l.Presentations.Contains(pres))
                    {
                        num++;
                    }
                }
                // The count shown beside the label is how many of its presentations are in
                // ValidPresentationIds, whatever the current selection.
                var presCount = l.Presentations.Count(x => labelUtils.ValidPresentationIds.Contains(x));

                labelsList.Add(new LabelSelectedVM(l.Name, num, presentations.Count, presCount));
            }

            // Natural ordering puts "Label 2" before "Label 10"; the collection is then reset to
            // the sorted list.
            var sortedLabels = labelsList.OrderBy(l => l.LabelName, StringComparer.CurrentCulture.WithNaturalSort()).ToList();
            AddLabelsCollection.Reset(sortedLabels);

            IsAddLabelsOpen = true;
        }

        /// <summary>
        /// Entry point for staged mode with a single presentation, so every row has a total of 1, a
        /// selected count of 0 or 1, and never starts indeterminate.
        /// </summary>
        public void OpenStagedAddLabels(LogicalPresentation pres)
        {
            _addLabelPresentations = new List<string> { pres.Id };
            _stagedPresentation = pres;
            this.SaveMode = SaveMode.Staged;

            var labelUtils = ServiceLocator.Current.GetInstance<ILabelUtils>();

            // Names staged by an earlier save take precedence over the labels stored for the
            // presentation; stored names are compared case-insensitively, so "Urgent" and "urgent"
            // check the same row.
            var selectedLabels =
                pres.StagedLabelNames ??
                labelUtils.GetPresentationLabels(pres.Id, pres.MobileId)
                    .Select(l => l.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var labelsList = labelUtils.GetAllPresentationLabels()
                .Select(label => new LabelSelectedVM(
                    label.Name,
                    selectedLabels.Contains(label.Name) ? 1 : 0,
                    1,
                    label.Presentations.Count(x =>
                        labelUtils.ValidPresentationIds.Contains(x))
                ))
                .OrderBy(l => l.LabelName, StringComparer.CurrentCulture.WithNaturalSort())
                .ToList();

            AddLabelsCollection.Reset(labelsList);

            IsAddLabelsOpen = true;
        }
        private void OnLabelCreated(string newLabelName)
        {
            // After a cancel, _addLabelPresentations is null; this guard keeps the Count below
            // from reading it.
            if (!IsAddLabelsOpen)
                return;

            // The new row starts with nothing selected across all edited presentations and a shown
            // count of zero. Checking it makes it differ from that start, so HasChanges turns true
            // and Save is enabled, except when no presentations are being edited.
            var newLabel = new LabelSelectedVM(
                newLabelName,
                0,
                _addLabelPresentations.Count,
                0
            );

            // Insert + alphabetical order
            var orderedLabels = AddLabelsCollection
                .ToList()
                .Append(newLabel)
                .OrderBy(l => l.LabelName, StringComparer.CurrentCulture.WithNaturalSort())
                .ToList();

            // Pre-check new label
            newLabel.IsSelected = true;

            // newLabel was checked before this reset, so the row enters the collection already
            // selected.
            AddLabelsCollection.Reset(orderedLabels);
        }

        /// <summary>
        /// Closes the dialog first, then applies the selection according to the mode and publishes
        /// completion.
        /// </summary>
        private void saveAddLabels()
        {
            IsAddLabelsOpen = false;

            if (_stagedPresentation != null)
            {
                // Stores the full set of checked names, not only the changed ones, compared
                // case-insensitively, and flags the presentation as changed; nothing is written
                // through ILabelUtils in this branch.
                _stagedPresentation.StagedLabelNames = AddLabelsCollection
                     .Where(l => l.IsSelected == true)
                     .Select(l => l.LabelName)
                     .ToHashSet(StringComparer.OrdinalIgnoreCase);

                _stagedPresentation.IsChanged = true;
            }
            else
            {
                // With no presentations, the method returns before the completion event is
                // published.
                if (_addLabelPresentations == null || _addLabelPresentations.Count == 0)
                    return;

                var labelUtils = ServiceLocator.Current.GetInstance<ILabelUtils>();

                // Only rows that differ from their start are applied: a checked row adds the label
                // to every edited presentation and an unchecked row removes it; an indeterminate
                // row has no changes and is skipped.
                foreach (var labelSelectedVM in AddLabelsCollection)
                {
                    if (!labelSelectedVM.HasChanges)
                        continue;

                    if (labelSelectedVM.IsSelected == true)
                        labelUtils.AddLabelToPresentations(labelSelectedVM.LabelName, _addLabelPresentations, false, true);
                    else if (labelSelectedVM.IsSelected == false)
                        labelUtils.RemoveLabelFromPresentations(labelSelectedVM.LabelName, _addLabelPresentations, false, true);
                    // else: Indeterminate clicked but nothing happened, do nothing
                }

                // A single sync runs after all the adds and removes.
                labelUtils.SyncUpData();
            }

            // Publish AddLabelsCompletedEvent to remove selection overlay
            _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Publish(new AddLabelsCompletedEventParams() { SaveOccurred = true, SaveMode = SaveMode });
        }

        private void OnSaveAddLabels()
        {
            saveAddLabels();
        }

        /// <summary>
        /// Also closes an open create-label dialog, clears both edited targets, and publishes
        /// completion with SaveOccurred false and the current mode.
        /// </summary>
        private void cancelAddLables()
        {
            if (_createLabelVM != null && _createLabelVM.IsCreateLabelsOpen)
            {
                _createLabelVM.CancelCommand.Execute(this);
            }

            IsAddLabelsOpen = false;
            _addLabelPresentations = null;
            _stagedPresentation = null;

            // Publish AddLabelsCompletedEvent to remove selection overlay
            _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Publish(new AddLabelsCompletedEventParams() { SaveOccurred = false, SaveMode = SaveMode });
        }

        /// <summary>
        /// Each text is looked up by message id and category, with an English text passed as the
        /// last argument.
        /// </summary>
        private void UpdateLabelText()
        {
            SaveLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE,
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Save");

            CancelLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
            MessageCatalogConstants.MSG_CAT_COMMON,
            "Cancel");

            AddLabelsLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADD_LABELS,
            MessageCatalogConstants.MSG_CAT_CLM,
            "Add Labels");

            CreateNewLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CLM_CREATE_NEW_LABEL,
            MessageCatalogConstants.MSG_CAT_CLM,
            "Create New Label");
        }
        #endregion
    }
}
