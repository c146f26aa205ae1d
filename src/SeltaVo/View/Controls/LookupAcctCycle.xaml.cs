/*
 * Lookup popup control that lets the user search for an account, or optionally a call cycle entry
 * or account location, and reports the chosen row. GetLookupAcctCycle returns a dimmed full-window
 * Border holding the control, and tapping that backdrop closes the parent Popup. On load the
 * control builds one child lookup list per enabled mode inside panelMain, fills the type combo
 * box, and SwitchMode shows the chosen list while collapsing the others and tracking the active
 * mode in three flags. Search text is forwarded to the active list, and each list calls
 * processSelection, which stores SelectedData and closes the popup unless CLM selectors apply.
 */
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.CLM;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Windows.UI;

namespace SeltaVo.View.Controls
{
    public sealed partial class LookupAcctCycle : UserControl
    {
        /// <summary>
        /// Set by processSelection; null until a row is chosen or when the chosen item is not a
        /// GenLookupData.
        /// </summary>
        public GenLookupData SelectedData { get; set; } = null;
        public string SearchDetail { get; set; } = null;

        /// <summary>
        /// Popup that hosts border; closing it is how both a backdrop tap and a finished selection
        /// dismiss the lookup.
        /// </summary>
        public Popup parentPopup;
        LookupMainData mainData = new();
        public Border border = new Border();
        String _txtSearchAccount = "";
        String _txtSearchCycle = "";
        /// <summary>
        /// After SwitchMode exactly one of the three mode flags is true; Search_TextChanged uses
        /// them to route text to the matching child list.
        /// </summary>
        bool isAccountMode = true;
        bool _checkDoNotCall;
        bool _enableCycle;
        bool _showCycleAsDefault;
        bool _enableAccountLocation;
        LookupControlAcct.VerifySelectionDelegate _verifySelection;
        VMCLM _vmClm;
        bool _enableRecordTypeSelector;
        bool _enableCallLocationSelector;
        string _titleOverride;
        ObservableCollection<MyKeyValue> lookuptypes = new ObservableCollection<MyKeyValue>();
        bool isCycleMode = false;
        bool isAccountLocationMode = false;
        /// <summary>
        /// Account searches from Search_TextChanged are passed through this one shared instance as
        /// the user types.
        /// </summary>
        SeltaVo.View.Utility.SynchronizedAsync _synchronizedAsync = new SeltaVo.View.Utility.SynchronizedAsync();

        /// <summary>
        /// Child lookup lists, created in UserControl_Loaded; controlCycle and controlAcctLocation
        /// stay null when their mode is disabled, which is why SwitchMode and Search_TextChanged
        /// check the enable flags or null before using them.
        /// </summary>
        LookupControlAcct controlAcct;
        LookupControlCycle controlCycle;
        LookupControlAcctLocation controlAcctLocation;

        /// <summary>
        /// Returns the backdrop Border rather than the control itself, because the constructor sets
        /// the control as that Border's child.
        /// </summary>
        public static Border GetLookupAcctCycle(Popup parent,
            bool checkDoNotCall = false,
            bool enableCycle = false,
            bool enableAccountLocation = false,
            LookupControlAcct.VerifySelectionDelegate verifySelection = null,
            VMCLM vmClm = null,
            bool enableRecordTypeSelector = false,
            bool enableCallLocationSelector = false,
            string titleOverride = null)
        {
            return new LookupAcctCycle(parent,
                checkDoNotCall,
                enableCycle,
                enableAccountLocation,
                verifySelection,
                vmClm,
                enableRecordTypeSelector,
                enableCallLocationSelector,
                titleOverride).border;
        }

        /// <summary>
        /// Options are stored before InitializeComponent; the child lists that need them are built
        /// later in UserControl_Loaded.
        /// </summary>
        public LookupAcctCycle(Popup parent,
            bool checkDoNotCall = false,
            bool enableCycle = false,
            bool enableAccountLocation = false,
            LookupControlAcct.VerifySelectionDelegate verifySelection = null,
            VMCLM vmClm = null,
            bool enableRecordTypeSelector = false,
            bool enableCallLocationSelector = false,
            string titleOverride = null)
        {
            SelectedData = null;
            _checkDoNotCall = checkDoNotCall;
            _enableCycle = enableCycle;
            _enableAccountLocation = enableAccountLocation;
            _verifySelection = verifySelection;
            _vmClm = vmClm;
            _enableRecordTypeSelector = enableRecordTypeSelector;
            _enableCallLocationSelector = enableCallLocationSelector;
            _titleOverride = titleOverride;

            InitializeComponent();

            // Height is capped at 728 and at 90% of the window. Example: a 700-pixel window gives
            // 630; a 1000-pixel window gives 900, so 728 is used.
            Width = 976;
            Height = Math.Min(728, 0.90 * App.Window.Bounds.Height);

            this.parentPopup = parent;

            // Semi-transparent black backdrop sized to the whole window, named popUpBorder so
            // border_Tapped can tell a tap on it from a tap inside the control.
            Brush a = new SolidColorBrush(Microsoft.UI.Colors.Black);
            a.Opacity = 0.5;
            border.Name = "popUpBorder";
            border.Background = a;
            border.Tapped += new Microsoft.UI.Xaml.Input.TappedEventHandler(border_Tapped);
            border.Height = App.Window.Bounds.Height;
            border.Width = App.Window.Bounds.Width;
            border.Child = this;
        }

