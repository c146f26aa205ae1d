/*
 * Presents the action items that can be completed during a call as selectable rows, and writes the
 * chosen ones back to the call record. Each VMCallActionItem reports selection changes through its
 * OnSelectionChanged callback, which VMCallActionItems wires to its own handler so
 * UncompletedSelectedActionItems tracks the checked, unlocked rows. RefreshAvailableActionItems
 * swaps in a new row list and carries selections across by action item id.
 * SaveUncompletedSelectedActionItems marks those items completed on the call, locks the rows and
 * keeps them for ValidateSelectedActionItemsRules; Cleanup detaches the rows' callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Validation;

namespace SeltaVo.ViewModel.Call
{
    [DebuggerDisplay("VMCallActionItem - Action Item Name: {ActionItem?.name__v} IsSelected: {IsSelected} IsReadOnly: {IsReadOnly}")]
    public class VMCallActionItem : TortenexObservableObject
    {
        /// <summary>
        /// Selection state as last saved; ResetActionItem restores IsSelected to it, and
        /// SetToReadOnly sets it to true.
        /// </summary>
        private bool _savedAsSelected;
        private MActionItem _actionItem;
        private MAccount _account;
        private bool _isSelected;
        private bool _isReadOnly;
        private string _firstRelationshipLabel;
        private string _firstRelationshipValue;
        private string _secondRelationshipLabel;
        private string _secondRelationshipValue;
        private string _thirdRelationshipLabel;
        private string _thirdRelationshipValue;

        public VMCallActionItem() { }

        /// <summary>
        /// A completed action item starts selected and read-only, and its saved selection matches,
        /// so a reset keeps it checked.
        /// </summary>
        public VMCallActionItem(MActionItem actionItem, MAccount account, bool isCompleted)
        {
            _actionItem = actionItem;
            _account = account;
            _savedAsSelected = _isSelected = _isReadOnly = isCompleted;
        }

        public MActionItem ActionItem
        {
            get { return _actionItem; }
            set
            {
                if (SetProperty(ref _actionItem, value))
                    RaisePropertyChanged(nameof(ShowSecondLine));
            }
        }

        public MAccount Account
        {
            get { return _account; }
            set
            {
                if (SetProperty(ref _account, value))
                    RaisePropertyChanged(nameof(ShowSecondLine));
            }
        }

        /// <summary>
        /// Reads ActionItem without a null check, so ActionItem must be set before this is read.
        /// </summary>
        public bool ShowSecondLine => ActionItem.due_date__v.HasValue || Account != null;

        public string DueDateText
        {
            get
            {
                string content = string.Empty;
                if (ActionItem.due_date__v.HasValue)
                {
                    // When an account follows on the same line, a bullet separator is appended
                    // after the formatted due date; with no due date the text is empty.
                    if (Account != null)
                        content = $"{CoreMessageManager.FormatDueMessage(ActionItem.due_date__v.Value.ToString("d", LocalizationUtils.Culture))}  •";
                    else
                        content = CoreMessageManager.FormatDueMessage(ActionItem.due_date__v.Value
                            .ToString("d", LocalizationUtils.Culture));
                }
                return content;
            }
        }

        /// <summary>
        /// Callback passed from VMCallActionItems to track the current selected set of action items
        /// </summary>
        public Action<VMCallActionItem, bool> OnSelectionChanged { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The callback fires only when the value actually changes, so setting the same
                // value twice does not notify the parent twice.
                if (SetProperty(ref _isSelected, value))
                    OnSelectionChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// UI Control to allow users to set to completed and not be able to deselect. 
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { SetProperty(ref _isReadOnly, value); }
        }

        public int NumberOfRelationships
        {
            get
            {
                // Counts how many of the three relationship values pass IsSomething; labels are
                // not counted, e.g. values "A", null, "B" give 2.
                return new[] { FirstRelationshipValue, SecondRelationshipValue, ThirdRelationshipValue }
                .Count(x => x.IsSomething());
            }
        }

        public string FirstRelationshipLabel
        {
            get { return _firstRelationshipLabel; }
            set { SetProperty(ref _firstRelationshipLabel, value); }
        }

        public string FirstRelationshipValue
        {
            get { return _firstRelationshipValue; }
            set
            {
                // Each value setter notifies NumberOfRelationships because that count is derived
                // from the three values.
                if (SetProperty(ref _firstRelationshipValue, value))
                    RaisePropertyChanged(nameof(NumberOfRelationships));
            }
        }

        public string SecondRelationshipLabel
        {
            get { return _secondRelationshipLabel; }
            set { SetProperty(ref _secondRelationshipLabel, value); }
        }

        public string SecondRelationshipValue
        {
            get { return _secondRelationshipValue; }
            set
            {
                if (SetProperty(ref _secondRelationshipValue, value))
                    RaisePropertyChanged(nameof(NumberOfRelationships));
            }
        }

        public string ThirdRelationshipLabel
        {
            get { return _thirdRelationshipLabel; }
            set { SetProperty(ref _thirdRelationshipLabel, value); }
        }

        public string ThirdRelationshipValue
        {
            get { return _thirdRelationshipValue; }
            set
            {
                if (SetProperty(ref _thirdRelationshipValue, value))
                    RaisePropertyChanged(nameof(NumberOfRelationships));
            }
        }

        public void SetToReadOnly()
        {
            // Chained assignment runs right to left: _savedAsSelected is set first, then
            // IsSelected, which can still invoke the callback, then IsReadOnly.
            IsReadOnly = IsSelected = _savedAsSelected = true;
            // Detaching afterwards means later selection changes on this locked row no longer
            // reach the parent's selected set.
            OnSelectionChanged = null;
        }

        public void ResetActionItem()
        {
            // The callback is cleared before restoring IsSelected so that reverting the row does
            // not add it to or remove it from the parent's selected set.
            OnSelectionChanged = null;
            IsSelected = _savedAsSelected;
        }
    }

    [DebuggerDisplay("VMCallActionItems - AvailableActionItems Count: {AvailableActionItems?.Count} UncompletedSelectedActionItems Count: {UncompletedSelectedActionItems?.Count}")]
    public class VMCallActionItems : TortenexObservableObject
    {
        private readonly string _userId;
        public BatchObservableCollection<VMCallActionItem> AvailableActionItems { get; } = new BatchObservableCollection<VMCallActionItem>();

        /// <summary>
        /// Filled only by ActionItemSelectionChanged through row callbacks;
        /// SaveUncompletedSelectedActionItems and RefreshAvailableActionItems clear it.
        /// </summary>
        public HashSet<VMCallActionItem> UncompletedSelectedActionItems { get; } = new HashSet<VMCallActionItem>();

        /// <summary>
        /// Rows already written to a call, kept so validation still covers them after
        /// UncompletedSelectedActionItems is cleared.
        /// </summary>
        private readonly HashSet<VMCallActionItem> _savedActionItemsToValidate = new HashSet<VMCallActionItem>();

        public VMCallActionItems()
        {
        }

        public VMCallActionItems(string userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// Used when trying to refresh the saved CallActionItems within the VMCall object against the available set of action items
        /// </summary>
        public bool HasAllUncompletedSelectedItems(List<VMCallActionItem> callActionItems)
        {
            var callActionItemIds = callActionItems.Select(x => x.ActionItem.id).ToHashSet();
            // Compares by action item id, not by row instance; an empty selection returns true.
            return UncompletedSelectedActionItems.All(x => callActionItemIds.Contains(x.ActionItem.id));
        }

        public void RefreshAvailableActionItems(List<VMCallActionItem> newAvailableActionItems)
        {
            // Ids are captured before the reset below, because resetting the rows and clearing the
            // set would lose which items were checked.
            var previouslySelectedActionItems = UncompletedSelectedActionItems.Select(x => x.ActionItem.id).ToHashSet();

            AvailableActionItems.ForEach(x => x.ResetActionItem());
            UncompletedSelectedActionItems.Clear();

            newAvailableActionItems.Where(x => !x.IsReadOnly).ForEach(newActionItem =>
           {
               // The callback must be attached before IsSelected is set, so the re-selection below
               // adds the new row to UncompletedSelectedActionItems. Read-only rows get no
               // callback and never enter the set.
               newActionItem.OnSelectionChanged = ActionItemSelectionChanged;

               // Example: if the old selection held ids A and C and the new list has unlocked rows
               // A and B, only the new A row is checked and added.
               if (previouslySelectedActionItems.Contains(newActionItem.ActionItem.id))
                   newActionItem.IsSelected = true;
           });

            AvailableActionItems.Reset(newAvailableActionItems);
        }

        public void SaveUncompletedSelectedActionItems(MCall call)
        {
            // A null call leaves the selection and the rows untouched.
            if (call == null)
                return;

            var callActionItems = call.GetChild("action_items__vr");

            HashSet<string> uncompletedSelectedActionItemIds = UncompletedSelectedActionItems.Select(x => x.ActionItem.id).ToHashSet();

            // Existing children with the same ids are removed first so the updated item is not
            // listed twice on the call.
            callActionItems.RemoveAll(x => uncompletedSelectedActionItemIds.Contains(x.id));

            foreach (var uncompletedActionItem in UncompletedSelectedActionItems)
            {
                // Rows in the set are already selected, so SetToReadOnly leaves IsSelected
                // unchanged and fires no callback during this loop.
                uncompletedActionItem.SetToReadOnly();
                var actionItem = uncompletedActionItem.ActionItem;
                actionItem.action_item_status__v = "completed__v";
                actionItem.call2__v = call.id;
                // The completion date is taken from the call's date, not from the current time.
                actionItem.completed_date__v = call.call_date__v;
                actionItem.completed_by__v = _userId;
                actionItem.References["call2__vr"] = call;

                callActionItems.Add(actionItem);

                // Kept past the clear below so ValidateSelectedActionItemsRules can still check
                // these items.
                _savedActionItemsToValidate.Add(uncompletedActionItem);
            }

            // Uncheck all the local action items
            UncompletedSelectedActionItems.Clear();
        }

        public IList<string> ValidateSelectedActionItemsRules()
        {
            var actionItemRules = RepoValidationRules.GetValidationRules("action_item__v", string.Empty);

            // Both the rows still selected and the rows already saved to a call are validated.
            var itemsToValidate = UncompletedSelectedActionItems.Concat(_savedActionItemsToValidate);

            // Runs every rule against every item and keeps only non-empty messages, e.g. 2 rules
            // and 3 items give 6 runs and up to 6 errors.
            return (from rule in actionItemRules
                    from actionItem in itemsToValidate
                    select new { rule, actionItem }).Select(item => ValidationHelpers.RunValidationRule(item.rule, item.actionItem.ActionItem)).Where(errorMessage => errorMessage.IsSomething()).ToList();
        }

        /// <summary>
        /// A HashSet makes a repeated add, or a remove of a row that is not there, have no effect.
        /// </summary>
        private void ActionItemSelectionChanged(VMCallActionItem item, bool isSelected)
        {
            if (isSelected)
                UncompletedSelectedActionItems.Add(item);
            else
                UncompletedSelectedActionItems.Remove(item);
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Detaches each row's callback and restores its saved selection, so the rows stop
            // writing into this object after cleanup.
            AvailableActionItems.ForEach(x => x.ResetActionItem());
        }
    }
}
