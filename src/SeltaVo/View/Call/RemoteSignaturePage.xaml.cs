/*
 * Runs a modal call page that sets up a remote signature request. On navigation in, it takes a
 * signature view model from the navigation parameter and makes it the data context. It may build a
 * logo picker flyout, and it creates three modal controls whose data contexts are bound to child
 * view models on it. On navigation away, it tears those modals down, passes the stored page result
 * to a page initializer, and closes any open popups. Tap handlers open a ship-to address popup and
 * route checked checkbox taps to a menu-flyout command. Unloading detaches handlers and disposes
 * the view model.
 */
using Microsoft.UI.Xaml;
using System;
using SeltaVo.Resources;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel;
using SeltaVo.Model;
using System.Linq;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Service.InitializationHelpers;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call;

/// <summary>
/// Call screen that sets up a remote signature request
/// </summary>
public sealed partial class RemoteSignaturePage : Page, IModalPage
{
    /// <summary>
    /// Set in OnNavigatedTo from the navigation parameter; several members cast it to
    /// VMRemoteSignaturePage to reach remote-only properties.
    /// </summary>
    ViewModel.Call.VMSignaturePage _vm;
    VMCallReport _vmCallReport;
    private Flyout? _graphicPickList;
    private Popup? swapSigneePopup;
    private Popup? selectShipToPopup;
    private ShareLinkShareSelectionModal _shareLinkModal;
    private TortenexModalControl _tortenexModal;
    private TortenexProgressModalControl _progressModal;
    private CallSignaturePageResult? _CallSignaturePageResult;

    /// <summary>
    /// Remote signature screen constructor
    /// </summary>
    public RemoteSignaturePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns the setup title only when the parameter is a VMRemoteSignaturePage; any other
    /// parameter, including null, yields an empty string.
    /// </summary>
    public string GetTitle(object parameter)
    {
        return (parameter as VMRemoteSignaturePage)?.SignatureSetupTitle ?? string.Empty;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        // The navigation parameter must be a VMSignaturePage, because its VMCallReport is read on
        // the next line with no null check.
        _vm = e.Parameter as VMSignaturePage;
        _vmCallReport = _vm.VMCallReport;
        // initLogo reads _vm directly, so it can run before DataContext is assigned.
        initLogo();
        DataContext = _vm;

        // Each modal is created in code and gets its DataContext through a binding to a named
        // property on _vm, so it tracks that property when _vm raises change notifications for it.
        _shareLinkModal = new ShareLinkShareSelectionModal();
        _shareLinkModal.SetBinding(DataContextProperty, new Binding
        {
            Path = new PropertyPath("VmShareLinkModalControl"),
            Source = _vm,
        });

        _tortenexModal = new TortenexModalControl();
        _tortenexModal.SetBinding(DataContextProperty, new Binding
        {
            Path = new PropertyPath("VmTortenexModalControl"),
            Source = _vm,
        });

        _progressModal = new TortenexProgressModalControl();
        _progressModal.SetBinding(DataContextProperty, new Binding
        {
            Path = new PropertyPath("VmTortenexProgressModalControl"),
            Source = _vm,
        });
    }

