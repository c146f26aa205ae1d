/*
 * Implements a multi-select dropdown. Each source item is wrapped in a MultiSelectComboBoxDataItem
 * row that holds its display text, and the rows fill a ListView inside the button's flyout.
 * Selection is synced both ways: SelectItems copies SelectedItems into the ListView, and the
 * ListView's selection handler writes back to SelectedItems, with two flags keeping each direction
 * from re-triggering the other. Items are matched to rows by display text, not by reference. After
 * each sync, SetText rebuilds the display strings and SelectionChangedEvent reports the new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Service;

namespace Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox
{
    public sealed partial class MultiSelectComboBox
    {
        public static readonly DependencyProperty MultiSelectComboBoxSourceProperty = DependencyProperty.Register(
            nameof(MultiSelectComboBoxSource), typeof(IEnumerable), typeof(MultiSelectComboBox),
            new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// This one instance is cleared and refilled on every reload rather than replaced, so the
        /// ListView can keep it as its ItemsSource.
        /// </summary>
        private readonly ObservableCollection<MultiSelectComboBoxDataItem> _multiSelectComboBoxDataItems;

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(MultiSelectComboBox),
                new PropertyMetadata(null, OnSelectedItemsChanged));

        /// <summary>
        /// Set while the control assigns SelectedItems itself, so OnSelectedItemsChanged does not
        /// push that same value back into the ListView.
        /// </summary>
        private bool _isUpdatingSelectedItemsProperty;
        /// <summary>
        /// Set while code clears or changes the rows or the ListView selection, so the selection
        /// handler does not write a partial or empty selection back into SelectedItems.
        /// </summary>
        private bool _isUpdatingListViewSelectedItems;

        public MultiSelectComboBox()
        {
            _multiSelectComboBoxDataItems = new ObservableCollection<MultiSelectComboBoxDataItem>();
            InitializeComponent();
        }

        /// <summary>
        /// An IList source is used as is. Any other IEnumerable is copied into a new list on every
        /// read, so each access enumerates the source again. A null source gives null.
        /// </summary>
        private IList _collection => MultiSelectComboBoxSource as IList ?? MultiSelectComboBoxSource?.Cast<object>().ToList();

        public IEnumerable MultiSelectComboBoxSource
        {
            get => (IEnumerable) GetValue(MultiSelectComboBoxSourceProperty);
            set => SetValue(MultiSelectComboBoxSourceProperty, value);
        }

        /// <summary>
        /// Unhooks the old source before reloading so a replaced collection no longer triggers
        /// reloads. The new source is hooked only after the first load, and SelectedItems is
        /// reapplied to its rows.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var genericComboBox = d as MultiSelectComboBox;
            if (genericComboBox != null)
            {
                if (e.OldValue is INotifyCollectionChanged oldCollection)
                {
                    oldCollection.CollectionChanged -= genericComboBox.OnItemsSourceCollectionChanged;
                }

                genericComboBox.LoadItemsSource();
                genericComboBox.SelectItems();

                if (e.NewValue is INotifyCollectionChanged newCollection)
                {
                    newCollection.CollectionChanged += genericComboBox.OnItemsSourceCollectionChanged;
                }
            }
        }

        public IList SelectedItems
        {
            get => (IList) GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MultiSelectComboBox genericComboBox && !genericComboBox._isUpdatingSelectedItemsProperty)
            {
                // Order matters: rows are selected first, so SetText reads the new ListView
                // selection before the event reports the list.
                genericComboBox.SelectItems();
                genericComboBox.SetText();
                // The event is raised for external assignments too, not only for clicks in the
                // list.
                genericComboBox.SelectionChanged(genericComboBox.SelectedItems);
            }
        }

        /// <summary>
        /// The argument is the current SelectedItems list of source items, not the wrapper rows.
        /// </summary>
        public event EventHandler<IList>? SelectionChangedEvent;

        private void SelectionChanged(IList args) => SelectionChangedEvent?.Invoke(this, args);

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata(string.Empty, TextPropertyChangedCallback));

        private static void TextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MultiSelectComboBox multiSelectComboBox)
            {
                // A non-string value, such as null, is ignored, so the button keeps its previous
                // text.
                if (e.NewValue is string newStrValue)
                {
                    multiSelectComboBox.MultiSelectButtonControl.Text = newStrValue;
                }
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(
            nameof(DefaultText), typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata(string.Empty, OnDefaultTextChanged));

        public string DefaultText
        {
            get => (string)GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value);
        }

        private static void OnDefaultTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is MultiSelectComboBox multiSelectComboBox)
            {
                // DefaultText is applied only while no row is selected; otherwise Text keeps
                // showing the joined selection.
                if(multiSelectComboBox.MultiSelectComboListView.SelectedItems.Count == 0)
                {
                    multiSelectComboBox.SetText();
                }
            }
        }

        /// <summary>
        /// Holds the selected display texts joined with ';'. It has no change callback and is
        /// written only by SetText.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsTextProperty = DependencyProperty.Register(
            nameof(SelectedItemsText), typeof(string), typeof(MultiSelectComboBox), new PropertyMetadata(string.Empty));

        public string SelectedItemsText
        {
            get => (string) GetValue(SelectedItemsTextProperty);
            set => SetValue(SelectedItemsTextProperty, value);
        }

        /// <summary>
        /// Has no change callback: existing rows keep texts built with the old path until the next
        /// LoadItemsSource.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(
            nameof(DisplayMemberPath), typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata(string.Empty));

        public string DisplayMemberPath
        {
            get => (string) GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        private void SelectItems()
        {
            // With a null SelectedItems the ListView selection is left as it is rather than
            // cleared.
            if (SelectedItems == null)
            {
                return;
            }

            // Guards the ListView selection handler while the selection is cleared and rebuilt one
            // row at a time.
            _isUpdatingListViewSelectedItems = true;
            MultiSelectComboListView.SelectedItems.Clear();
            foreach (var item in SelectedItems)
            {
                // GetPropValue returns the item itself when DisplayMemberPath is empty. A null
                // property value matches no row.
                var comboBoxItem =
                    _multiSelectComboBoxDataItems.FirstOrDefault(i =>
                        i.DisplayItemText != null &&
                        i.DisplayItemText == MultiSelectComboBoxDataItem.GetPropValue(item, DisplayMemberPath)
                            ?.ToString());

                // An item with no matching row is not selected in the ListView but stays in
                // SelectedItems. With duplicate display texts, only the first matching row is
                // selected.
                if (comboBoxItem != null)
                {
                    MultiSelectComboListView.SelectedItems.Add(comboBoxItem);
                }
            }

            _isUpdatingListViewSelectedItems = false;
        }

        /// <summary>
        /// Any change to the source collection rebuilds every row and then reapplies SelectedItems,
        /// because the rows hold no link back to source positions.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadItemsSource();
            SelectItems();
        }

        private void LoadItemsSource()
        {
            // Removing rows that are selected changes the ListView selection. Without the flag,
            // the handler would overwrite SelectedItems with the shrinking selection.
            _isUpdatingListViewSelectedItems = true;
            while (_multiSelectComboBoxDataItems.Count > 0)
            {
                _multiSelectComboBoxDataItems.RemoveAt(0);
            }
            _isUpdatingListViewSelectedItems = false;

            if (_collection == null)
            {
                return;
            }

            // The source is read through _collection, which copies a MultiSelectComboBoxSource
            // that is only an IEnumerable into a list.
            foreach (var item in _collection)
            {
                var newItem = new MultiSelectComboBoxDataItem(item, DisplayMemberPath);
                _multiSelectComboBoxDataItems.Add(newItem);
            }

            // Skipped while MultiSelectButtonControl is still null; the OnLoaded handler also
            // assigns the rows.
            if (MultiSelectButtonControl != null && MultiSelectComboListView.ItemsSource != _multiSelectComboBoxDataItems)
            {
                MultiSelectComboListView.ItemsSource = _multiSelectComboBoxDataItems;
            }
        }

        private void SetText()
        {
            try
            {
                // For example, selected rows "A" and "B" give Text "A, B" and SelectedItemsText
                // "A;B".
                if (MultiSelectComboListView.SelectedItems.Count > 0)
                {
                    var selectedValues = MultiSelectComboListView.SelectedItems
                        .OfType<MultiSelectComboBoxDataItem>()
                        .Select(x => x.DisplayItemText)
                        .ToList();

                    Text = string.Join(", ", selectedValues);
                    SelectedItemsText = string.Join(';', selectedValues);
                    // Clearing the local value lets the button's foreground come back from its
                    // style or template instead of the secondary brush set below.
                    MultiSelectButtonControl.ClearValue(Control.ForegroundProperty);
                }
                else
                {
                    Text = DefaultText;
                    SelectedItemsText = string.Empty;
                    MultiSelectButtonControl.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundSecondary);
                }
            }
            catch (Exception exception)
            {
                // Exceptions are written to the activity log and not rethrown, so a failure here
                // leaves the previous text in place.
                ActivityLog.updateActionLog(
                    "Exception Tracking",
                    nameof(MultiSelectComboBox) + "." + nameof(SetText),
                    exception.ToString(),
                    ActivityLog.logid.Invalid);
            }
        }

        private void MultiSelectCombo_OnLoaded(object sender, RoutedEventArgs e)
        {
            MultiSelectComboListView.ItemsSource = _multiSelectComboBoxDataItems;
        }

        private void MultiSelectComboListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingListViewSelectedItems)
            {
                return;
            }

            // A new collection is built on every change, so the SelectedItems property gets a new
            // value each time rather than a mutated one.
            var items = new ObservableCollection<object>();
            foreach (var item in MultiSelectComboListView.SelectedItems.OfType<MultiSelectComboBoxDataItem>())
            {
                items.Add(item.Item);
            }

            // The flag makes OnSelectedItemsChanged skip its work, so the selection just made by
            // the user is not cleared and rebuilt.
            _isUpdatingSelectedItemsProperty = true;
            SelectedItems = items;
            _isUpdatingSelectedItemsProperty = false;
            SetText();
            SelectionChanged(SelectedItems);
        }

        private void FlyoutBase_OnOpened(object sender, object e)
        {
            // Makes the dropdown list as wide as the button each time the flyout opens.
            MultiSelectComboListView.Width = MultiSelectButtonControl.ActualWidth;
        }

        public void CloseFlyout()
        {
            MultiSelectButtonControl.Flyout?.Hide();
            // After hiding, SelectedItems is reapplied to the rows and the text refreshed, so the
            // ListView shows the bound selection again.
            SelectItems();
            SetText();
        }

        public DSButton MultiSelectDSButton => MultiSelectButtonControl;
    }

    /// <summary>
    /// Wraps one source item together with the text used both to display it and to match it against
    /// SelectedItems.
    /// </summary>
    public class MultiSelectComboBoxDataItem : INotifyPropertyChanged
    {
        private string _displayItemText;
        private bool _isSelected;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public MultiSelectComboBoxDataItem(object item, string displayMemberPath)
        {
            Item = item;
            DisplayMemberPath = displayMemberPath;

            var displayItemText = GetPropValue(Item, DisplayMemberPath);
            // The text is computed only once, at construction. A null property value leaves
            // DisplayItemText null, and such a row never matches in SelectItems.
            if (displayItemText != null)
            {
                DisplayItemText = displayItemText.ToString();
            }
        }

        public string DisplayItemText
        {
            get => _displayItemText;
            set
            {
                _displayItemText = value;
                NotifyPropertyChanged(nameof(DisplayItemText));
            }
        }

        private object _item;

        public object Item
        {
            get => _item;
            set
            {
                _item = value;
                NotifyPropertyChanged(nameof(Item));
            }
        }

        public string DisplayMemberPath { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads one public property by reflection. propName is a single property name, not a
        /// dotted path. An empty or null name returns the source itself, so the item's ToString
        /// becomes the display text.
        /// </summary>
        public static object GetPropValue(object source, string propName)
        {
            if (string.IsNullOrEmpty(propName))
            {
                return source;
            }

            var pi = source.GetType().GetProperty(propName);
            return pi.GetValue(source, null);
        }
    }
}