        /// <summary>
        /// Taps that start on the control's own elements have a different original source, so only
        /// a tap on the bare backdrop closes the popup; an inner Border with another name does not
        /// close it either.
        /// </summary>
        private void border_Tapped(Object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            Border b = e.OriginalSource as Border;
            if (b != null)
            {
                if (b.Name.Equals("popUpBorder"))
                {
                    parentPopup.IsOpen = false;
                }

            }
        }

        /// <summary>
        /// Child list height is the control height minus the search header and a 10-pixel margin.
        /// Example: Height 728 and a 60-pixel header give 658.
        /// </summary>
        private void UserControl_Loaded(Object sender, RoutedEventArgs e)
        {
            Windows.Foundation.Rect r = ViewUtils.GetElementRect(searchHeaderGrid);
            double hConnents = Height - r.Height - 10;
            DataContext = this.mainData;
            txtSearch.Focus(FocusState.Programmatic);

            // The account list is always created and is visible at first; every child list reports
            // its choice through processSelection.
            controlAcct = new LookupControlAcct(processSelection, _checkDoNotCall);
            controlAcct.Visibility = Visibility.Visible;
            controlAcct.Height = hConnents;
            controlAcct.VerifySelection = _verifySelection;
            controlAcct.VMCLM = _vmClm;
            controlAcct.IsRecordTypeSelectorEnabled = _enableRecordTypeSelector;
            controlAcct.IsCallLocationSelectorEnabled = _enableCallLocationSelector;
            controlAcct.ParentPopup = this.parentPopup;

            panelMain.Children.Add(controlAcct);

            // With any extra mode enabled, a combo box replaces the fixed title, listing the
            // account entry first and then each enabled mode. The handler is attached before items
            // and selection are set, so the SelectedItem assignment in SwitchMode also passes
            // through cbLookupType_SelectionChanged.
            if (_enableCycle || _enableAccountLocation)
            {
                cbLookupType.SelectionChanged += cbLookupType_SelectionChanged;
                cbLookupType.ItemsSource = lookuptypes;
                labelLookupType.Visibility = Visibility.Collapsed;
                cbLookupType.Width = 380;
                txtSearch.Width = 250;
                cbLookupType.Visibility = Visibility.Visible;

                lookuptypes.Add(new MyKeyValue("account__v", mainData.LabelAccount));

                if(_enableCycle)
                {
                    controlCycle = new LookupControlCycle(processSelection);
                    controlCycle.Visibility = Visibility.Collapsed;
                    controlCycle.Height = hConnents;

                    panelMain.Children.Add(controlCycle);

                    lookuptypes.Add(new MyKeyValue("call_cycle_entry__v", mainData.LabelCallCycle));
                }

                if(_enableAccountLocation)
                {
                    controlAcctLocation = new LookupControlAcctLocation(processSelection, _checkDoNotCall);
                    controlAcctLocation.Visibility = Visibility.Collapsed;
                    controlAcctLocation.Height = hConnents;

                    panelMain.Children.Add(controlAcctLocation);

                    lookuptypes.Add(new MyKeyValue("child_account__v", mainData.LabelAccountLocation));
                }

                // _showCycleAsDefault only counts when cycle lookup is enabled, since controlCycle
                // exists only then.
                if (_enableCycle && _showCycleAsDefault)
                {
                    SwitchMode(LookupType.CallCycle);
                }
                else
                {
                    SwitchMode(LookupType.Account);
                }
            }
            else
            {
                // Account-only mode: a fixed label shows _titleOverride when it is non-empty, else
                // the account plural label, and the search box widens to use the space the combo
                // box would take.
                labelLookupType.Visibility = Visibility.Visible;
                cbLookupType.Visibility = Visibility.Collapsed;
                txtSearch.Width = 580;

                if (String.IsNullOrEmpty(_titleOverride))
                {
                    labelLookupType.Text = mainData.LabelAccount;
                }
                else
                {
                    labelLookupType.Text = _titleOverride;
                }
                SwitchMode(LookupType.Account);
            }
        }

        /// <summary>
        /// Before switching, SearchDetail is copied into _txtSearchCycle when Account is chosen and
        /// into _txtSearchAccount when CallCycle is chosen; choosing AccountLocation copies
        /// nothing.
        /// </summary>
        private void cbLookupType_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            LookupType type = GetLookupTypeFromSelectedItem(sender);
            if (type == LookupType.Account)
            {
                _txtSearchCycle = SearchDetail;
            }
            else if (type == LookupType.CallCycle)
            {
                _txtSearchAccount = SearchDetail;
            }

            SwitchMode(type);
        }

