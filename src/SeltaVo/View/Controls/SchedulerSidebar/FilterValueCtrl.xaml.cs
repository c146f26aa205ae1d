/*
 * Shows one editor for a sidebar filter's compared value and reads the edited value back as a
 * string. Initialize must run first: it picks a combo box, a date picker or a text box from the
 * filter type, fills it from the filter item, and writes a type tag on the panel.
 * GetComparedDataFromCtrl later reads that tag to decide which editor's value to return. Any edit
 * raises PropertyChanged with the name of the editor that changed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.ConnectedMode;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.SchedulerSidebar
{
    public sealed partial class FilterValueCtrl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passing no argument uses the calling member's name; the editor handlers below pass the
        /// editor's name instead.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SidebarFilterItem FilterItem { get; private set; }
        public SidebarFilterBaseType FilterType { get; private set; }

        public FilterValueCtrl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Call this before GetComparedDataFromCtrl, because the panel tag it sets is what selects
        /// the editor to read.
        /// </summary>
        public void Initialize(SidebarFilterItem filterItem, SidebarFilterBaseType filterType)
        {
            FilterItem = filterItem;
            FilterType = filterType;

            // hide all
            compared_TextCtrl.Visibility = Visibility.Collapsed;
            compared_DateTimeCtrl.Visibility = Visibility.Collapsed;
            compared_ComboCtrl.Visibility = Visibility.Collapsed;
            // Clearing the combo's Tag stops a pick list from an earlier call being used for a
            // yes/no filter, which GetComparedDataFromCtrl would otherwise turn into a pick-list
            // Name.
            compared_ComboCtrl.Tag = null;

            stackPanelCtrlsHolder.Tag = null;
            if (FilterType is SidebarCheckBoxType)
            {
                string yesLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, "Common", "Yes");
                string noLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, "Common", "No");
                stackPanelCtrlsHolder.Tag = typeof(ComboBox).ToString();
                compared_ComboCtrl.Visibility = Visibility.Visible;
                compared_ComboCtrl.PlaceholderText = string.Empty;
                compared_ComboCtrl.ItemsSource = null;
                compared_ComboCtrl.ItemsSource = new List<string> { yesLabel, noLabel };
                // An item is selected only when the compared value equals one of the localized
                // Yes/No labels; any other value leaves the combo empty.
                compared_ComboCtrl.SelectedItem = FilterItem.ComparedValue;
            }
            else if (FilterType is SidebarDateOnlyType || FilterType is SidebarDateTimeType)
            {
                stackPanelCtrlsHolder.Tag = typeof(DateTime).ToString();
                compared_DateTimeCtrl.DateTimeEntryMode = Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.Date;
                // An unparsable or null compared value gives a null date, so the picker starts
                // empty.
                compared_DateTimeCtrl.Date = GetDateFromString(FilterItem.ComparedValue);
                compared_DateTimeCtrl.Visibility = Visibility.Visible;
            }
            else if (FilterType is SidebarPickListType || FilterType is SidebarPickListMultiSelectionsType)
            {
                stackPanelCtrlsHolder.Tag = typeof(ComboBox).ToString();
                compared_ComboCtrl.Visibility = Visibility.Visible;
                compared_ComboCtrl.PlaceholderText = string.Empty;

                // The old list is dropped before the new one is bound.
                compared_ComboCtrl.ItemsSource = null;
                compared_ComboCtrl.ItemsSource = GetPickListItems(FilterItem);
                compared_ComboCtrl.SelectedItem = GetPickListItem(FilterItem);
                // The pick list is kept on the combo so the selected index can later be mapped
                // back to an entry's Name.
                compared_ComboCtrl.Tag = FilterItem.PickList;
            }
            else
            {
                stackPanelCtrlsHolder.Tag = typeof(string).ToString();
                compared_TextCtrl.Text = filterItem.ComparedValue;
                compared_TextCtrl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears all three editors; the panel tag is kept, so the same editor stays in use.
        /// </summary>
        public void ClearValue()
        {
            compared_TextCtrl.Text = "";
            compared_ComboCtrl.SelectedItem = null;
            compared_DateTimeCtrl.Date = null;
        }

        /// <summary>
        /// Parses with the current culture's format rules; on failure it returns null rather than
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? GetDateFromString(string dateValue)
        {
            DateTime date;
            if (DateTime.TryParse(dateValue, out date))
            {
                return date;
            }
            return null;
        }

        /// <summary>
        /// Item order follows the pick list, so a combo index is also an index into the pick list.
        /// </summary>
        private List<string> GetPickListItems(SidebarFilterItem item)
        {
            var pickListItems = new List<string>();
            if (item.PickList != null)
            {
                pickListItems.AddRange(item.PickList.Select(x => x.Label).ToList());
            }
            return pickListItems;
        }

        /// <summary>
        /// Matches the compared value by Name first and by Label second, and returns a Label in
        /// both cases. For an entry with Name "A1" and Label "Open", the value "A1" gives "Open",
        /// and so does "Open".
        /// </summary>
        private object GetPickListItem(SidebarFilterItem item)
        {
            if (item.PickList == null || item.PickList.Count == 0)
            {
                return null;
            }

            var labelRetrieved = item.PickList.FirstOrDefault(x => x.Name == item.ComparedValue)?.Label;
            if (!string.IsNullOrEmpty(labelRetrieved))
            {
                return labelRetrieved;
            }

            return item.PickList.FirstOrDefault(x => x.Label == item.ComparedValue)?.Label;
        }

        private void compared_TextCtrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Listeners receive the editor's field name rather than the name of a bindable
            // property.
            OnPropertyChanged(nameof(compared_TextCtrl));
        }

        private void compared_DateTimeCtrl_Changed(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(compared_DateTimeCtrl));
        }

        private void compared_ComboCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(compared_ComboCtrl));
        }

        /// <summary>
        /// The index is -1 unless the combo holds a pick list and has a selection. With no tag or
        /// no selection the result is an empty string, never null.
        /// </summary>
        public string GetComparedDataFromCtrl(out int pickListIndex)
        {
            pickListIndex = -1;
            string comparedData = null;
            if (stackPanelCtrlsHolder.Tag is string)
            {
                string tag = (stackPanelCtrlsHolder.Tag as string);
                if (tag == typeof(string).ToString())
                {
                    comparedData = compared_TextCtrl.Text;
                }
                if (tag == typeof(ComboBox).ToString() && compared_ComboCtrl.SelectedIndex != -1)
                {
                    // For a yes/no filter there is no pick list, so the localized label is
                    // returned as is.
                    comparedData = compared_ComboCtrl.SelectedItem as string;
                    var pickList = compared_ComboCtrl.Tag as List<global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry>;
                    if (pickList != null)
                    {
                        pickListIndex = compared_ComboCtrl.SelectedIndex;
                        if (pickListIndex >= 0 && pickListIndex < pickList.Count)
                        {
                            // The entry's Name is returned rather than the label that is shown.
                            comparedData = pickList[pickListIndex].Name;
                        }
                        else
                        {
                            comparedData = null;
                        }
                    }
                }
                if (tag == typeof(DateTime).ToString())
                {
                    // A set date is written in the current culture's short date pattern; an empty
                    // picker gives an empty string.
                    comparedData = compared_DateTimeCtrl.Date.HasValue ? compared_DateTimeCtrl.Date.Value.ToString("d", CultureInfo.CurrentCulture) : string.Empty;
                }

            }
            return comparedData ?? string.Empty;
        }
    }
}
