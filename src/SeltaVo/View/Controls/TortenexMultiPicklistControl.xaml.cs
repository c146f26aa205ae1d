/*
 * A multi-select list box control that sums up its selection as a count and a semicolon-joined
 * value string. It is backed by a view model holding the entries, a View All / View Selected
 * toggle and their localized labels. The view-model constructors wrap the caller's view model in a
 * VMMultiPicklist, make it the DataContext and listen to the list box selection. Each selection
 * change writes the count into the view model, which refreshes the View Selected label.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.ViewModel;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// A reusable control to provide common picklist functionality.
    /// </summary>
    public partial class TortenexMultiPicklistControl : UserControl
    {
        /// <summary>
        /// This is the same instance as DataContext when the control is built through a view-model
        /// constructor; the parameterless constructor leaves it null.
        /// </summary>
        private VMMultiPicklist _vm;
        
        /// <summary>
        /// Values for ViewModeButtonPosition; Right is the registered default.
        /// </summary>
        public enum ButtonPosition
        {
            Right,
            Top
        }

        public static readonly DependencyProperty ViewModeButtonPositionProperty =
            DependencyProperty.Register("ViewModeButtonPosition", typeof(ButtonPosition), typeof(TortenexMultiPicklistControl), new PropertyMetadata(ButtonPosition.Right));

        public ButtonPosition ViewModeButtonPosition
        {
            get
            {
                return (ButtonPosition)GetValue(ViewModeButtonPositionProperty);
            }
            set
            {
                SetValue(ViewModeButtonPositionProperty, value);
            }
        }

        /// <summary>
        /// Computed from ViewModeButtonPosition on each read, with no change notification of their
        /// own.
        /// </summary>
        public Boolean IsButtonPositionRight
        {
            get { return TortenexMultiPicklistControl.ButtonPosition.Right == ViewModeButtonPosition; }
        }

        public Boolean IsButtonPositionTop
        {
            get { return TortenexMultiPicklistControl.ButtonPosition.Top == ViewModeButtonPosition; }
        }

        /// <summary>
        /// NaN leaves the height to layout; only the Right position fixes it at 174.
        /// </summary>
        public Double ControlHeight
        {
            get
            {
                Double height = Double.NaN;
                if(IsButtonPositionRight)
                {
                    height = 174;
                }

                return height;
            }
        }

        public VMMultiPicklist VM
        {
            get { return _vm; }
            set { _vm = value; }
        }
        /// <summary>
        /// SelectionChanged is hooked here and unhooked again in listbox_Unloaded.
        /// </summary>
        public TortenexMultiPicklistControl(TortenexObservableObject vm)
        {
            this.InitializeComponent();
            listbox.SelectionChanged += MultiPicklist_SelectionChanged;
            DataContext = _vm = new VMMultiPicklist(vm);
        }

        /// <summary>
        /// The cast succeeds only when the VMBase instance is also a TortenexObservableObject;
        /// otherwise it throws InvalidCastException.
        /// </summary>
        public TortenexMultiPicklistControl(VMBase vm, ButtonPosition btnPosition) : this(vm)
        {
            // Applied after the chained constructor has created and bound the view model.
            ViewModeButtonPosition = btnPosition;
        }

        /// <summary>
        /// Only loads the XAML: no view model is created and SelectionChanged is not subscribed.
        /// </summary>
        public TortenexMultiPicklistControl()
        {
            this.InitializeComponent();
        }

        public ListBox MultiListBox
        {
            get { return listbox; }
        }

        /// <summary>
        /// Written by the selection handler; it is empty when no selected item is a picklist entry.
        /// </summary>
        public string SelectedValue
        {
            get; set;
        }

        private void ButtonViewAll_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the view-model setter, which also clears IsViewSelectedSelected.
            _vm.IsViewAllSelected = true;
        }

        private void ButtonViewSelected_Click(object sender, RoutedEventArgs e)
        {
            _vm.IsViewSelectedSelected = true;
        }

        /// <summary>
        /// Example: selected entries with values A, B and C give NumSelected 3 and SelectedValue
        /// "A;B;C". Items that are not TortenexPicklistEntry still count toward NumSelected but add
        /// no value.
        /// </summary>
        private void MultiPicklist_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            _vm.NumSelected = listbox.SelectedItems.Count;
            string selected = String.Empty;
            if (listbox.SelectedItems != null)
            {
                foreach (object item in listbox.SelectedItems)
                {
                    TortenexPicklistEntry entry = item as TortenexPicklistEntry;
                    if (entry != null)
                    {
                        selected += selected.Equals(String.Empty) ? entry.Value : ";" + entry.Value;
                    }
                }
            }
            // A plain auto-property, so bindings are not told about the new string.
            SelectedValue = selected;
        }

        private void listbox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the handler added in the view-model constructor.
            listbox.SelectionChanged -= MultiPicklist_SelectionChanged;
        }
    }
    /// <summary>
    /// View model for the picklist, whose two view flags are always complementary.
    /// </summary>
    public class VMMultiPicklist : TortenexObservableObject
    {
        private ObservableCollection<TortenexPicklistEntry> _pickList;
        private bool _isViewSelectedSelected;
        private int _numSelected;
        private string _viewSelectedContent;
        private string _viewAllContent;
        /// <summary>
        /// Starts in View All mode; the View Selected flag starts false.
        /// </summary>
        private bool _isViewAllSelected = true;

        public VMMultiPicklist (TortenexObservableObject vm)
        {
            VM = vm;
        }

        /// <summary>
        ///  Utilized to populate to SelectedValue of the picklist from the ViewModel
        /// </summary>
        public TortenexObservableObject VM { get; set; }
        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so only the
        /// current list is observed and assigning the same instance does nothing.
        /// </summary>
        public ObservableCollection<TortenexPicklistEntry> PickListEntries
        {
            get { return _pickList; }
            set
            {
                if (_pickList != value)
                {
                    if (_pickList != null)
                    {
                        _pickList.CollectionChanged -= _pickList_CollectionChanged;
                    }
                    _pickList = value;
                    _pickList.CollectionChanged += _pickList_CollectionChanged;
                    RaisePropertyChanged("PickListEntries");
                    
                }
            }
        }

        /// <summary>
        /// Any add, remove or reset re-raises PickListEntries so bindings re-read the list.
        /// </summary>
        private void _pickList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("PickListEntries");
        }

        /// <summary>
        /// Detaches from the current collection after the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (_pickList != null)
            {
                _pickList.CollectionChanged -= _pickList_CollectionChanged;
            }
        }

        /// <summary>
        /// Setting either flag sets the other to its opposite, then raises both flags plus
        /// PickListEntries so the shown list can refresh for the new mode.
        /// </summary>
        public bool IsViewAllSelected
        {
            get { return _isViewAllSelected; }
            set
            {
                _isViewAllSelected = value;
                _isViewSelectedSelected = !_isViewAllSelected;
                RaisePropertyChanged("IsViewAllSelected");
                RaisePropertyChanged("IsViewSelectedSelected");
                RaisePropertyChanged("PickListEntries");
            }
        }

        /// <summary>
        /// Mirror of IsViewAllSelected.
        /// </summary>
        public bool IsViewSelectedSelected
        {
            get { return _isViewSelectedSelected; }
            set
            {
                _isViewSelectedSelected = value;
                _isViewAllSelected = !_isViewSelectedSelected;
                RaisePropertyChanged("IsViewSelectedSelected");
                RaisePropertyChanged("IsViewAllSelected");
                RaisePropertyChanged("PickListEntries");
            }
        }

        /// <summary>
        /// Also raises ViewSelectedContent, because that label embeds the count.
        /// </summary>
        public int NumSelected
        {
            get { return _numSelected; }
            set
            {
                _numSelected = value;
                RaisePropertyChanged("NumSelected");
                RaisePropertyChanged("ViewSelectedContent");
            }
        }

        /// <summary>
        /// The format string comes from the message catalog on first read and is then cached; the
        /// count is formatted in on every read, so the default with NumSelected 3 gives "View
        /// Selected (3)".
        /// </summary>
        public string ViewSelectedContent
        {
            get
            {
                if (_viewSelectedContent == null)
                {
                    _viewSelectedContent = MessageManager.getMessageCatalogWithDefault("View_Selected", MessageCatalogConstants.MSG_CAT_COMMON, "View Selected ({0})");
                }
                return String.Format(_viewSelectedContent, NumSelected);
            }
        }

        /// <summary>
        /// Fetched once and cached, with no formatting.
        /// </summary>
        public string ViewAllContent
        {
            get
            {
                if (_viewAllContent == null)
                {
                    _viewAllContent = MessageManager.getMessageCatalogWithDefault("View_All", MessageCatalogConstants.MSG_CAT_COMMON, "View All");
                }
                return _viewAllContent;
            }
        }
    }
}