        /// <summary>
        /// Maps the combo box key to a lookup mode; an unrecognised key falls back to Account.
        /// </summary>
        private LookupType GetLookupTypeFromSelectedItem(object sender)
        {
            var itemChoosen = (sender as ComboBox).SelectedItem as MyKeyValue;
            switch (itemChoosen.Key)
            {
                case "account__v":
                    return LookupType.Account;
                case "call_cycle_entry__v":
                    return LookupType.CallCycle;
                case "child_account__v":
                    return LookupType.AccountLocation;
                default:
                    return LookupType.Account;
            }
        }

        /// <summary>
        /// Shows the child list for type, collapses the others and moves the combo box selection to
        /// the matching key. The enable flags guard the lists that were never created.
        /// </summary>
        private void SwitchMode(LookupType type)
        {
            txtSearch.Focus(FocusState.Programmatic);

            switch (type)
            {
                case LookupType.Account:
                {
                    isAccountMode = true;
                    isCycleMode = false;
                    isAccountLocationMode = false;

                    if (_enableCycle)
                    {
                        controlCycle.Visibility = Visibility.Collapsed;
                    }
                    
                    controlAcct.Visibility = Visibility.Visible;
                    
                    if (_enableAccountLocation)
                    {
                        controlAcctLocation.Visibility = Visibility.Collapsed;
                    }
                    
                    cbLookupType.SelectedItem = cbLookupType.Items.FirstOrDefault(x => (x as MyKeyValue).Key == "account__v") as MyKeyValue;
                    break;
                }
                case LookupType.CallCycle:
                {
                    isAccountMode = false;
                    isCycleMode = true;
                    isAccountLocationMode = false;
                    
                    if (_enableCycle)
                    {
                        controlCycle.Visibility = Visibility.Visible;
                    }

                    controlAcct.Visibility = Visibility.Collapsed;

                    if (_enableAccountLocation)
                    {
                        controlAcctLocation.Visibility = Visibility.Collapsed;
                    }

                    cbLookupType.SelectedItem = cbLookupType.Items.FirstOrDefault(x => (x as MyKeyValue).Key == "call_cycle_entry__v") as MyKeyValue;
                    break;
                }
                case LookupType.AccountLocation:
                {
                    isAccountMode = false;
                    isCycleMode = false;
                    isAccountLocationMode = true;
                    
                    if (_enableCycle)
                    {
                        controlCycle.Visibility = Visibility.Collapsed;
                    }

                    controlAcct.Visibility = Visibility.Collapsed;
                    
                    if (_enableAccountLocation)
                    {
                        controlAcctLocation.Visibility = Visibility.Visible;
                    }

                    cbLookupType.SelectedItem = cbLookupType.Items.FirstOrDefault(x => (x as MyKeyValue).Key == "child_account__v") as MyKeyValue;
                    break;
                }
            }
        }

        /// <summary>
        /// Search text is trimmed unless advanced search is enabled. Account searches are awaited
        /// through _synchronizedAsync; cycle and location searches are called directly and skipped
        /// if their list does not exist.
        /// </summary>
        private async void Search_TextChanged(object sender, System.EventArgs e)
        {
            if (sender is SearchCtrl search)
            {
                String searchString = TortenexSettings.IsAdvancedSearchEnabled ? search.SearchText : search.SearchText.Trim();

                if (isAccountMode)
                {
                    await _synchronizedAsync.Execute(() => controlAcct.ProcessSearchTextChange(searchString));
                }
                else if (isCycleMode)
                {
                    if (controlCycle != null)
                    {
                        controlCycle.ProcessSearchTextChange(searchString);
                    }
                } 
                else if (isAccountLocationMode)
                {
                    if (controlAcctLocation != null)
                    {
                        controlAcctLocation.ProcessSearchTextChange(searchString);
                    }
                }
            }
        }

        /// <summary>
        /// Callback passed to every child list. The record type selector check receives the
        /// account's object_type__v, or null when no account was chosen; the call location check
        /// needs a chosen account. Without a VMCLM the popup always closes; with one it closes only
        /// when neither selector applies and stays open otherwise.
        /// </summary>
        private void processSelection(Object data, RoutedEventArgs e)
        {
            SelectedData = data as GenLookupData;

            string SelectedAccount = null;
            if (SelectedData != null && SelectedData.Account != null)
            {
                SelectedAccount = SelectedData.Account.object_type__v;
            }

            bool showRecordTypeSelector = _enableRecordTypeSelector && CLMRecordTypeSelector.IsRecordTypeSelectorEnabled(SelectedAccount);
            bool showCallLocationSelector = _enableCallLocationSelector && SelectedData != null && SelectedData.Account != null &&
                CLMCallLocationSelector.IsCallLocationSelectorEnabled(SelectedData.Account, null);

            if (_vmClm == null)
            {
                this.parentPopup.IsOpen = false;
                return;
            }
            else
            {
                if (!showRecordTypeSelector && !showCallLocationSelector)
                {
                    this.parentPopup.IsOpen = false;
                }
            }
        }
    }
}
