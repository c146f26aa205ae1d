/*
 * Shows a titled list of MyKeyValue entries for picking one or several of them, and reports back
 * through two events. The constructor takes everything up front (the items, the title, the
 * preselected entries and the ListView selection mode) and applies the preselection before the
 * control is used. Clicking Back raises onBackButtonClick, and each selection change raises
 * onSelectionChange with a copy of ListOfSelectedItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.SphereOfInfluence
{

    public delegate void BackButtonClick();
    public delegate void SelectionChange(List<MyKeyValue> selectedItems);

    public sealed partial class SOI_SelectionList : UserControl
    {
        //required
        private ObservableCollection<MyKeyValue> _listOfItems;

        //optional
        private ObservableCollection<MyKeyValue> _listOfSelectedItems;
        private string _title;
        private List<MyKeyValue> _selectedItems;
        private ListViewSelectionMode _selectionMode;

        public event BackButtonClick onBackButtonClick;
        public event SelectionChange onSelectionChange;

        public ObservableCollection<MyKeyValue> ListOfItems { get => _listOfItems; }
        public ObservableCollection<MyKeyValue> ListOfSelectedItems
        {
            get
            {
                return _listOfSelectedItems;
            }
            set
            {
                _listOfSelectedItems = value;
            }
        }

        public SOI_SelectionList(ObservableCollection<MyKeyValue> listOfItems, string title, List<MyKeyValue> selectedItems, ListViewSelectionMode selectionMode)
        {
            this.InitializeComponent();
            this._listOfItems = listOfItems;
            this._title = title;
            this._selectedItems = selectedItems;
            this._selectionMode = selectionMode;
            this.labelTitle.Text = this._title;
            this.listView.SelectionMode = _selectionMode;

            if(selectionMode == ListViewSelectionMode.Single)
            {
                // In Single mode the first selected entry's Value is read as a row index, so the
                // list must have at least one entry whose Value converts to an int; for example,
                // Value "2" selects the third row.
                this.listView.SelectedIndex = Convert.ToInt32(this._selectedItems[0].Value);
            }
            else
            {
                // In every mode except Single, the preselection goes into a new collection instead
                // of SelectedIndex.
                ListOfSelectedItems = new ObservableCollection<MyKeyValue>();
                if (selectedItems != null)
                {
                    foreach (var selectedEntry in selectedItems)
                    {
                        // Matching by Key adds the instance taken from listOfItems, not the
                        // passed-in entry. Keys with no match are skipped, so a list of three keys
                        // with one unknown yields two items.
                        var item = listOfItems.FirstOrDefault(i => i.Key == selectedEntry.Key);
                        if (item != null)
                        {
                            ListOfSelectedItems.Add(item);
                        }
                    }
                }
            }

            if (_selectionMode == ListViewSelectionMode.Multiple) 
            {
                // Checkboxes appear only in Multiple mode; Extended also takes the branch above
                // but shows no checkboxes.
                listView.IsMultiSelectCheckBoxEnabled = true;
            }
        }

        void btnBack_Click(object sender, RoutedEventArgs e)
        {
           
            if (onBackButtonClick != null)
            {
                onBackButtonClick.Invoke();
            }
        }

        
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (onSelectionChange != null)
            {
                // ToList hands subscribers a snapshot, so changes they make to it don't touch
                // ListOfSelectedItems.
                onSelectionChange.Invoke(ListOfSelectedItems.ToList());
            }
        }
    }
}
