/*
 * Attaching a CheckBox to a ListView turns it into a select-all box that mirrors the list's
 * selection. Each ListView keeps its current SelectionSyncLogic in a private attached property.
 * Assigning a new CheckBox detaches the old logic first, and assigning null only detaches it. The
 * logic forces multi-selection and listens to both controls. A flag keeps changes made on one side
 * from echoing back from the other.
 */
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Tortenex.CrmDesktop.Views.Utils;

public static class ListViewSelectAllHelper
{
    public static readonly DependencyProperty SelectAllCheckBoxProperty =
        DependencyProperty.RegisterAttached(
            "SelectAllCheckBox",
            typeof(CheckBox),
            typeof(ListViewSelectAllHelper),
            new PropertyMetadata(null, OnSelectAllCheckBoxChanged));

    private static readonly DependencyProperty ActiveLogicProperty =
        DependencyProperty.RegisterAttached("ActiveLogic",
            typeof(SelectionSyncLogic), typeof(ListViewSelectAllHelper),
            new PropertyMetadata(null));

    public static void SetSelectAllCheckBox(DependencyObject element, CheckBox value)
    {
        element.SetValue(SelectAllCheckBoxProperty, value);
    }

    public static CheckBox GetSelectAllCheckBox(DependencyObject element)
    {
        return (CheckBox)element.GetValue(SelectAllCheckBoxProperty);
    }

    private static void OnSelectAllCheckBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListView lv) return;

        var existingLogic = (SelectionSyncLogic)d.GetValue(ActiveLogicProperty);
        if (existingLogic != null)
        {
            existingLogic.Detach();
            d.SetValue(ActiveLogicProperty, null);
        }

        if (e.NewValue is not CheckBox cb) return;

        var newLogic = new SelectionSyncLogic(lv, cb);
        d.SetValue(ActiveLogicProperty, newLogic);
    }

    private class SelectionSyncLogic
    {
        private readonly ListView _listView;
        private readonly CheckBox _checkBox;
        private bool _isSyncing;

        public SelectionSyncLogic(ListView listView, CheckBox checkBox)
        {
            _listView = listView;
            _checkBox = checkBox;

            // Multiple mode allows SelectAll and partial selection; three-state lets the box show
            // null when only some items are selected.
            _listView.SelectionMode = ListViewSelectionMode.Multiple;
            _checkBox.IsThreeState = true;

            _listView.SelectionChanged += OnSelectionChanged;
            _checkBox.Click += OnCheckBoxClick;

            SyncCheckboxState();
        }

        public void Detach()
        {
            _listView.SelectionChanged -= OnSelectionChanged;
            _checkBox.Click -= OnCheckBoxClick;
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // A three-state ToggleButton goes from checked to indeterminate on click, so null here
            // means the box was full and the click clears everything; any other resulting state
            // selects all items, including a click from the partial state.
            if (_isSyncing) return;

            // The flag makes the SyncCheckboxState call triggered by SelectAll or DeselectAll
            // return at once, so the value set here is kept.
            _isSyncing = true;

            if (_checkBox.IsChecked == null)
            {
                _checkBox.IsChecked = false;
                _listView.DeselectAll();
            }
            else
            {
                _checkBox.IsChecked = true;
                _listView.SelectAll();
            }

            _isSyncing = false;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SyncCheckboxState();
        }

        private void SyncCheckboxState()
        {
            if (_isSyncing) return;
            _isSyncing = true;

            var totalCount = _listView.Items.Count;
            // Counts selected items through SelectedRanges; e.g. ranges of length 3 and 2 in a
            // 10-item list give 5, which is neither 0 nor 10, so the box becomes indeterminate
            // (null).
            var selectedCount = _listView.SelectedRanges.Sum(r => (int)r.Length);

            // An empty list shows unchecked even though 0 selected equals 0 total.
            if (totalCount == 0)
                _checkBox.IsChecked = false;
            else if (selectedCount == totalCount)
                _checkBox.IsChecked = true;
            else if (selectedCount == 0)
                _checkBox.IsChecked = false;
            else
                _checkBox.IsChecked = null;

            _isSyncing = false;
        }
    }
}
