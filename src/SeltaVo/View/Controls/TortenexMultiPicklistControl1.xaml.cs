/*
 * Keeps a list box's multi-selection and a semicolon-joined string of the selected item Values in
 * sync in both directions, and shows the selected count in two text blocks, one for each button
 * layout. Assigning ItemsSource takes a snapshot of its entries into a private copy and then
 * reapplies SelectedValue. Assigning SelectedValue selects the matching items, and a user
 * selection writes the joined string back to SelectedValue. The View All and View Selected buttons
 * set the two mode flags and then add or remove entries in the bound ItemsSource collection
 * itself, using the snapshot to restore entries that were removed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using SeltaVo.Settings;
using System.Linq;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexMultiPicklistControl1 : UserControl
    {
        /// <summary>
        /// Snapshot of ItemsSource made of new MyKeyValue copies, taken whenever the property is
        /// assigned; switching back to View All uses it to put removed entries back at their
        /// original index.
        /// </summary>
        private ObservableCollection<MyKeyValue> _itemsSource
            = new ObservableCollection<MyKeyValue>();

        public enum ButtonPosition
        {
            Right,
            Top
        };

        /// <summary>
        /// Chooses which layout's buttons and count text apply; IsButtonPositionRight,
        /// IsButtonPositionTop and ControlHeight are derived from it.
        /// </summary>
        public static readonly DependencyProperty ViewModeButtonPositionProperty =
            DependencyProperty.Register("ViewModeButtonPosition", typeof(ButtonPosition), typeof(TortenexMultiPicklistControl1),
                new PropertyMetadata(ButtonPosition.Right));

        public static readonly DependencyProperty IsViewAllSelectedProperty
            = DependencyProperty.Register("IsViewAllSelected", typeof(bool), typeof(TortenexMultiPicklistControl1),
                new PropertyMetadata(true));

        public static readonly DependencyProperty IsViewSelectedSelectedProperty
            = DependencyProperty.Register("IsViewSelectedSelected", typeof(bool), typeof(TortenexMultiPicklistControl1),
                new PropertyMetadata(false));

        /// <summary>
        /// Only assigning a different collection runs UpdateItemsSource; adding or removing entries
        /// in the same collection does not retake the snapshot.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty
           = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<MyKeyValue>), typeof(TortenexMultiPicklistControl1),
               new PropertyMetadata(null, (d, a) => { (d as TortenexMultiPicklistControl1).UpdateItemsSource(); }));

        /// <summary>
        /// Holds the semicolon-joined Values of the selected items, for example "A;C"; the change
        /// callback pushes it into the list box selection.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty
           = DependencyProperty.Register("SelectedValue", typeof(string), typeof(TortenexMultiPicklistControl1),
               new PropertyMetadata(null, (d, a) => { (d as TortenexMultiPicklistControl1).UpdateSelectedValue(); }));

        public TortenexMultiPicklistControl1()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent, which creates the list box and both text blocks;
            // both labels get the same ViewSelectedContent pattern filled with the current count.
            TextBlockViewSelectedRight.Text = TextBlockViewSelectedTop.Text = 
                string.Format(ViewSelectedContent, listbox.SelectedItems == null ? 0 : listbox.SelectedItems.Count);
        }

        public ButtonPosition ViewModeButtonPosition
        {
            get { return (ButtonPosition)GetValue(ViewModeButtonPositionProperty); }
            set { SetValue(ViewModeButtonPositionProperty, value); }
        }

        public bool IsButtonPositionRight
        {
            get { return ViewModeButtonPosition == ButtonPosition.Right; }
        }

        public bool IsButtonPositionTop
        {
            get { return ViewModeButtonPosition == ButtonPosition.Top; }
        }

        public bool IsViewAllSelected
        {
            get { return (bool)GetValue(IsViewAllSelectedProperty); }
            set { SetValue(IsViewAllSelectedProperty, value); }
        }

        public bool IsViewSelectedSelected
        {
            get { return (bool)GetValue(IsViewSelectedSelectedProperty); }
            set { SetValue(IsViewSelectedSelectedProperty, value); }
        }

        public ObservableCollection<MyKeyValue> ItemsSource
        {
            get { return (ObservableCollection<MyKeyValue>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Clears first, so assigning null leaves an empty snapshot. Reapplying SelectedValue at
        /// the end covers a SelectedValue that was set before any items arrived, when it had
        /// nothing to match.
        /// </summary>
        private void UpdateItemsSource()
        {
            _itemsSource.Clear();
            if (ItemsSource == null) return;
            foreach (MyKeyValue item in ItemsSource)
            {
                _itemsSource.Add(new MyKeyValue(item.Key, item.Value));
            }
            UpdateSelectedValue();
        }

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        private void UpdateSelectedValue()
        {
            // With no items or an empty SelectedValue, the list box selection is left as it is and
            // only the count text is refreshed.
            if (ItemsSource != null && ItemsSource.Count > 0 && !string.IsNullOrEmpty(SelectedValue))
            {
                string selectedValue = string.Empty;

                if (listbox.SelectedItems != null)
                {
                    foreach (var myKeyValue in listbox.SelectedItems)
                    {
                        if (myKeyValue is MyKeyValue)
                        {
                            selectedValue += selectedValue.Equals(string.Empty) 
                                ? ((MyKeyValue)myKeyValue).Value : ";" + ((MyKeyValue)myKeyValue).Value;
                        }
                    }
                }

                // Returning when the list box already yields the same string ends the round trip
                // from Listbox_SelectionChanged, which sets SelectedValue and so calls back into
                // this method.
                if (selectedValue == SelectedValue) return;

                string[] values = SelectedValue.Split(';');

                // temporaily remove the selection changed event handler
                listbox.SelectionChanged -= new SelectionChangedEventHandler(Listbox_SelectionChanged);

                // Without detaching the handler, each Clear and Add would raise SelectionChanged
                // and write a partial joined string back into SelectedValue in the middle of the
                // loop.
                listbox.SelectedItems.Clear();
                // Example: SelectedValue "A;C" against items with Values A, B and C selects the A
                // and C items. A value with no match is skipped, and when several items share a
                // Value the break leaves only the first one selected.
                foreach (string value in values)
                {
                    foreach (var item in ItemsSource)
                    {
                        if (item.Value.Equals(value))
                        {
                            listbox.SelectedItems.Add(item);
                            break;
                        }
                    }
                }
                listbox.SelectionChanged += new SelectionChangedEventHandler(Listbox_SelectionChanged);
            }

            TextBlockViewSelectedRight.Text = TextBlockViewSelectedTop.Text = 
                string.Format(ViewSelectedContent, listbox.SelectedItems == null ? 0 : listbox.SelectedItems.Count);
        }

        /// <summary>
        /// Returns 174 when the buttons sit to the right and NaN otherwise, which a XAML Height
        /// treats as automatic sizing.
        /// </summary>
        public double ControlHeight
        {
            get
            {
                double controlHeight = double.NaN;
                if (IsButtonPositionRight)
                    controlHeight = 174;
                return controlHeight;
            }
        }

        private string _viewSelectedContent;
        /// <summary>
        /// Looked up from the message catalog once and then cached; the pattern receives the
        /// selected count as {0}.
        /// </summary>
        public string ViewSelectedContent
        {
            get
            {
                if (_viewSelectedContent == null)
                {
                    _viewSelectedContent = MessageManager.getMessageCatalogWithDefault(
                        "View_Selected",
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "View Selected ({0})");
                }
                return _viewSelectedContent;
            }
        }

        private string _viewAllContent;
        public string ViewAllContent
        {
            get
            {
                if (_viewAllContent == null)
                {
                    _viewAllContent = MessageManager.getMessageCatalogWithDefault(
                        "View_All",
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "View All");
                }
                return _viewAllContent;
            }
        }

        private int _numSelected;
        public int NumSelected
        {
            get
            {
                return _numSelected;
            }
            set
            {
                _numSelected = value;
            }
        }

        private void Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Joins the Values in the list box's selection order and writes them to SelectedValue.
            // That write runs UpdateSelectedValue, which finds the same string and returns before
            // changing the selection. Nothing is written when ItemsSource is null or empty.
            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                string selectedValue = string.Empty;

                if (listbox.SelectedItems != null)
                {
                    foreach (var myKeyValue in listbox.SelectedItems)
                    {
                        if (myKeyValue is MyKeyValue)
                        {
                            selectedValue += selectedValue.Equals(string.Empty) 
                                ? ((MyKeyValue)myKeyValue).Value 
                                : ";" + ((MyKeyValue)myKeyValue).Value;
                        }
                    }
                }
                SelectedValue = selectedValue;

                TextBlockViewSelectedRight.Text = TextBlockViewSelectedTop.Text = 
                    string.Format(ViewSelectedContent, listbox.SelectedItems.Count);
            }
        }

        private void ButtonViewAll_Click(object sender, RoutedEventArgs e)
        {
            IsViewAllSelected = true;
            IsViewSelectedSelected = false;
            ApplyViewAllChanged();
        }

        private void ButtonViewSelected_Click(object sender, RoutedEventArgs e)
        {
            IsViewAllSelected = false;
            IsViewSelectedSelected = true;
            ApplyViewAllChanged();
        }

        /// <summary>
        /// Changes the bound ItemsSource collection in place, so the list box shows the change
        /// without a new ItemsSource assignment and the snapshot is not retaken.
        /// </summary>
        private void ApplyViewAllChanged()
        {
            if (IsViewAllSelected)
            {       // In view all mode, we need to always show the value which used to be selected but no longer an option, as a disabled item
                // Inserting each missing snapshot entry at its snapshot index restores the
                // original order when ItemsSource holds only entries taken from that order.
                for (int i = 0; i < _itemsSource.Count(); i++)
                {
                    if (!ItemsSource.Contains(_itemsSource.ElementAt(i)))
                        ItemsSource.Insert(i, _itemsSource.ElementAt(i));
                }
            }
            else
            {        // In displaying selected mode, we only need to keep selected values
                // The lookup among the selected items compares Value strings, so an entry stays
                // only when some selected item has the same Value.
                foreach (var item in _itemsSource)
                {
                    if (listbox.SelectedItems
                        .FirstOrDefault(x => ((MyKeyValue)x).Value == item.Value) == null)
                    {
                        ItemsSource.Remove(item);
                    }
                }
            }
        }
    }
}
