/*
 * Shows, in a popup, a list of accounts that may duplicate the one being created, and lets the
 * user pick one, cancel, or go on to save or continue. The constructor wraps the control in a
 * Border that fills the window, and callers get that Border through GetSoundexControl to place in
 * the parent popup. Picking an account or cancelling closes this popup and the detail control's
 * popup, then clears the state of both controls. The Save/Continue button does one of three
 * things: it hands the detail view model to the supplied continuation, saves directly, or first
 * shows the DCR submit notes in a modal.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.NAW;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Microsoft.UI.Text;
using global::SeltaVo.View.Controls.NAW;
namespace SeltaVo.View.Controls.NAW;

public sealed partial class NAWSoundexControl : UserControl
{
    public Border border;
    public Popup parentPopup;
    private VMNAWAccountsSoundex _vm;
    private Popup _detailPopup;
    private NAWDetailControl _detailControl;
    private Action<VMNAWDetail> _continueToAcctEditPage;
    private VMNAWDetail _vmNAWDetail;

    public NAWSoundexControl(Popup parent, VMNAWAccountsSoundex vm, NAWDetailControl detailControl,
        Action<VMNAWDetail> continueToAccountEditPage = null)
    {
        border = new Border();
        InitializeComponent();
        Width = 976;
        Height = App.Window.Bounds.Height - 70;
        parentPopup = parent;
        var brush = Microsoft.UI.Xaml.Application.Current.Resources["BlackPoint4OpaqueBrush"] as Brush;
        border.Name = "popUpBorder";
        // The side thickness centres the 976-wide control in the window, so a 1280-wide window
        // gives (1280-976)/2 = 152 on each side. Windows no wider than the control fall back to
        // 30.
        var borderThickness = (App.Window.Bounds.Width - Width) / 2;
        if (borderThickness <= 0)
        {
            borderThickness = 30;
        }
        border.BorderThickness = new Thickness(borderThickness, 35, borderThickness, 35);
        border.BorderBrush = brush;
        border.Width = App.Window.Bounds.Width;
        border.Height = App.Window.Bounds.Height;
        DataContext = vm;
        _vm = vm;
        _detailControl = detailControl;
        _detailPopup = detailControl.parentPopup;
        // With the identifier hidden, the fourth header column collapses to zero width and
        // AccountTemplate2 is used; otherwise AccountTemplate1 is used.
        if (!vm.ShowIdentifier)
        {
            HeaderGrid.ColumnDefinitions[3].Width = new GridLength(0);
            AcctSearchResult.ItemTemplate = Resources["AccountTemplate2"] as DataTemplate;
        }
        else
        {
            AcctSearchResult.ItemTemplate = Resources["AccountTemplate1"] as DataTemplate;
        }
        border.Child = this;
        _continueToAcctEditPage = continueToAccountEditPage;
        // Only a VMNAWDetail data context is kept. Otherwise the field stays null and the continue
        // paths in appBarButton_Click do nothing.
        _vmNAWDetail = detailControl.DataContext is VMNAWDetail ?
            detailControl.DataContext as VMNAWDetail :
            null;
    }
    /// <summary>
    /// The control is already the Border's child, so the returned Border is what goes into the
    /// popup.
    /// </summary>
    public static Border GetSoundexControl(Popup parent, VMNAWAccountsSoundex vm, NAWDetailControl detailControl,
        Action<VMNAWDetail> continueToAccountEditPage = null)
    {
        var soundexControl = new NAWSoundexControl(parent, vm, detailControl, continueToAccountEditPage);
        return soundexControl.border;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        var cancelText = MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        appBarCancel.Content = cancelText;
        AutomationProperties.SetName(appBarCancel, cancelText);

        // The same setting and DCR check is repeated in appBarButton_Click, so the button shows
        // Continue exactly when clicking it takes the preview path, and Save otherwise.
        bool canCreateDCR = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataChangeRequestService>()
            .CanCreateDCRRecords(VObjectTypeName.Account);
        if ((TortenexSettings.IsAccountPreviewDuringCreation_NonNetwork && !canCreateDCR) ||
            (TortenexSettings.IsAccountPreviewDuringCreation && canCreateDCR))
        {
            var continueText = MessageManager.getMessageCatalogWithDefault("CONTINUE", MessageCatalogConstants.MSG_CAT_COMMON, "Continue");
            appBarSave.Content = continueText;
            AutomationProperties.SetName(appBarSave, continueText);
            return;
        }
        var saveText = MessageManager.getMessageCatalogWithDefault("SAVE", MessageCatalogConstants.MSG_CAT_COMMON, "Save");
        appBarSave.Content = saveText;
        AutomationProperties.SetName(appBarSave, saveText);
    }

    private void Account_Tapped(object sender, TappedRoutedEventArgs e)
    {
        CloseWizard();
        _vm.SelectAccount((sender as HyperlinkButton).DataContext as VMAccountLookup);
    }

    /// <summary>
    /// The wizard closes even when the new selection is empty or is not an account lookup.
    /// </summary>
    private void AcctSearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (AcctSearchResult.SelectedItem is VMAccountLookup account)
        {
            _vm.SelectAccount(account);
        }
        CloseWizard();
    }

    /// <summary>
    /// In preview mode, the popup closes and control passes to the edit page only if both a
    /// continuation and a detail model exist. Without DCR submit notes, the account is saved at
    /// once.
    /// </summary>
    private async void appBarButton_Click(object sender, RoutedEventArgs e)
    {
        bool canCreateDCR = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataChangeRequestService>()
            .CanCreateDCRRecords(VObjectTypeName.Account);
        if ((TortenexSettings.IsAccountPreviewDuringCreation_NonNetwork && !canCreateDCR) ||
            (TortenexSettings.IsAccountPreviewDuringCreation && canCreateDCR))
        {
            if (_continueToAcctEditPage != null && _vmNAWDetail != null)
            {
                parentPopup.IsOpen = false;
                _continueToAcctEditPage(_vmNAWDetail);
            }
        }
        else if (_vm.vmDetail.VMAcctDetail.DCRSubmitNotes == null)
        {
            _vm.Save();
            CloseWizard();
            _detailControl.OnAccountAdded();
        }
        else
        {
            // With DCR submit notes, a continuation still takes priority. Only when none applies
            // are the notes shown in a modal, and saving happens only if the modal returns OK.
            if (_continueToAcctEditPage != null && _vmNAWDetail != null)
            {
                parentPopup.IsOpen = false;
                _continueToAcctEditPage(_vmNAWDetail);
                return;
            }
            parentPopup.IsOpen = false;
            IModalHost modalHost = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            if (await modalHost.ShowModal(_vm.vmDetail.VMAcctDetail.DCRSubmitNotes) == ExecResult.OK)
            {
                _vm.Save();
                _detailControl.OnAccountAdded();
            }
        }
    }

    /// <summary>
    /// The detail popup may be null, but the detail control itself is always cleaned up.
    /// </summary>
    private void CloseWizard()
    {
        parentPopup.IsOpen = false;
        if (_detailPopup != null)
        {
            _detailPopup.IsOpen = false;
        }
        Cleanup();
        _detailControl.Cleanup();
    }

    private void appBarCancel_Click(object sender, RoutedEventArgs e)
    {
        CloseWizard();
    }

    private void sortAccountsBtn_Click(object sender, RoutedEventArgs e)
    {
        _vm.SortByName();
    }

    /// <summary>
    /// Detaches the selection handler and drops the DataContext, unbinding the view model from this
    /// control.
    /// </summary>
    public void Cleanup()
    {
        if (AcctSearchResult != null)
        {
            AcctSearchResult.SelectionChanged -= AcctSearchResult_SelectionChanged;
        }
        DataContext = null;
    }
}
