/*
 * Hosts a local web app in a WebView2 control and connects its JavaScript to .NET command handlers
 * for an account or an account plan. OnNavigatedTo builds the view model from the navigation
 * parameter, adds the title bar and sunrise bar, and reloads the web view only when the account
 * changes or a reload is forced. The first Loaded event initializes WebView2 once: it maps a
 * virtual host to the app folder, injects a bridge script, loads index.html and subscribes to
 * messages. Each message goes through SNCommandFactory, and a non-empty result is posted back as
 * JSON, one message at a time under a semaphore. The page also opens key stakeholder dialogs for
 * the view model.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.AccountPlan;
using SeltaVo.ViewModel.StakeholderNavigator;
using SeltaVo.ViewModel.StakeholderNavigator.SNCommands;
using Windows.Foundation;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.View.StakeholderNavigator;

public sealed partial class VStakeholderNavigator : Page, IModalPage, ISNKeyStakeholderModalHost
{
    /// <summary>
    /// Kept across navigations, because OnNavigatedTo reuses the previous view model when the
    /// parameter is neither an account detail nor an account plan.
    /// </summary>
    private VMStakeholderNavigator? _vm;
    /// <summary>
    /// Account id currently shown in the web view, compared ordinally to skip reloads for the same
    /// account. Two null ids count as equal.
    /// </summary>
    private string? _loadedAccountId;
    /// <summary>
    /// Set only after InitializeWebView finishes without throwing, so a failed initialization is
    /// tried again on the next Loaded event.
    /// </summary>
    private bool _webViewInitialized;
    /// <summary>
    /// True from Reload until NavigationCompleted. Messages that arrive in that window are dropped.
    /// </summary>
    private bool _isReloading;
    /// <summary>
    /// An initial and maximum count of 1 makes this an async mutex for message handling.
    /// </summary>
    private readonly SemaphoreSlim _messageSemaphore = new SemaphoreSlim(1, 1);

    public VStakeholderNavigator()
    {
        InitializeComponent();

        this.Loaded += VStakeholderNavigator_Loaded;
        this.Unloaded += VStakeholderNavigator_Unloaded;
        // The cached page instance keeps its fields across back navigation, which is why
        // ReloadWebView compares account ids.
        NavigationCacheMode = NavigationCacheMode.Required;
    }

    private void VStakeholderNavigator_Loaded(object sender, RoutedEventArgs e)
    {
        if (!_webViewInitialized)
        {
            // InitializeWebView subscribes OnWebMessageReceived after Source is set,
            // so we can return early here to avoid a double-subscription.
            InitializeWebView();
            return;
        }

        // Later loads subscribe again because Unloaded removed the handler.
        SNWebView.WebMessageReceived += OnWebMessageReceived;
    }

    private void VStakeholderNavigator_Unloaded(object sender, RoutedEventArgs e)
    {
        SNWebView.WebMessageReceived -= OnWebMessageReceived;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Forced only when the parameter is a VMBase whose "ForceReloadSN" entry is the boxed bool
        // true; a string "true" does not count.
        bool forceReload = e.Parameter is VMBase pageVM
            && pageVM.Parameters.TryGetValue("ForceReloadSN", out var r)
            && r is true;

        _vm = e.Parameter switch
        {
            VMAccountDetail accountDetail => new VMStakeholderNavigator(accountDetail),
            VMAccountPlan accountPlan => new VMStakeholderNavigator(accountPlan),
            _ => _vm
        };

        if (_vm == null) return;

        _vm.ModalHost = this;
        DataContext = _vm;

        AddTitlebar();
        AddSunrisebar();

        // On the first navigation the web view is not ready yet, so this only records the account
        // id, and the initial Source load shows it.
        ReloadWebView(forceReload);
    }

    private void ReloadWebView(bool forceReload = false)
    {
        var accountId = _vm?.Account?.id;
        // Example: showing account A and then B reloads; showing A again is skipped unless forced.
        if (!forceReload && string.Equals(accountId, _loadedAccountId, StringComparison.Ordinal)) return;

        _loadedAccountId = accountId;

        // When WebView2 is not initialized, the id is still recorded, so the first page load is
        // treated as current.
        if (_webViewInitialized && SNWebView.CoreWebView2 != null)
        {
            _isReloading = true;
            // Zero opacity hides the page while it reloads. OnNavigationCompleted restores it.
            SNWebView.Opacity = 0;
            // Subscribed for each reload and removed in the handler, so it runs once per reload.
            SNWebView.NavigationCompleted += OnNavigationCompleted;
            // Reload the WebView instead instead of setting the source as it loses the all subscriptions in the JS when we use Source
            SNWebView.CoreWebView2.Reload();
        }
    }

    private void OnNavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        // Runs whether or not navigation succeeded, so a failed reload still shows the control and
        // accepts messages again.
        SNWebView.NavigationCompleted -= OnNavigationCompleted;
        _isReloading = false;
        SNWebView.Opacity = 1;
    }

    private void AddTitlebar()
    {
        if (_vm == null) return;

        var titlebar = GetTortenexTitlebar(_vm);
        // The margin is set before ClearTitlebars and AddTitlebar, and the bar goes into row 0 of
        // mainGrid.
        if (titlebar != null) titlebar.Margin = new Thickness(16, 16, 16, 0);

        titlebar?.ClearTitlebars(mainGrid);

        if (titlebar == null) return;

        titlebar.AddTitlebar(_vm, mainGrid, 0);
    }

    private void AddSunrisebar()
    {
        if (_vm == null) return;

        var sunrisebar = GetTortenexSunrisebar(_vm);
        sunrisebar?.ClearSunrisebars(mainGrid);
        sunrisebar?.AddSunrisebar(_vm, mainGrid, 1); // index should be one if we have one titlebar

        if (sunrisebar == null) return;

        // Selects this page's header in the sunrise bar that was just added.
        sunrisebar.SelectHeaderByName("stakeholder_navigator_vod");
    }

    private void RemoveSunrisebar()
    {
        if (_vm == null) return;

        GetTortenexSunrisebar(_vm)?.RemoveSunrisebar(mainGrid);
    }

    private TortenexSunrisebar? GetTortenexSunrisebar(VMStakeholderNavigator vm)
    {
        // Account detail wins when both are set. Only an MAccount model supplies kol_cda__v;
        // otherwise null is passed.
        if (vm.AccountDetail != null)
        {
            return SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, vm.AccountDetail.RecordTypeId, vm.AccountDetail.Model.id, (vm.AccountDetail.Model as MAccount)?.kol_cda__v);
        }
        else if (vm.AccountPlan != null)
        {
            return SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountPlanDetail, vm.AccountPlan.RecordTypeId, vm.AccountPlan.Model.id);
        }

        return null;
    }

    private TortenexTitlebar? GetTortenexTitlebar(VMStakeholderNavigator vm)
    {
        if (vm.AccountDetail != null)
        {
            return TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, vm.AccountDetail.Model.id);
        }
        else if (vm.AccountPlan != null)
        {
            return TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountPlanDetail, vm.AccountPlan!.Model.id);
        }
        return null;
    }

    private void RemoveTitlebar()
    {
        if (_vm == null) return;

        GetTortenexTitlebar(_vm)?.RemoveTitlebar(mainGrid);
    }

    private async void InitializeWebView()
    {
        try
        {
            // Despite its name, this variable holds the WebView2 control itself.
            var folder = SNWebView;
            var environment = await ServiceLocator.Current
                .GetInstance<IWebView2Helper>()
                .GetUserDataFolderAgnosticEnvironment();

            // CoreWebView2 is null until this completes, so every later CoreWebView2 call depends
            // on this await.
            await folder.EnsureCoreWebView2Async(environment);

            // Get the folder containing your app's files
            var folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"VelreVo\View\StakeholderNavigator");

            // Map a virtual host name to your folder
            SNWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "stakeholder.navigator",
                folderPath,
                CoreWebView2HostResourceAccessKind.Allow
            );

            // The bridge script runs on every document creation, including reloads.
            // addMessageHandler keeps only the last handler, sendMessage posts msg and ignores
            // type, and host messages are dropped until a handler is registered.
            SNWebView.CoreWebView2.Settings.AreDevToolsEnabled = true;

            // Create a bridge implementation that matches what the JavaScript expects
            await SNWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"
              var stakeholderNavigator = {
                  _handler: null,
                  addMessageHandler: function(h) { 
                      this._handler = h; 
                      console.log('SN Bridge: Handler registered');
                  },
                  sendMessage: function(type, msg) {
                      window.chrome.webview.postMessage(msg);
                  }
              };
              window.stakeholderNavigator = stakeholderNavigator;
              
              window.chrome.webview.addEventListener('message', function(event) {
                  
                  if (window.stakeholderNavigator._handler) {
                      window.stakeholderNavigator._handler(event.data);
                  }
              });
          ");

            SNWebView.CoreWebView2.Settings.AreDevToolsEnabled = true;
            // Resolves through the virtual host mapping to index.html in the folder mapped above.
            SNWebView.Source = new Uri("https://stakeholder.navigator/index.html");


            SNWebView.WebMessageReceived += OnWebMessageReceived;
            // Set last, so an exception anywhere above leaves the page uninitialized.
            _webViewInitialized = true;
        }
        catch (Exception ex)
        {
            // Only the message text is logged. ReloadWebView will not reload until a later Loaded
            // event initializes successfully.
            Logger.Error("Error initializing WebView2: ", ex.Message);
        }
    }

    /// <summary>
    /// As an async void event handler, it must catch its own exceptions, which the try below does.
    /// </summary>
    private async void OnWebMessageReceived(WebView2 sender, CoreWebView2WebMessageReceivedEventArgs args)
    {
        // Only allow one message to be processed at a time to prevent weird concurrency issues from the JavaScript while awaits happen here
        await _messageSemaphore.WaitAsync();

        try
        {
            // A return inside the try still reaches finally, so the semaphore is released.
            if (_vm == null || _isReloading) return;

            // The top-level JSON must be an object. An array or a scalar throws and ends up in the
            // log.
            var message = JsonConvert.DeserializeObject<Dictionary<string, object>>(args.WebMessageAsJson);

            if (message == null) return;

            // A null handler means the command is not recognized, and nothing is sent back.
            var commandHandler = SNCommandFactory.GetSNCommandHandler(message, _vm);

            if (commandHandler == null) return;

            var response = await commandHandler.ExecuteCommand();

            // An empty response sends no reply to the JavaScript.
            if (response.Count == 0) return;

            var json = JsonConvert.SerializeObject(response, Formatting.Indented);

            // Arrives as event.data at the handler registered through the bridge script.
            SNWebView.CoreWebView2.PostWebMessageAsJson(json);
        }
        catch (Exception ex)
        {
            Logger.Error("Error processing SN command: ", ex.Message);
        }
        finally
        {
            _messageSemaphore.Release();
        }
    }

    /// <summary>
    /// A new dialog on snGrid is created for each request. A missing view model or an unknown mode
    /// yields a null result.
    /// </summary>
    public Task<KeyStakeholderResult?> ShowAsync(KeyStakeholderModalRequest request)
    {
        if (_vm == null) return Task.FromResult<KeyStakeholderResult?>(null);

        var dialog = new SNKeyStakeholderDialog(_vm, snGrid);

        return request.Mode switch
        {
            KeyStakeholderModalMode.Add => dialog.ShowCreateAsync(request.AccountId),
            KeyStakeholderModalMode.Edit => dialog.ShowEditAsync(request.AccountId),
            KeyStakeholderModalMode.Remove => dialog.ShowDeleteAsync(request.AccountId),
            _ => Task.FromResult<KeyStakeholderResult?>(null)
        };
    }

    /// <summary>
    /// Calls to this method are omitted unless the DEBUG symbol is defined. Write errors are
    /// swallowed.
    /// </summary>
    [Conditional("DEBUG")]
    public void SaveJsonToFile(string jsonString, string fileName)
    {
        // The file goes to the application base directory and replaces any existing file of that
        // name.
        string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);

        try
        {
            File.WriteAllText(filePath, jsonString);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The bars are removed on leaving; since the page is cached, OnNavigatedTo adds them again on
    /// return.
    /// </summary>
    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        base.OnNavigatingFrom(e);

        RemoveTitlebar();
        RemoveSunrisebar();
    }
}
