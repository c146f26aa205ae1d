/*
 * Shows a modal popup covering the window in which the user picks a call location for an account,
 * and decides statically whether that picker should be offered at all. Constructing the class does
 * all the work: it builds the popup, packs the account and the call record type id into a
 * parameter dictionary, and hands both to a CallLocationSelector that fills the body. It then
 * wraps the selector in a titled card over a dimmed backdrop and opens it. While the popup is
 * open, any window resize closes it, and closing raises the popup's Closed event, which detaches
 * the handlers the class attached.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Text;
using System.Collections.Generic;
using System.Reactive.Linq;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using SeltaVo.Model;
using SeltaVo.ViewModel.RecordType;

namespace SeltaVo.View.Controls.CLM
{
    public class CLMCallLocationSelector
    {
        public delegate void ConfirmationCancelAction();
        /// <summary>
        /// Callback type handed to CallLocationSelector.ConfirmationDialogConfirmAction; its
        /// arguments are the selected account, a call record type id and a call location account.
        /// </summary>
        public delegate void ConfirmationConfirmAction(MAccount selectedAccount, string recordTypeId, MAccount callLocation);

        #region Constants

        /// <summary>
        /// Fixed width in pixels of the centered white card holding the header and the selector.
        /// </summary>
        public const double MAX_WIDTH = 550;
        /// <summary>
        /// Fraction of the window height used as the selector's MaxHeight; for a 1000-pixel-tall
        /// window the selector may grow to 850 pixels.
        /// </summary>
        public const double MAX_SCREEN_HEIGHT = 0.85;
        #endregion

        #region Local Variables

        private Popup _popup;
        /// <summary>
        /// Named arguments for CallLocationSelector; keys are added with Add, so the dictionary is
        /// created fresh before filling.
        /// </summary>
        private Dictionary<string, object> _callLocationSelectorParams;
        private MAccount _acct;
        private string _callRecordTypeId;
        /// <summary>
        /// Optional context objects; each is forwarded to the selector under its own key only when
        /// it is non-null.
        /// </summary>
        private VMCLM _vmCLM;
        private Popup _parentPopup;
        private ListView _parentListView;
        private Popup _recordTypePopup;
        private TortenexListBox _recordTypeListView;

        private Grid _contentGrid;
        private CallLocationSelector _callLocationSelector;
        private Border _backgroundBorder;

        private Button _cancelBtn;

        /// <summary>
        /// Gates light dismiss, the cancel button's visibility and closing on backdrop taps; while
        /// it is false, none of these closes the popup.
        /// </summary>
        private bool _isCancelAllowed = false;
        /// <summary>
        /// Optional confirmation callback forwarded to the selector; stays null when the caller
        /// passes none.
        /// </summary>
        private ConfirmationConfirmAction _callLocationConfirmationDialogConfirmAction;
        #endregion

        /// <summary>
        /// Requires parameters to contain the key object_type__v, otherwise the dictionary indexer
        /// throws KeyNotFoundException; a value that is not a string becomes a null record type id.
        /// The popup is built and opened before the constructor returns.
        /// </summary>
        public CLMCallLocationSelector(
            MAccount account,
            Dictionary<string, object> parameters,
            ConfirmationConfirmAction callLocationConfirmation)
        {
            _acct = account;
            _callRecordTypeId = parameters["object_type__v"] as string;

            if (callLocationConfirmation != null)
            {
                _callLocationConfirmationDialogConfirmAction = callLocationConfirmation;
            }

            init();
        }

        private void init()
        {
            // Order matters: the popup and the parameter dictionary must exist before the selector
            // is constructed because both are passed to it, and the selector must exist before
            // buildContent places it in the card.
            buildPopup();
            buildCallLocationSelectorParams();
            // MaxHeight is computed once from the current window height; a later resize closes the
            // popup instead of resizing it.
            _callLocationSelector = new CallLocationSelector(_popup, _callLocationSelectorParams)
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                MaxHeight = App.Window.Bounds.Height * MAX_SCREEN_HEIGHT
            };
            // The static handler VMCLM.CallLocationSelected becomes the selector's selection
            // callback.
            _callLocationSelector.OnCallLocationSelected = VMCLM.CallLocationSelected;
            if (_callLocationConfirmationDialogConfirmAction != null)
            {
                _callLocationSelector.ConfirmationDialogConfirmAction = _callLocationConfirmationDialogConfirmAction;
            }
            buildContent();
            Open();
        }

        private void buildPopup()
        {
            // The popup matches the window size as measured now so the dimmed backdrop can span
            // it; light dismiss follows _isCancelAllowed.
            _popup = new Popup
            {
                XamlRoot = App.XamlRoot,
                IsLightDismissEnabled = _isCancelAllowed,
                Width = App.Window.Bounds.Width,
                Height = App.Window.Bounds.Height
            };
            // Closed runs cleanUp, which removes these handlers again once the popup closes.
            _popup.Closed += popup_Closed;
            _popup.Opened += popup_Opened;
        }

        private void buildCallLocationSelectorParams()
        {
            // A new dictionary on each call keeps Add from throwing on keys left over from a
            // previous fill.
            _callLocationSelectorParams = new Dictionary<string, object>();
            // CLMAccount and object_type__v are always present, the record type id possibly null;
            // the remaining keys appear only for non-null references.
            _callLocationSelectorParams.Add("CLMAccount", _acct);
            _callLocationSelectorParams.Add("object_type__v", _callRecordTypeId);

            if (_vmCLM != null)
            {
                _callLocationSelectorParams.Add("VMCLM", _vmCLM);
            }
            if (_parentPopup != null)
            {
                _callLocationSelectorParams.Add("ParentPopup", _parentPopup);
            }
            if (_parentListView != null)
            {
                _callLocationSelectorParams.Add("ParentListView", _parentListView);
            }
            if (_recordTypePopup != null)
            {
                _callLocationSelectorParams.Add("RecordtypeSelectorPopup", _recordTypePopup);
            }
            if (_recordTypeListView != null)
            {
                _callLocationSelectorParams.Add("RecordtypeSelectorListView", _recordTypeListView);
            }
        }

        private void buildContent()
        {
            // Only the width is fixed, so the card's height follows its rows and it sits centered
            // on the backdrop.
            _contentGrid = new Grid
            {
                Width = MAX_WIDTH,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Microsoft.UI.Colors.White)
            };

            // Header row of 44 pixels; the selector row is Auto, so its height is bounded by the
            // selector's own MaxHeight.
            var row1Def = new RowDefinition { Height = new GridLength(44, GridUnitType.Pixel) };
            var row2Def = new RowDefinition { Height = GridLength.Auto };

            // Localized text with Cancel as fallback; the same text becomes the automation name so
            // assistive tools announce the button.
            var cancelBtnText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel", new string[0]);
            _cancelBtn = new Button
            {
                Content = cancelBtnText,
                Style = Application.Current.Resources["BorderlessButtonStyle"] as Style,
                Margin = new Thickness(16, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            AutomationProperties.SetName(_cancelBtn, cancelBtnText);
            AutomationProperties.SetItemType(_cancelBtn, "TortenexTextButton");
            _cancelBtn.Click += cancelBtn_Click;

            var grid1 = new Grid
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            // Column 0 sizes to the cancel button and the star column takes the rest, so the title
            // centers in the space right of the button rather than across the whole header.
            var grid1ColumnDef1 = new ColumnDefinition { Width = GridLength.Auto };
            var grid1ColumnDef2 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            grid1.ColumnDefinitions.Add(grid1ColumnDef1);
            grid1.ColumnDefinitions.Add(grid1ColumnDef2);

            var title = new TextBlock
            {
                Text = MessageManager.getMessageCatalogWithDefault("SELECT_LOCATION", MessageCatalogConstants.MSG_CAT_CLM, "Select Location", new string[0]),
                Style = Application.Current.Resources["SunrisebarPageTitleStyle"] as Style,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            grid1.Children.Add(_cancelBtn);
            grid1.Children.Add(title);
            Grid.SetColumn(_cancelBtn, 0);
            Grid.SetColumn(title, 1);

            _contentGrid.RowDefinitions.Add(row1Def);
            _contentGrid.RowDefinitions.Add(row2Def);
            _contentGrid.Children.Add(grid1);
            _contentGrid.Children.Add(_callLocationSelector);
            Grid.SetRow(grid1, 0);
            Grid.SetRow(_callLocationSelector, 1);

            // The button is always created and wired, but collapsed when cancelling is not
            // allowed, which also shrinks its Auto column to nothing.
            if (_isCancelAllowed)
            {
                _cancelBtn.Visibility = Visibility.Visible;
            }
            else
            {
                _cancelBtn.Visibility = Visibility.Collapsed;
            }

            // Semi-transparent black backdrop sized to the window at construction; it hosts the
            // card and receives taps outside it.
            _backgroundBorder = new Border
            {
                Width = App.Window.Bounds.Width,
                Height = App.Window.Bounds.Height,
                Background = new SolidColorBrush(Microsoft.UI.Colors.Black) { Opacity = 0.4 },
                Child = _contentGrid
            };
            _backgroundBorder.Tapped += backgroundBorder_Tapped;
            _popup.Child = _backgroundBorder;
        }

        private void deselectAccount()
        {
            try
            {
                if (_parentListView != null)
                {
                    _parentListView.SelectedIndex = -1;
                }
            }
            catch { }
        }

        /// <summary>
        /// Each Open adds one SizeChanged handler, and each Close or cleanUp removes one.
        /// </summary>
        public void Open()
        {
            if (_popup != null)
            {
                App.Window.SizeChanged += OnWindowSizeChanged;
                _popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Setting IsOpen to false raises the popup's Closed event, which runs cleanUp.
        /// </summary>
        public void Close()
        {
            if (_popup != null)
            {
                App.Window.SizeChanged -= OnWindowSizeChanged;
                _popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Detaches the handlers this instance attached so the window's SizeChanged event no longer
        /// references it; any exception while detaching is swallowed.
        /// </summary>
        private void cleanUp()
        {
            try
            {
                if (_backgroundBorder != null)
                {
                    _backgroundBorder.Tapped -= backgroundBorder_Tapped;
                }

                if (_popup != null)
                {
                    _popup.Closed -= popup_Closed;
                    _popup.Opened -= popup_Opened;
                }
                // Removed here as well as in Close because the popup can be closed through other
                // references to it; removing a handler that is not attached has no effect.
                App.Window.SizeChanged -= OnWindowSizeChanged;

                if (_cancelBtn != null)
                {
                    _cancelBtn.Click -= cancelBtn_Click;
                }
            }
            catch { }
        }

        private void popup_Closed(object sender, object e)
        {
            cleanUp();
        }

        private void popup_Opened(object sender, object e)
        {
        }

        /// <summary>
        /// A resize would leave the window-sized backdrop and the selector's MaxHeight stale, so
        /// the popup is closed rather than laid out again.
        /// </summary>
        private void OnWindowSizeChanged(object sender, WindowSizeChangedEventArgs e)
        {
            Close();
        }


        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only a tap whose original source is a Border closes the popup, so a tap on the backdrop
        /// itself closes it while a tap on the title text, for example, does not.
        /// </summary>
        private void backgroundBorder_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (_isCancelAllowed && e.OriginalSource is Border)
            {
                Close();
            }
        }

        /// <summary>
        /// Returns true only for a non-null person account when the child-account setting is on,
        /// the call is new or still a draft, and the account has more than one call location; with
        /// a single location there is nothing to choose.
        /// </summary>
        public static bool IsCallLocationSelectorEnabled(MAccount account, VMCallReport callReport)
        {
            if (account == null) return false;

            // A null call report is treated as a call being created.
            var isNewCallReport = callReport == null;
            // A draft is an existing call whose status is empty or planned__v, that has no child
            // account yet and whose location is not locked; a report whose Call is null is neither
            // new nor draft, so the method returns false.
            var isDraftCallReport =
                callReport != null &&
                callReport.Call != null &&
                (string.IsNullOrEmpty(callReport.Call.call2_status__v) ||
                    callReport.Call.call2_status__v == "planned__v") &&
                string.IsNullOrEmpty(callReport.Call.child_account_id__v) &&
                !callReport.LocationLocked;

            // enable_child_account__v is read from tortenex_settings__v with false passed as the
            // default.
            if (TortenexSettings.GetBooleanWithDefault("enable_child_account__v", false, "tortenex_settings__v")
              && account.ispersonaccount__v && (isNewCallReport || isDraftCallReport))
            {
                var callLocations = CallLocationUtil.GetCallLocationsForAccount(account);
                // A null list, or one with zero or one entries, yields false.
                return callLocations != null && callLocations.Count > 1;
            }

            return false;
        }
    }
}