    protected override async void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);

        // Each modal is torn down and its field cleared, so a later pass here skips it.
        if (_shareLinkModal != null)
        {
            _shareLinkModal.Teardown();
            _shareLinkModal = null;
        }

        if (_tortenexModal != null)
        {
            _tortenexModal.Teardown();
            _tortenexModal = null;
        }

        if (_progressModal != null)
        {
            _progressModal.Teardown();
            _progressModal = null;
        }


        // The popups below are closed only after this awaited call completes.
        var CallSignaturePageInitializer = new CallSignaturePageInitializer();
        await CallSignaturePageInitializer.NavigateFromPage(_CallSignaturePageResult);

        // Both the null check and the open state are tested, so only an existing, open popup is
        // closed.
        if (swapSigneePopup != null && swapSigneePopup.IsOpen)
        {
            swapSigneePopup.IsOpen = false;
        }

        if (selectShipToPopup != null && selectShipToPopup.IsOpen)
        {
            selectShipToPopup.IsOpen = false;
        }

    }

    private void initLogo()
    {
        // The picker is built only when a logo is set, more than one product image exists, and the
        // remote view model enables it; with two images and the flag on, the logo gets the flyout,
        // while with one image it gets none.
        if (!string.IsNullOrEmpty(_vm.LogoImage) && (_vm.ProductImages.Count > 1) && (_vm as VMRemoteSignaturePage).IsGraphicPicklistEnabled)
        {

            _graphicPickList = new Flyout()
            {
                AreOpenCloseAnimationsEnabled = false,
                FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                Placement = FlyoutPlacementMode.Bottom,
            };
            var swapImage = new SignatureSwapImage();
            swapImage.ProductImageListView.ItemsSource = _vm.ProductImages;
            // Preselects the image whose ContentPath matches the current logo; with no match the
            // list starts unselected.
            if (_vm.LogoImage != null)
            {
                var currentObj = _vm.ProductImages.FirstOrDefault(x => x.ContentPath == _vm.LogoImage);
                if (currentObj != null)
                {
                    swapImage.ProductImageListView.SelectedItem = currentObj;
                }
            }

            // Event handler for selection change
            swapImage.SelectionChanged += (_, _) =>
            {
                // Writing ContentPath back changes the logo, then the flyout closes so a single
                // pick dismisses it.
                _vm.LogoImage = (swapImage.ProductImageListView.SelectedItem as MAttachment).ContentPath;
                LogoImage.BindableFlyoutIsOpen = false;
            };

            _graphicPickList.Content = swapImage;
            LogoImage.Flyout = _graphicPickList;
            AutomationProperties.SetAutomationId(LogoImage, "LogoImage");
        }
    }

    private void SelectShipToAddress_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        // Each tap builds a new popup, ship-to view model and set of handlers, attached to the
        // app's XamlRoot.
        Popup popup = new Popup { XamlRoot = App.XamlRoot };

        // Sample status is shown only when the call report has an address sample and the page is
        // not showing its ship-to location.
        VMSelectShipTo vmShipTo = new VMSelectShipTo
        {
            ShipToName = _vm.SigneeName,

            ShowSampleStatus = _vmCallReport.HasZvodAddressSample && !_vm.ShowShipToLocation
        };
        vmShipTo.InitShipToAddresses(_vm);

        VSelectShipTo vSelectShipTo = new VSelectShipTo(vmShipTo);
        vSelectShipTo.Completed += (s, e2) =>
        {
            // A new call is created before the chosen address is swapped in; the popup stays open
            // while the ship-to model reports an error.
            _vm.CreateNewCall();
            _vm.SwapShipToAddress(vmShipTo, true);

            // close the popup only if we successfully returned to page
            if (!vmShipTo.HasError())
            {
                popup.IsOpen = false;
            }
        };

        vSelectShipTo.Cancelled += (s, e2) =>
        {
            popup.IsOpen = false;
        };

        // Whether closing came from completion or cancel, an error on the ship-to model discards
        // the new call by nulling NewCall.
        popup.Closed += (s, arg) =>
        {
            // clear changes if we canceled the edit or had an error when returning to the page
            // the error logging for this care will happen within this VM if applicable
            if (vmShipTo.HasError())
            {
                _vm.NewCall = null;
            }
        };

        popup.Child = vSelectShipTo;
        popup.IsOpen = true;
    }
    private void ChkRecreateRcpt_Checked(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        // Only CheckBox senders are handled.
        if (sender is CheckBox chkBox == false)
        {
            return;
        }
        // Acts only when the box is checked (null counts as unchecked); the command goes to the
        // new call when one exists, otherwise to the call report.
        if (chkBox.IsChecked.GetValueOrDefault())
        {
            if (_vm.NewCall != null)
            {
                _vm.NewCall.ShowMenuFlyoutCommand.Execute(chkBox);
            }
            else
            {
                _vm.VMCallReport.ShowMenuFlyoutCommand.Execute(chkBox);
            }
        }

    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {

    }

    private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
    }

    private void Border_Loaded(object sender, RoutedEventArgs e)
    {
        RequestSpinnerStoryboard.Begin();

    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        // Any exception here is logged rather than rethrown, so a failed dispose does not escape
        // the unload event.
        try
        {
            SignatureStatusBorder.Loaded -= Border_Loaded;
            Unloaded -= Page_Unloaded;
            (_vm as VMRemoteSignaturePage).Dispose();
        }
        catch (Exception ex)
        {
            Logger.WriteException("RemoteSignaturePage Unloaded", ex);
        }
    }

    private void SigneeTextBlock_IsTextTrimmedChanged(TextBlock textBlock, Microsoft.UI.Xaml.Controls.IsTextTrimmedChangedEventArgs args)
    {
        if(textBlock != null)
        {
            // The tooltip carries the full signee name only while the text is trimmed; otherwise
            // it is cleared to null.
            if (textBlock.IsTextTrimmed)
            {
                (_vm as VMRemoteSignaturePage).SigneeNameTooltip = (_vm as VMRemoteSignaturePage).SigneeName;
            }
            else
            {
                (_vm as VMRemoteSignaturePage).SigneeNameTooltip = null;
            }
        }
    }
}
