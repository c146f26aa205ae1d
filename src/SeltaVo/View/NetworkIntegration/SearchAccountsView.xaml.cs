/*
 * Drives the account search screen: it lets the user search local and network accounts, shows the
 * selected account's fields, and starts account creation. The constructor fills static captions
 * from the message catalog and builds the location history flyout. Activated binds the controls to
 * the view model, and every binding is tied to the CompositeDisposable it receives. A throttled
 * selection stream rebuilds the detail grid from the view model's customizable fields. The
 * location history flyout opens when the location box gets focus and closes on a history pick,
 * through a PropertyChanged handler attached on Loaded and detached on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.NAW;
using SeltaVo.View.Utility;
using ReactiveUI;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Network;
using Tortenex.CrmDesktop.ViewModels.Features;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using UserControl = Microsoft.UI.Xaml.Controls.UserControl;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using DynamicData.Binding;
using Microsoft.UI.Xaml.Media.Imaging;
using static Tortenex.CrmDesktop.ViewModels.Features.UIExtensions;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Localization;

namespace SeltaVo.View.NetworkIntegration;

public sealed partial class SearchAccountsView : SearchAccountsViewBase
{
    #region Events

    /// <summary>
    /// Raised when an EM add account workflow has been completed.
    /// </summary>
    public event EventHandler<EventArgs> AddAccountCompleted;

    #endregion Events

    #region Event Member Helpers
    /// <summary>
    /// Calls subscribers of the AddAccountCompleted event
    /// </summary>
    private void OnAddAccountCompleted()
    {
        // The null-conditional invoke means nothing happens when there are no subscribers. The
        // sender is this view and the args are always EventArgs.Empty.
        AddAccountCompleted?.Invoke(this, EventArgs.Empty);
    }
    #endregion Event Member Helpers

    #region Private Properties
    /// <summary>
    /// Created once by InitLocationHistoryFlyout in the constructor and attached to LocationQuery.
    /// ViewModel_PropertyChanged hides it after a history entry is picked, and only acts while this
    /// field is non-null.
    /// </summary>
    private Flyout _locationHistoryFlyout;
    /// <summary>
    /// Content of the location history flyout. Its DataContext is whatever ViewModel holds when the
    /// constructor runs.
    /// </summary>
    private NAWLocationHistoryControl _nawLocationHistoryCtrl;
    #endregion Private Properties

    #region Services

    /// <summary>
    /// Resolved from the service locator by the field initializer, which runs before the
    /// constructor body, so it is ready when the constructor sets AddressesLabel.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
    /// <summary>
    /// Supplies the AccountObjectTypeFilter passed to RecordTypeSelector when a new account is
    /// started.
    /// </summary>
    private readonly ITortenexAccountSettingsProvider _tortenexAccountSettingsProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>();

    public SearchAccountsView()
    {
        // Must run first: the named XAML elements used below, such as Title and SearchButton, are
        // only created here.
        this.InitializeComponent();
        // Each caption comes from the message catalog by key and category, and the literal English
        // text is the fallback when the catalog has no entry.
        Title.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_SEARCH_ACCOUNTS, MessageCatalogConstants.MSG_CAT_IPAD, "Search Accounts");
        SubTitle.Text =  MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_BEFORE_CREATE, MessageCatalogConstants.MSG_CAT_NETWORK, "Before creating a new account, you must search for possible existing accounts.");
        AutomationProperties.SetName(SearchButton, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search"));
        InsideTerritory.Text =  MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_INSIDE_TERRITORY, MessageCatalogConstants.MSG_CAT_NETWORK, "Inside Territory");
        OutsideTerritory.Text =  MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_OUTSIDE_TERRITORY, MessageCatalogConstants.MSG_CAT_NETWORK, "Outside Territory");
        AutomationProperties.SetName(Cancel, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"));
        SearchItemLabel.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_SEARCH_TERMS_CAPTION, MessageCatalogConstants.MSG_CAT_NETWORK, "Search Terms");
        LocationItemLabel.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_SEARCH_LOCATION_CAPTION, MessageCatalogConstants.MSG_CAT_NETWORK, "Location");
        AccountTypeItemLabel.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_RECORD_TYPE_FILTER_TITLE, MessageCatalogConstants.MSG_CAT_IPAD, "Account Type");
        // Unlike the other captions, this one looks up a plain string key rather than a catalog
        // constant.
        ParentNamesLabel.Text = MessageManager.getMessageCatalogWithDefault("NAS_ACCOUNT_CARD_CAPTION", MessageCatalogConstants.MSG_CAT_NETWORK, "Parent HCO");
        // Uses the plural label of the address__v object from metadata. If the describe result is
        // null, the text is set to null.
        AddressesLabel.Text = _metadataProvider.GetDescribeObjectResult("address__v", null)?.LabelPlural;

        
        // Initialize Location History Flyout
        InitLocationHistoryFlyout();

        // Set XamlRoot for popup window
        locationWarningPopup.XamlRoot = App.XamlRoot;
    }

    #endregion Services

    #region Activate
    /// <summary>
    /// The base activation runs first. Every binding and subscription below is registered with the
    /// disposable, so all of them end together when it is disposed.
    /// </summary>
    protected override void Activated(CompositeDisposable disposable)
    {
        base.Activated(disposable);
        #region Automation Properties
        // The automation name is read once here, while the binding on the next line keeps the
        // button content in step with later label changes.
        AutomationProperties.SetName(this.ViewAccount, this.ViewModel.ViewAccountLabel);

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.ViewAccountLabel, v => v.ViewAccount.Content);

        AutomationProperties.SetName(this.AddAccount, this.ViewModel.AddAccountLabel);

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.AddAccountLabel, v => v.AddAccount.Content);

        AutomationProperties.SetName(this.NewAccount, this.ViewModel.NewAccountLabel);

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.NewAccountLabel, v => v.NewAccount.Content);
        #endregion Automation Properties   

        #region Command Bindings

        // Binds the view model's command to the button, so the command's ability to execute also
        // drives the button.
        this.BindCommandDispose(disposable, ViewModel, vm => vm.CancelCmd, v => v.Cancel);

        this.BindCommandDispose(disposable, ViewModel, vm => vm.AddAccountCmd, v => v.AddAccount);
        #endregion Command Bindings

        #region Simple Bindings

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.CancelLabel, v => v.Cancel.Content);
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.NewAccountLabel, v => v.NewAccount.Content);

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.SearchLabel, v => v.SearchButton.Text);

        // Two-way binding, so typing updates the view model's SearchTerm, which the search command
        // then reads.
        this.BindDispose(disposable, ViewModel, vm => vm.SearchTerm, v => v.SearchTerm.Text);
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.SearchTermHint, v => v.SearchTerm.PlaceholderText);
       
        // The single IsEnabled flag locks or unlocks all three search inputs together: search
        // term, location and account type.
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsEnabled, v => v.SearchTerm.IsEnabled);
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsEnabled, v => v.LocationQuery.IsEnabled);
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsEnabled, v => v.AccountTypeComboBox.IsEnabled);
        
        // Location Query: Bind two direction to support SetCurrentLocationProxy from Geocoordinate
        this.BindDispose(disposable, ViewModel, vm => vm.LocationQuery, v => v.LocationQuery.Text);
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.LocationQueryHint, v => v.LocationQuery.PlaceholderText);

        // The results area appears or hides with IsShowingResults.
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsShowingResults, v => v.Results.Visibility);

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.NetworkAccounts, v => v.NetworkAccounts.ItemsSource);
        // Two-way binding, so a list pick sets SelectedNetworkAccount and clearing it in the view
        // model clears the list selection.
        this.BindDispose(disposable, ViewModel, vm => vm.SelectedNetworkAccount, v => v.NetworkAccounts.SelectedItem);

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.LocalAccounts, v => v.LocalAccounts.ItemsSource);
        this.BindDispose(disposable, ViewModel, vm => vm.SelectedLocalAccount, v => v.LocalAccounts.SelectedItem);

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsShowingUserMessage, v => v.Error.IsOpen);
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.Error, v => v.Error.Message);
        // The error bar is visible only while IsSomething(true) holds for the error text. Its open
        // state comes separately from IsShowingUserMessage.
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.Error, v => v.Error.Visibility, x => x.IsSomething(true) ? Visibility.Visible : Visibility.Collapsed);
        // The view model's severity is mapped to the InfoBar's severity enum through
        // ToInfoBarSeverity.
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.UserMessageSeverity, v => v.Error.Severity, x => x.ToInfoBarSeverity());

        this.OneWayBindDispose(disposable, ViewModel, vm => vm.LocalAccountMessage, v => v.LocalAccountMessage.Message);
        // The local-results message bar opens only when IsSomething(true) holds for its text. The
        // network bar below follows the same rule.
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.LocalAccountMessage, v => v.LocalAccountMessage.IsOpen, x => x.IsSomething(true));

        this.OneWayBindDispose(disposable,  ViewModel, vm => vm.NetworkAccountMessage, v => v.NetworkAccountMessage.Message);
        this.OneWayBindDispose(disposable,  ViewModel, vm => vm.NetworkAccountMessage, v => v.NetworkAccountMessage.IsOpen, x => x.IsSomething(true));

        // The View Account button exists only for a local selection and Add Account only for a
        // network selection, so a null selection collapses the matching button.
        this.OneWayBindDispose(disposable, ViewModel, vm => vm.SelectedLocalAccount, v => v.ViewAccount.Visibility, x => x is null ? Visibility.Collapsed : Visibility.Visible);
        this.OneWayBindDispose(disposable,  ViewModel, vm => vm.SelectedNetworkAccount, v => v.AddAccount.Visibility,x => x is null ? Visibility.Collapsed : Visibility.Visible);

        this.OneWayBindDispose(disposable,  ViewModel, vm => vm.IsShowingAccountDetail, v => v.SelectedAccountDetail.Visibility);
        // Collapses the detail panel whenever the view model has no SelectedAccountDetail.
        this.OneWayBindDispose(disposable,  ViewModel, vm => vm.SelectedAccountDetail, v => v.SelectedAccountDetail.Visibility, x => x is null ? Visibility.Collapsed : Visibility.Visible);


        //NOTE: Debounce the subscription to selected account - in case NAS picks then you want to show the local record. Both fire this.
        this.WhenAnyValue(vm => vm.ViewModel.SelectedLocalAccount, vm => vm.ViewModel.SelectedNetworkAccount)
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(RxApp.MainThreadScheduler) // NOTE: required before the callback when it reads data from the vm
            .Subscribe(_ => RefreshAccountDetail())
            .DisposeWith(disposable);

        // Throttle waits for 100 ms with no further change before emitting, so a burst of inserts
        // into LocalAccounts scrolls the results back to the top just once. ObserveOn is needed
        // because the throttled value arrives off the UI thread.
        this.ViewModel.LocalAccounts.ToObservableChangeSet()
           .Throttle(TimeSpan.FromMilliseconds(100))
           .ObserveOn(RxApp.MainThreadScheduler)
           .Subscribe(_ =>
           {
               // Resets the results scroller to the top so a new result set is not shown at the
               // old scroll position.
               this.SearchResultsScroller.ScrollToVerticalOffset(0);
           })
           .DisposeWith(disposable);

        // Show or Hide Busy Spinner
        this.WhenAnyValue(vm => vm.ViewModel.IsBusy)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ShowOrHideBusySpinner)
            .DisposeWith(disposable);
        #endregion Simple Bindings
    }

    #endregion Activate

    #region Spinner
    /// <summary>
    /// Called on the main thread by the IsBusy subscription in Activated. It hands the flag to the
    /// shared spinner modal, which shows the spinner on true and hides it on false.
    /// </summary>
    private void ShowOrHideBusySpinner(bool show)
    {
        Tortenex.CrmDesktop.ViewModels.Modals.SpinnerModalVM.ShowOrHideBusySpinner(show);
    }
    #endregion Spinner
    #region NAW Location

    /// <summary>
    /// Initialize flyout - init Location History control with NAW Init Data
    /// </summary>
    private void InitLocationHistoryFlyout()
    {
        // Create Location History Flyout
        _locationHistoryFlyout = ViewUtils.GetTortenexFlyout();
        // Opens the history list directly under the location text box it is attached to.
        _locationHistoryFlyout.Placement = FlyoutPlacementMode.Bottom;
        
        // Create Custom Control - NAWLocationHistoryControl with VM
        _nawLocationHistoryCtrl = new NAWLocationHistoryControl();
        // Shares the view's view model so the history list and the selection index handled in
        // ViewModel_PropertyChanged come from the same object.
        _nawLocationHistoryCtrl.DataContext = this.ViewModel;
        _locationHistoryFlyout.Content = _nawLocationHistoryCtrl;

        // Attach Location History Flyout to Text
        FlyoutBase.SetAttachedFlyout(LocationQuery, _locationHistoryFlyout);
    }

    private void NewAccount_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // The flyout starts closed and below the tapped element. MaxHeight keeps it 100 px shorter
        // than the window; for example, an 800 px window caps it at 700 px.
        var flyout = new TortenexFlyout { IsOpen = false, Placement = PlacementMode.Bottom, PlacementTarget = sender as FrameworkElement, Margin = new Thickness(0, 0, 0, 5), MaxHeight = App.Window.Bounds.Height - 100 };
            

        // Parameters for the new record. The object name is always account__v.
        Dictionary<string, object> newViewModelParams = new Dictionary<string, object>();
        newViewModelParams.Add("SObjName", "account__v");
        
        // Parent details are passed only when the search was entered from an account detail page
        // and a parent account is known. Otherwise only the object name is sent.
        if (ViewModel.EntryPointAccountDetail)
        {
            newViewModelParams.Add("bEntryPointAccountDetail", true);
            if (ViewModel.ParentAccountDetail != null)
            {
                newViewModelParams.Add("ParentRecordType", ViewModel.ParentAccountDetail.RecordTypeId);
                newViewModelParams.Add("ParentAccountId", ViewModel.ParentAccountDetail.Model.id);
            }
        }

            
        // The selector receives the flyout, the parameters and the account type filter, and is
        // then set as the flyout's content.
        var recTypeCtrl = new RecordTypeSelector(flyout, newViewModelParams, this._tortenexAccountSettingsProvider.AccountObjectTypeFilter);
        // Completion of the selector is passed on as AddAccountCompleted. The selector's sender
        // and args are ignored.
        recTypeCtrl.Completed += (s,arg) => 
        {
            OnAddAccountCompleted();
        };
        flyout.Content = recTypeCtrl;
    }
    
    private void ViewAccount_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // Nothing happens without a selected local account; a network-only selection has no local
        // record to open.
        if (this.ViewModel.SelectedLocalAccount?.Account == null)
        {
            return;
        }

        // Cancel Subject
        this.ViewModel.CancelCmd.ExecuteSafe();

        // Opens the account__v page with a view model built from the account's id and object type
        // id, the default object state and no extra parameters.
        var account = this.ViewModel.SelectedLocalAccount.Account;
        CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate("account__v", CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(account.id, "account__v", account.ObjectType.id, default(SeltaVo.Metadata.eObjectState), null));
    }

    private void TextBoxKeyUp(object sender, KeyRoutedEventArgs e)
    {

        // Enter in a search text box runs the same search command as the Search button. Other keys
        // are ignored.
        if (e.Key.Equals(Windows.System.VirtualKey.Enter))
        {
            this.ViewModel.SearchCmd.ExecuteSafe();
        }
    }
    #endregion NAW Location

    #region Account Detail
    /// <summary>
    /// Called on the UI thread by the throttled selection subscription. It clears the two-column
    /// grid, then adds one label/value row per field that has a value, each followed by a 1-pixel
    /// divider row. So n shown fields give 2n rows.
    /// </summary>
    private void RefreshAccountDetail()
    {
        // Remove previous UI
        this.AccountDetail.Children?.Clear();
        this.AccountDetail.RowDefinitions.Clear();
        this.SelectedAccountDetail.ScrollToVerticalOffset(0);

        // A local account wins over a network account when both are selected, both here and in
        // GetFieldValue.
        if (this.ViewModel?.SelectedLocalAccount?.Account != null || this.ViewModel?.SelectedNetworkAccount != null)
        {
            // Only a local account supplies a culture. For a network account it stays null, and
            // decimal.ToString with a null provider uses the current culture.
            var cultureInfo = (this.ViewModel?.SelectedLocalAccount?.Account != null) ? this.ViewModel?.SelectedLocalAccount?.Account.GetCultureInfo() : null;

            bool isPersonAccount;
            
            if (this.ViewModel?.SelectedLocalAccount?.Account != null)
            {
                // The person-account flag selects which customizable field list the view model
                // returns.
                isPersonAccount = this.ViewModel?.SelectedLocalAccount?.Account.ispersonaccount__v ?? false;    
            }
            else if (this.ViewModel?.SelectedNetworkAccount != null)
            {
                isPersonAccount = this.ViewModel?.SelectedNetworkAccount.IsPersonAccount ?? false;
            }
            else
            {
                isPersonAccount = false;
            }
            
            // The fields come back in display order, and the rows below are added in the same
            // order.
            var fields = this.ViewModel.GetCustomizableFields(isPersonAccount);

            foreach (var fieldName in fields)
            {
                var fieldValue = this.GetFieldValue(fieldName);
                // Null values and empty strings are skipped, and so is the default string.Empty
                // returned when there is no value source.
                if (fieldValue != null)
                {
                    if (fieldValue is string && (String) fieldValue == string.Empty)
                    {
                        continue;
                    }

                    // Add next row
                    this.AccountDetail.RowDefinitions.Add(new RowDefinition());

                    // Label and value share the same vertical spacing so both columns line up per
                    // row.
                    var margin   = new Thickness(0,16,0,16);
                    var labelCtrl = new TextBlock
                    {
                        Style = Microsoft.UI.Xaml.Application.Current.Resources["SecondaryFillBodyTextBlockStyle"] as Style,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = margin
                    };

                    var valueCtrl = new TextBlock
                    {
                        Style = Microsoft.UI.Xaml.Application.Current.Resources["BodyTextBlockStyle"] as Style,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = margin,
                        MaxLines = 3,
                        IsTextSelectionEnabled = true
                    };

                    // sc is the element placed in column 1. It defaults to the text block and is
                    // replaced by a check box for Boolean fields.
                    FrameworkElement sc = valueCtrl;
                    // Specialties and PrimaryParent are not looked up by their own name in
                    // metadata. Their labels come from the catalog and from the primary_parent__v
                    // field, and their values are shown as strings.
                    if (fieldName == "Specialties")
                    {
                        labelCtrl.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_SPECIALTIES, MessageCatalogConstants.MSG_CAT_NETWORK, "Specialty");
                        valueCtrl.Text = fieldValue as string;
                    }
                    else if (fieldName == "PrimaryParent")
                    {
                        labelCtrl.Text = _metadataProvider.GetFieldDefn("account__v", "primary_parent__v").Label;
                        valueCtrl.Text = fieldValue as string;
                    }
                    else
                    {
                        // Strips the account__v. prefix so the metadata lookup gets the bare field
                        // name.
                        var fieldNameOnly = this.GetFieldName(fieldName);
                        Field fieldDefn = _metadataProvider.GetFieldDefn("account__v", fieldNameOnly);
                        // A field unknown to metadata gets no label or value.
                        if (fieldDefn == null)
                        {
                            continue;
                        }

                        labelCtrl.Text = fieldDefn.Label;

                        if (fieldDefn.Type == FieldType.Boolean)
                        {
                            // A read-only check box, ticked only when the value is a boolean true.
                            // Any other value leaves it unticked.
                            var checkBox = new CheckBox
                            {
                                Margin = margin
                            };
                                
                            if (fieldValue as bool? == true)
                            {
                                checkBox.IsChecked = true;
                            }

                            checkBox.IsEnabled = false;
                            sc = checkBox;
                        }
                        else if (fieldDefn.Type == FieldType.Object && !string.IsNullOrEmpty(fieldDefn.ReferenceTo) &&
                                 fieldValue is string)
                        {
                            // For a reference field, the string value is treated as the id of a
                            // record of the referenced object, and only id and name__v are
                            // fetched. If no record is found, the raw id text is shown.
                            SObject refObj = DataServiceUtils.GetObjectFromId(fieldDefn.ReferenceTo, fieldValue.ToString(),
                                new HashSet<string>() { "id", "name__v" },
                                null);
                            var name = refObj != null ? refObj.name__v : (fieldValue as string);
                            valueCtrl.Text = name;
                        }
                        else if (fieldDefn.IsPercent)
                        {
                            // The percent digits are min(field scale, value scale) minus 2,
                            // floored at 0. For example, a scale of 4 and the value 0.1250 give 4
                            // − 2 = 2, so "p2" shows 12.50 %. The value 0.5 (scale 1) gives 0, so
                            // "p0" shows 50 %.
                            var val = Convert.ToDecimal(fieldValue);
                            // fractional scale doesn't make sense for a percentage.
                            var digits = Math.Min(fieldDefn.Scale, val.Scale);
                            // Don't include the trailing '.00'
                            digits = Math.Max(0, digits - 2);
                            // culture specific percent string
                            valueCtrl.Text = val.ToString("p" + digits, cultureInfo);
                        }
                        else
                        {
                            // All other types are formatted from the field definition and the
                            // culture found above.
                            valueCtrl.Text = ValueFormatterAPI.ValueToFormatString(fieldValue, fieldDefn, cultureInfo);
                        }
                    }
                    

                    this.AccountDetail.Children.Add(labelCtrl);
                    // Count − 1 is the row just added, so the label goes in column 0 and the value
                    // control in column 1 of that row.
                    Grid.SetRow(labelCtrl, this.AccountDetail.RowDefinitions.Count-1);
                    this.AccountDetail.Children.Add(sc);
                    Grid.SetRow(sc, this.AccountDetail.RowDefinitions.Count-1);
                    Grid.SetColumn(sc, 1);

                    // Add spacer and line
                    this.AccountDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Pixel) });

                    // A one-pixel top border spanning both columns fills the spacer row as a
                    // divider between fields.
                    var border = new Border
                    {
                        BorderThickness = new Thickness(0, 1, 0, 0),
                        BorderBrush = Microsoft.UI.Xaml.Application.Current.Resources["DividerStrokeColorDefaultBrush"] as SolidColorBrush,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Height = 1
                    };
                    this.AccountDetail.Children.Add(border);
                    Grid.SetRow(border, this.AccountDetail.RowDefinitions.Count-1);
                    Grid.SetColumnSpan(border, 2);
                }
            }

            // nameof yields only the last identifier, so this raises PropertyChanged named
            // ShowAddresses on the view model itself after the grid is rebuilt. The same holds for
            // ShowParentAccountNames below.
            this.ViewModel?.RaisePropertyChanged(nameof(this.ViewModel.SelectedAccountDetail.ShowAddresses));
            this.ViewModel?.RaisePropertyChanged(nameof(this.ViewModel.SelectedAccountDetail.ShowParentAccountNames));
        }
    }

    /// <summary>
    /// Removes every occurrence of "account__v.", so "account__v.name__v" becomes "name__v". Null
    /// input gives an empty string.
    /// </summary>
    private string GetFieldName(string fieldName)
    {
        return fieldName?.Replace("account__v.", "") ?? string.Empty;
    }

    /// <summary>
    /// Reads from the local account by bare field name. Otherwise it takes the first network field
    /// whose name IsSameAs the bare name. With neither source, or no match, it returns
    /// string.Empty, which RefreshAccountDetail skips.
    /// </summary>
    private object GetFieldValue(string fieldName)
    {
        object value = string.Empty;
        if (this.ViewModel?.SelectedLocalAccount?.Account != null)
        {
            var fieldNameOnly = this.GetFieldName(fieldName);
            value = this.ViewModel.SelectedLocalAccount.Account.GetValue(fieldNameOnly);
        }
        else if (this.ViewModel?.SelectedNetworkAccount?.Details != null)
        {
            var fieldNameOnly = this.GetFieldName(fieldName);
            var nasFieldDto = this.ViewModel.SelectedNetworkAccount.Details.Fields.FirstOrDefault(x=>x.FieldName.IsSameAs(fieldNameOnly));
            if (nasFieldDto != null)
            {
                value = nasFieldDto.Value;
            }
        }

        return value;
    }
    #endregion Account Detail

    #region Tapped Events
    /// <summary>
    /// Waits for the initial location before focusing the search term, so the location text is
    /// filled in before the user starts typing.
    /// </summary>
    private async void MainGrid_OnLoaded(object sender, RoutedEventArgs e)
    {
        await this.ViewModel.PopulateInitLocation();
        this.SearchTerm.Focus(FocusState.Programmatic);
    }

    private void LocationQuery_GotFocus(object sender, RoutedEventArgs e)
    {
        ShowLocationHistoryPopup();
    }

    /// <summary>
    /// The history flyout opens only when proximity search is on, location services are available
    /// and the user's country passes the whitelist option. The history data is reloaded before each
    /// opening.
    /// </summary>
    private void ShowLocationHistoryPopup()
    {
        if (!TortenexSettings.IsNetworkProximitySearchEnabled || GeolocatorUtils.IsLocationServiceDisabled)
        {
            return;
        }

        var whiteListUserCountry = TortenexOptions.getVodOption(TortenexOptions.WHITELISTUSERCOUNTRY);

        if (ViewModel is null || !ViewModel.IsUserInWhitelistCountry(whiteListUserCountry))
        {
            return;
        }

        ViewModel.InitLocationHistoryData();
        FlyoutBase.ShowAttachedFlyout(LocationQuery);
    }
   
    /// <summary>
    /// The handler is attached on Loaded and detached on Unloaded, so it reacts only while the view
    /// is in the visual tree.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }

    /// <summary>
    /// Reacts to two properties: a history pick, and the location text being cleared.
    /// </summary>
    private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }
        if (e.PropertyName == nameof(ViewModel.LocationHistryListBoxSelectedIndex) && _locationHistoryFlyout != null)
        {
            // Index 0 means the current location, so the device location is resolved again. An
            // index above 0 that is within the history list copies that entry's text and hides the
            // location icon. Any other index does nothing, but the flyout is still hidden.
            if (ViewModel.LocationHistryListBoxSelectedIndex == 0)
            {
                // If CurLocation, call Device Provider to retreive Lat/Lon
                await ViewModel!.PopulateInitLocation();
            }
            else if (ViewModel.LocationHistryListBoxSelectedIndex > 0 &&
                     ViewModel.LocationSearchHistoryData.Count > ViewModel.LocationHistryListBoxSelectedIndex)
            {
                ViewModel.ShowLocationIcon = false;
                ViewModel.LocationQueryString = ViewModel.LocationSearchHistoryData[ViewModel.LocationHistryListBoxSelectedIndex].LocationText;
            }

            _locationHistoryFlyout.Hide();
        }
        else if (e.PropertyName == nameof(ViewModel.LocationQueryString) && ViewModel.LocationQueryString == string.Empty)
        {
            ShowLocationHistoryPopup();
        }
    }

    /// <summary>
    /// Tapping the location icon fills the location again from the device, the same way as on load.
    /// </summary>
    private async void LocationHollowIconImage_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            await ViewModel.PopulateInitLocation();
        }
    }
    #endregion Tapped Events
}
