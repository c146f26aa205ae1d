/*
 * View model for one presentation label in a label filter list that tracks whether it is selected,
 * in edit mode or in delete mode, and derives the flags the view shows from those. User actions
 * arrive through the three commands and reach the owning list only through the delegates and
 * notification action given to the constructor. The presentation count is held as text and is set
 * from outside, either directly or by intersecting the label's presentations with a filtered set.
 * The localized Delete caption is refreshed on the main thread whenever the message service's
 * update count changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Utils;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class VmClmLabelFilter : ReactiveObject
    { 
        private string _Label_Delete;
        public string Label_Delete {
          get => _Label_Delete;
          set => this.RaiseAndSetIfChangedTS(ref _Label_Delete, value);
        }
        private const double _controlMaxWidth = 500;

        /// <summary>
        /// Callbacks into the owner; each is invoked with ?. so any of them may be null.
        /// </summary>
        private readonly showEditLabelPopupDelegate _showEditLabelPopup;
        private readonly updateDeleteDelegate _updateDelete;
        private readonly selectedLabelChangedDelegate _selectedLabelChanged;
        private readonly IMessageService _messageService; 
        private HashSet<string> _validPresentationIds;
        /// <summary>
        /// Called whenever IsDeleted or EditName is set, so the owner can react.
        /// </summary>
        private Action _triggerTopNoficiation;
        private bool _isEditMode;
        private bool _isDeleted;
        private bool _isSelected;
        private bool _showSelected;
        private bool _isDeleteMode;
        private bool _isEditButtonShown;
        private ClmPresentationLabel _label;
        private string _editName;
        private string _presCount;

        public delegate void showEditLabelPopupDelegate(bool isCreateNew, string labelName);
        public delegate void deleteLabelDelegate(string labelName);
        public delegate void updateDeleteDelegate(string labelName);
        public delegate void selectedLabelChangedDelegate(ClmPresentationLabel selectedLabel);

        /// <summary>
        /// Specifies whether the label is in edit mode. Edit mode allows the label to be deleted/edited.
        /// </summary>
        public bool IsEditMode
        {
            get => _isEditMode;

            set
            {
                // Turning edit mode off also turns delete mode off; update then recomputes the
                // derived display flags.
                this.RaiseAndSetIfChangedTS(ref _isEditMode, value);
                if (IsDeleteMode && !_isEditMode) {
                    IsDeleteMode = false;
				}
				update();
                updateColumnWidths();
            }
        }

        /// <summary>
        /// Specifies whether the label should be deleted.
        /// </summary>
        public bool IsDeleted
        {
            get => _isDeleted;

            set
            {
                this.RaiseAndSetIfChangedTS(ref _isDeleted, value);
                _triggerTopNoficiation?.Invoke();
            }
        }

        /// <summary>
        /// Specifies whether the label should be selected for filtering purposes.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isSelected, value);
                // The selected mark is hidden while editing; update re-derives it when edit mode
                // changes.
                ShowSelected = _isSelected && !IsEditMode;
            }
        }

        public bool ShowSelected
        {
            get => _showSelected;
            set => this.RaiseAndSetIfChangedTS(ref _showSelected, value);
        }

        public bool IsDeleteMode
        {
            get => _isDeleteMode;

            set
            {
                this.RaiseAndSetIfChangedTS(ref _isDeleteMode, value);
                update();
            }
        }

        public bool IsEditButtonShown
        {
            get => _isEditButtonShown;

            set => this.RaiseAndSetIfChangedTS(ref _isEditButtonShown, value);
        }

        public ClmPresentationLabel Label => _label;
        public string Name => _label?.Name;

        public string EditName
        {
            get => _editName;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _editName, value);
                _triggerTopNoficiation?.Invoke();
            }
        }
   
        public string PresCount
        {
            get => _presCount;
            private set => this.RaiseAndSetIfChangedTS(ref _presCount, value);
        }
        
        public RelayCommand EditLabelCommand => new RelayCommand(edit);

        public RelayCommand SelectLabelCommand => new RelayCommand(selectLabel);

        public RelayCommand DeleteLabelCommand => new RelayCommand(delete);

        /// <summary>
        /// Delete mode takes precedence, so a label in both modes gets 350; the value is computed,
        /// so updateColumnWidths announces its changes.
        /// </summary>
        public double MaxNameTexboxLength
        {
            get
            {
                if (IsDeleteMode)
                {
                    return 350;
                }

                if (IsEditMode)
                {
                    return 380;
                }
                return 360;
            }
        }

        public VmClmLabelFilter(
          ClmPresentationLabel label,
          showEditLabelPopupDelegate showEditLabelPopup,
          updateDeleteDelegate updateDelete,
          selectedLabelChangedDelegate selectedLabelChanged,
          Action triggerNotify,
          HashSet<string> validPresentationIds,
          IMessageService messageService)
        {
            _label = label;
            _showEditLabelPopup = showEditLabelPopup;
            _updateDelete = updateDelete;
            _triggerTopNoficiation = triggerNotify;
            _selectedLabelChanged = selectedLabelChanged;
            _validPresentationIds = validPresentationIds;
            _messageService = messageService;
            // The editable copy of the name starts as the label's current name, or null for a null
            // label.
            _editName = label?.Name;
            update();

            // WhenAnyValue also emits the current value on subscribing, so the Delete caption is
            // loaded at start and again on each later change; the message service must be non-null
            // here.
            _messageService.WhenAnyValue(x => x.MessageUpdateCount).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => { 
				UpdateLabelText();
			});
        }

        private void update()
        {
            // Example: edit on with delete on hides the edit button; edit on with delete off shows
            // it.
            IsEditButtonShown = IsEditMode && !IsDeleteMode;
            ShowSelected = IsSelected && !IsEditMode;
            updateColumnWidths();
        }

        private void updateColumnWidths()
        {
            this.RaisePropertyChanged("MaxNameTexboxLength"); 
        }

        public void UpdateLabelName(string newLabelName)
        {
            // Renames the shared label object in place, so every holder of that label sees the new
            // name.
            Label.Name = newLabelName;
            this.RaisePropertyChanged("Name");
        }

        public void RaiseNameChange()
        {
            this.RaisePropertyChanged("Name");
        }

        public void UpdatePresentationCount(HashSet<string> filteredPresentationIds)
        {
            PresCount = $"{getValidPresentationsCount(filteredPresentationIds)}";
        }

        public void UpdatePresentationCount(int count)
        {
            PresCount = $"{count}";
        }

        private void selectLabel()
        {
            // Outside edit mode a click selects the label for filtering; in edit mode it cancels
            // delete mode and passes this label's name to the owner.
            if (!IsEditMode)
            {
                _selectedLabelChanged?.Invoke(_label);
            }
            else
            {
                IsDeleteMode = false;
                _updateDelete?.Invoke(Name);
            }
        }

        private void showDelete()
        {
            IsDeleteMode = true;
            _updateDelete?.Invoke(Name);
        }

        private void delete()
        {
            // Only sets the flag; any further action is left to the owner through the notification
            // action.
            IsDeleted = true;
        }

        private void edit()
        {
            _showEditLabelPopup?.Invoke(false, Name);
        }

        public int getValidPresentationsCount(HashSet<string> filteredPresentationIds)
        {
            // Counts each occurrence of a label presentation id found in the filtered set.
            // Example: presentations a, b, c against filter a, c, d give 2. A null set or list
            // gives 0, but the label itself must not be null.
            if (filteredPresentationIds == null || _label.Presentations == null)
            {
                return 0;
            }
            return _label.Presentations.Where((x) => filteredPresentationIds.Contains(x)).Count();
        }

        public void Reset()
        {
            IsEditMode = false;
            // Needed when delete mode is on without edit mode, since the line above only clears
            // delete mode when edit mode actually turns off.
            IsDeleteMode = false;
        }
		public void UpdateLabelText()
		{
			// Looks up the DELETE entry of the common message catalog, passing "Delete" as the
			// last argument.
			Label_Delete = _messageService.GetMessageText("DELETE", MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
		}
	}
}
