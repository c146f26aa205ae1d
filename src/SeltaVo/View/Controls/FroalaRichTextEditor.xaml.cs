using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Services.WebView2;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// A WinUI 3 rich-text editor using Froala.js hosted inside a Microsoft WebView2 control.
    /// Resolves local asset files using a virtual host name mapping and
    /// implements a JS interop bridge with telemetry and hyperlink editing.
    /// </summary>
    public sealed partial class FroalaRichTextEditor : UserControl
    {
        /// <summary>
        /// Gets the active ViewModel base instance bound to this control's DataContext.
        /// </summary>
        public VMBase? MyVMBase
        {
            get => DataContext as VMBase;
        }

        // --- Dependency Properties ---
        public static readonly DependencyProperty AssetsFolderProperty =
            DependencyProperty.Register(nameof(AssetsFolder), typeof(string), typeof(FroalaRichTextEditor), new PropertyMetadata(null));

        public static readonly DependencyProperty HtmlContentProperty =
            DependencyProperty.Register(nameof(HtmlContent), typeof(string), typeof(FroalaRichTextEditor), new PropertyMetadata(string.Empty, OnHtmlContentChanged));

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(nameof(Mode), typeof(EditorMode), typeof(FroalaRichTextEditor), new PropertyMetadata(EditorMode.EditWrite));

        /// <summary>
        /// This counts the characters reported by JS, not HTML length, with a default of 255.
        /// </summary>
        public static readonly DependencyProperty MaxVisibleCharactersProperty =
            DependencyProperty.Register(nameof(MaxVisibleCharacters), typeof(int), typeof(FroalaRichTextEditor), new PropertyMetadata(255));

        /// <summary>
        /// The default labels instance is created once and shared by every editor that does not set
        /// LabelOverrides.
        /// </summary>
        public static readonly DependencyProperty LabelOverridesProperty =
            DependencyProperty.Register(nameof(LabelOverrides), typeof(FroalaRichTextEditorLabels), typeof(FroalaRichTextEditor), new PropertyMetadata(new FroalaRichTextEditorLabels()));

        public static readonly DependencyProperty IsExpandButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsExpandButtonVisible), typeof(bool), typeof(FroalaRichTextEditor), new PropertyMetadata(true));

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(FroalaRichTextEditor), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorMessageVisibilityProperty =
            DependencyProperty.Register(nameof(ErrorMessageVisibility), typeof(Visibility), typeof(FroalaRichTextEditor), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// HTML length is compared against this capacity in UTF-16 chars, with a default of 64000.
        /// </summary>
        public static readonly DependencyProperty DatabaseFieldCapacityProperty =
            DependencyProperty.Register(nameof(DatabaseFieldCapacity), typeof(int), typeof(FroalaRichTextEditor), new PropertyMetadata(64000));

        public static readonly DependencyProperty LinkDisplayTextProperty =
            DependencyProperty.Register(nameof(LinkDisplayText), typeof(string), typeof(FroalaRichTextEditor), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty LinkUrlProperty =
            DependencyProperty.Register(nameof(LinkUrl), typeof(string), typeof(FroalaRichTextEditor), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets the optional sub folder of the Assets directory that is mapped to the virtual host.
        /// </summary>
        public string AssetsFolder
        {
            get => (string)GetValue(AssetsFolderProperty);
            set => SetValue(AssetsFolderProperty, value);
        }

        /// <summary>
        /// Gets or sets the HTML content of the editor.
        /// </summary>
        public string HtmlContent
        {
            get => (string)GetValue(HtmlContentProperty);
            set => SetValue(HtmlContentProperty, value);
        }

        /// <summary>
        /// Pushes HTML content set from the host down to the editor, unless the change originated from JS.
        /// </summary>
        private static async void OnHtmlContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (FroalaRichTextEditor)d;
            // This guard stops an echo loop. When the change came from a JS content message, the
            // editor already holds this HTML, so pushing it back through setEditorHtml would do
            // redundant work.
            if (editor._isUpdatingFromJs)
            {
                return;
            }

            // A null new value is sent to JS as an empty document.
            string html = e.NewValue as string ?? string.Empty;
            await editor.SetHtmlInEditorAsync(html);
        }

        /// <summary>
        /// Gets or sets the editor mode.
        /// </summary>
        public EditorMode Mode
        {
            get => (EditorMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum number of visible characters allowed.
        /// </summary>
        public int MaxVisibleCharacters
        {
            get => (int)GetValue(MaxVisibleCharactersProperty);
            set => SetValue(MaxVisibleCharactersProperty, value);
        }

        /// <summary>
        /// Gets or sets the labels shown by the editor.
        /// </summary>
        public FroalaRichTextEditorLabels LabelOverrides
        {
            get => (FroalaRichTextEditorLabels)GetValue(LabelOverridesProperty);
            set => SetValue(LabelOverridesProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the expand button is shown in the editor toolbar.
        /// </summary>
        public bool IsExpandButtonVisible
        {
            get => (bool)GetValue(IsExpandButtonVisibleProperty);
            set => SetValue(IsExpandButtonVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets the validation error message.
        /// </summary>
        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        /// <summary>
        /// Gets or sets the visibility of the validation error line.
        /// </summary>
        public Visibility ErrorMessageVisibility
        {
            get => (Visibility)GetValue(ErrorMessageVisibilityProperty);
            set => SetValue(ErrorMessageVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum HTML length that the underlying field can store.
        /// </summary>
        public int DatabaseFieldCapacity
        {
            get => (int)GetValue(DatabaseFieldCapacityProperty);
            set => SetValue(DatabaseFieldCapacityProperty, value);
        }

        /// <summary>
        /// Gets or sets the display text of the hyperlink being edited.
        /// </summary>
        public string LinkDisplayText
        {
            get => (string)GetValue(LinkDisplayTextProperty);
            set => SetValue(LinkDisplayTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the URL of the hyperlink being edited.
        /// </summary>
        public string LinkUrl
        {
            get => (string)GetValue(LinkUrlProperty);
            set => SetValue(LinkUrlProperty, value);
        }

        /// <summary>
        /// Gets the label of the display text field in the hyperlink popup.
        /// </summary>
        public string HyperlinkDisplayTextLabel
        {
            // A null LabelOverrides falls back to the built-in English label.
            // InitializeFroalaEngineAsync has no such fallback and reads LabelOverrides directly.
            get => LabelOverrides?.HyperlinkPopupDisplayTextLabel ?? "Display Text";
        }

        /// <summary>
        /// Gets the label of the URL field in the hyperlink popup.
        /// </summary>
        public string HyperlinkUrlLabel
        {
            get => LabelOverrides?.HyperlinkPopupUrlLabel ?? "URL";
        }

        /// <summary>
        /// Gets the label of the apply button in the hyperlink popup.
        /// </summary>
        public string HyperlinkApplyLabel
        {
            get => LabelOverrides?.HyperlinkPopupApplyLabel ?? "Apply";
        }

        // --- Unique Identifier for Logging and Debugging ---
        /// <summary>
        /// Gets a globally unique identifier for this editor instance, used for log filtering and debugging.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        // --- State Tracking ---
        private bool _isWebViewInitialized;
        private bool _isInitializing;
        private bool _isUpdatingFromJs;
        private int _currentVisibleCharacters;
        private readonly IWebView2Service _webView2Service;

        // --- Event Delegates ---
        /// <summary>
        /// Occurs when the user clicks the expand toggle button inside the WebView2 host, requesting the shell to maximize or resize the editor panel.
        /// </summary>
        public event EventHandler? ExpandRequested;

        /// <summary>
        /// Occurs whenever the rich-text content within the Froala WebView2 host is modified by the user.
        /// </summary>
        public event EventHandler<string>? ContentChanged;

        /// <summary>
        /// Occurs when an informational, warning, or error operational event passes through this Froala editor.
        /// </summary>
        public event EventHandler<FroalaTelemetryEventArgs>? TelemetryReceived;

        /// <summary>
        /// Occurs when the embedded WebView2 component execution, editor destruction, and resources are safely disposed of.
        /// </summary>
        public event EventHandler? CleanupCompleted;

        /// <summary>
        /// Initializes a new instance of the <see cref="FroalaRichTextEditor"/> class.
        /// Wires control lifecycle events and resolves the WebView2 service.
        /// </summary>
        public FroalaRichTextEditor()
        {
            InitializeComponent();
            Loaded += FroalaRichTextEditor_Loaded;
            _webView2Service = CommonServiceLocator.ServiceLocator.Current.GetInstance<IWebView2Service>();

            EditLinkFlyout.Closed += EditLinkFlyout_Closed;
        }

        /// <summary>
        /// Asynchronously resets the active state of the insertLink toolbar button once the hyperlink flyout closes.
        /// </summary>
        /// <param name="sender">The source Flyout instance.</param>
        /// <param name="e">Event arguments.</param>
        private async void EditLinkFlyout_Closed(object sender, object e)
        {
            // Closed can fire after the WebView2 is closed. The null check skips the script in
            // that case.
            if (EditorWebView?.CoreWebView2 != null)
            {
                // Reset the insertLink button's active state via JS.
                await EditorWebView.ExecuteScriptAsync("setToolbarButtonActive('insertLink', false);");
            }
        }

        // --- XAML Event Loaded Handling ---
        private async void FroalaRichTextEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded adds another subscription. The only removal is in the SHUTDOWN branch.
            if (MyVMBase != null)
            {
                MyVMBase.CustomValidationInvoked += FroalaRichTextEditor_CustomValidationInvoked;
            }

            // Nothing to do when the WebView2 is already initialized
            if (_isWebViewInitialized && EditorWebView.CoreWebView2 != null)
            {
                return;
            }

            // An initialization is already in progress
            if (_isInitializing)
            {
                return;
            }

            _isInitializing = true;
            try
            {
                await BeginEditorInitializationAsync();
            }
            finally
            {
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Handles the custom validation event raised by the ViewModel.
        /// Evaluates the visible character limit and the field capacity,
        /// updates the bound error message and its visibility, and records any error on the ViewModel.
        /// </summary>
        private void FroalaRichTextEditor_CustomValidationInvoked(object? sender, EventArgs e)
        {
            if (_isWebViewInitialized && MyVMBase != null)
            {
                if (EditorWebView?.CoreWebView2 != null)
                {
                    ErrorMessageVisibility = Visibility.Collapsed;
                    ErrorMessage = string.Empty;

                    // _currentVisibleCharacters comes from the last JSON content message and stays
                    // 0 until one arrives. The visible-character rule therefore passes before the
                    // first edit.
                    if (MaxVisibleCharacters < _currentVisibleCharacters)
                    {
                        ErrorMessage = LabelOverrides.TooManyCharactersErrorMessage;
                    }
                    else if (HtmlContent.Length > DatabaseFieldCapacity)
                    {
                        ErrorMessage = LabelOverrides.FieldCapacityExceededErrorMessage;
                    }

                    // The JS error state is set fire-and-forget, so validation returns without
                    // waiting for the script.
                    if (string.IsNullOrEmpty(ErrorMessage))
                    {
                        ErrorMessageVisibility = Visibility.Collapsed;
                        _ = EditorWebView.ExecuteScriptAsync("setEditorErrorState(false);");
                    }
                    else
                    {
                        // Each failing validation run appends the message again. Clearing
                        // RecordErrors is up to the ViewModel.
                        MyVMBase.RecordErrors.Add(ErrorMessage);

                        // Turn the visibility into visible in response to the error existing
                        ErrorMessageVisibility = Visibility.Visible;

                        _ = EditorWebView.ExecuteScriptAsync("setEditorErrorState(true);");
                    }
                }
            }
        }

        /// <summary>
        /// Initiates a safe shutdown of the embedded WebView2.
        /// </summary>
        public async Task CleanupAsync()
        {
            Loaded -= FroalaRichTextEditor_Loaded;
            EditLinkFlyout.Closed -= EditLinkFlyout_Closed;

            try
            {
                if (_isWebViewInitialized && EditorWebView?.CoreWebView2 != null)
                {
                    // Prevent Froala from trying to re-init during page unload
                    _isWebViewInitialized = false;

                    RaiseTelemetry(FroalaTelemetryLogLevel.Info, "CleanupAsync: Initiating Froala JS editor shutdown.");

                    // Tell the JS side to shut down its building blocks, detach listeners, and send back a "SHUTDOWN" call when done
                    await EditorWebView.ExecuteScriptAsync("shutDown();");

                    RaiseTelemetry(FroalaTelemetryLogLevel.Info, "CleanupAsync: Froala JS editor shutdown initiated.");
                }
            }
            catch (Exception ex)
            {
                RaiseTelemetry(ex, "CleanupAsync");
            }
        }

        /// <summary>
        /// Orchestrates the asynchronous initialization of the WebView2 runtime environment, waits for the shared
        /// control warm-up when available, sets up the host mapping, and navigates the view to the editor page.
        /// </summary>
        private async Task BeginEditorInitializationAsync()
        {
            try
            {
                // 1. Get shared environment singleton
                var environment = await _webView2Service.GetEnvironmentAsync();

                // Wait for the control warm-up when the Froala service provides it
                if (_webView2Service is FroalaWebView2Service fService)
                {
                    // The warm-up wait only applies when the resolved service is a
                    // FroalaWebView2Service. Other implementations go straight to
                    // EnsureCoreWebView2Async.
                    await fService.ControlWarmedUpTask;
                }

                // 2. Ensure CoreWebView2 is initialized on our XAML control.
                await EditorWebView.EnsureCoreWebView2Async(environment);

                // A null CoreWebView2 here throws into the catch below, so initialization stops
                // and is reported as telemetry rather than crashing the Loaded handler.
                ArgumentNullException.ThrowIfNull(EditorWebView.CoreWebView2);

                // Disable dev tools
                EditorWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;

                // Intercept external or blocked navigation requests (e.g., blank links)
                EditorWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

                // 3. Map virtual host name to our local Assets directory
                string localizedAssetFolder = !string.IsNullOrWhiteSpace(AssetsFolder) ? Path.Combine(AppContext.BaseDirectory, "Assets", AssetsFolder) : Path.Combine(AppContext.BaseDirectory, "Assets");
                // Pages and scripts are served from this host over https. The page URLs below must
                // use the same host name.
                EditorWebView.CoreWebView2.SetVirtualHostNameToFolderMapping("appassets.test", localizedAssetFolder, CoreWebView2HostResourceAccessKind.Allow);

                // 4. Subscribe to messages before navigating
                EditorWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

                // 5. Navigate to editor page
                RaiseTelemetry(FroalaTelemetryLogLevel.Info, "BeginEditorInitializationAsync: Navigating to host HTML page");

                // Mode is read only here, when navigating. Changing Mode after initialization does
                // not reload the page, although the RESIZE and SCROLL_PARENT handling reads the
                // current value.
                string targetUrl = Mode == EditorMode.ViewOnly
                    ? "https://appassets.test/index-view.html"
                    : "https://appassets.test/index-edit.html";

                EditorWebView.CoreWebView2.Navigate(targetUrl);
            }
            catch (Exception ex)
            {
                RaiseTelemetry(ex, "BeginEditorInitializationAsync");
            }
        }

        /// <summary>
        /// Intercepts navigation attempts (such as external blank links) and opens them in the user's default browser.
        /// </summary>
        /// <param name="sender">The source CoreWebView2 instance.</param>
        /// <param name="args">The arguments containing the target URI.</param>
        /// <remarks>
        /// Sets <see cref="CoreWebView2NewWindowRequestedEventArgs.Handled"/> to <c>true</c> to suppress the default
        /// Microsoft sample browser window (which lacks navigation controls), and launches the target in the OS default browser.
        /// </remarks>
        private void CoreWebView2_NewWindowRequested(CoreWebView2 sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            // Mark as handled to prevent the custom Microsoft "Browser Window" (the sample browser without navigation buttons)
            args.Handled = true;

            // Access args.Uri inline to prevent awaiting a method call after accessing ref-like args
            if (Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri) && IsBrowserLinkScheme(uri))
            {
                // Launch the external link in the user's default web browser
                Process.Start(new ProcessStartInfo
                {
                    FileName = uri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
        }

        /// <summary>
        /// Synchronizes the editor's content from the parent ViewModel to the embedded WebView2 control.
        /// </summary>
        /// <param name="html">The raw HTML string to render within the editor.</param>
        private async Task SetHtmlInEditorAsync(string html)
        {
            // Until READY arrives, pushes are dropped. InitializeFroalaEngineAsync later sends the
            // current HtmlContent, so no value is lost as long as HtmlContent is up to date.
            if (_isWebViewInitialized)
            {
                // Encode for inline JS string injection (no triple-quote interpolation)
                string cleanContent = JavaScriptEncoder.Default.Encode(html ?? string.Empty);

                await EditorWebView.ExecuteScriptAsync($"setEditorHtml('{cleanContent}');");
            }
        }

        /// <summary>
        /// Invokes the asynchronous Froala editor initialization script in the embedded WebView2 using the control's properties,
        /// and synchronizes the current HTML content if available.
        /// </summary>
        private async Task InitializeFroalaEngineAsync()
        {
            try
            {
                // Every string passed to initDesktopEditor is wrapped in single quotes in the
                // script. Each one must go through the encoder for the same reason as the content.
                string encodedContent = JavaScriptEncoder.Default.Encode(HtmlContent);
                string modeName = Mode.ToString();
                int max = MaxVisibleCharacters;
                bool hasExpand = IsExpandButtonVisible;
                bool hasTooltips = LabelOverrides.AppendShortcutsToTooltips;

                var encodedCharCountLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.CharacterCountLabel);
                var encodedEditHyperlinkMenuLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.HyperlinkMenuEditLinkLabel);
                var encodedRemoveHyperlinkMenuLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.HyperlinkMenuRemoveLinkLabel);
                var encodedOpenInBrowserHyperlinkMenuLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.HyperlinkMenuOpenInBrowserLabel);
                var encodedHyperlinkPopupDisplayTextLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.HyperlinkPopupDisplayTextLabel);
                var encodedHyperlinkPopupUrlLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.HyperlinkPopupUrlLabel);
                var encodedHyperlinkPopupApplyLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.HyperlinkPopupApplyLabel);

                var encodedFroalaTooltipBoldLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.BoldTooltipLabel);
                var encodedFroalaTooltipItalicLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.ItalicTooltipLabel);
                var encodedFroalaTooltipUnderlineLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.UnderlineTooltipLabel);
                var encodedFroalaTooltipUnorderedListLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.UnorderedListTooltipLabel);
                var encodedFroalaTooltipOrderedListLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.OrderedListTooltipLabel);
                var encodedFroalaTooltipIndentLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.IndentTooltipLabel);
                var encodedFroalaTooltipOutdentLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.OutdentTooltipLabel);
                var encodedFroalaTooltipInsertLinkLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.HyperlinkTooltipLabel);
                var encodedFroalaTooltipExpandLabel = JavaScriptEncoder.Default.Encode(LabelOverrides.ExpandedViewTooltipLabel);

                // The argument order must match initDesktopEditor's parameter list exactly,
                // because the values are positional. Booleans are lower-cased to form valid JS
                // literals.
                await EditorWebView.ExecuteScriptAsync(
                    $"initDesktopEditor('#editor', '{encodedContent}', '{modeName}', {max}, {hasExpand.ToString().ToLower()}, {hasTooltips.ToString().ToLower()}, " +
                    $"'{encodedCharCountLabel}', '{encodedEditHyperlinkMenuLabel}', '{encodedRemoveHyperlinkMenuLabel}', '{encodedOpenInBrowserHyperlinkMenuLabel}', " +
                    $"'{encodedHyperlinkPopupDisplayTextLabel}', '{encodedHyperlinkPopupUrlLabel}', '{encodedHyperlinkPopupApplyLabel}', '{encodedFroalaTooltipBoldLabel}', '{encodedFroalaTooltipItalicLabel}', '{encodedFroalaTooltipUnderlineLabel}', " +
                    $"'{encodedFroalaTooltipUnorderedListLabel}', '{encodedFroalaTooltipOrderedListLabel}', '{encodedFroalaTooltipIndentLabel}', '{encodedFroalaTooltipOutdentLabel}', '{encodedFroalaTooltipInsertLinkLabel}', '{encodedFroalaTooltipExpandLabel}');"
                );

                RaiseTelemetry(FroalaTelemetryLogLevel.Info, "ExecuteScriptAsync(initDesktopEditor) invocation completed");

                // Push the current content down to JS
                if (!string.IsNullOrEmpty(HtmlContent))
                {
                    await SetHtmlInEditorAsync(HtmlContent);
                }
            }
            catch (Exception ex)
            {
                RaiseTelemetry(ex, "InitializeFroalaEngineAsync");
            }
        }

        /// <summary>
        /// Handles incoming string messages from Froala.js running within the WebView2 window.
        /// Handles the readiness handshake, updates the character count and content, and
        /// scales the control height to match the document content size in view-only mode.
        /// </summary>
        private async void CoreWebView2_WebMessageReceived(CoreWebView2 sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            try
            {
                // A message that is not a string yields null or empty and is ignored.
                string? message = args.TryGetWebMessageAsString();

                if (string.IsNullOrEmpty(message))
                {
                    return;
                }

                if (message == "READY")
                {
                    // This is set before calling init because InitializeFroalaEngineAsync ends
                    // with SetHtmlInEditorAsync, which does nothing while the flag is false.
                    _isWebViewInitialized = true;

                    RaiseTelemetry(FroalaTelemetryLogLevel.Info, "READY handshake received from JS. Invoking initDesktopEditor()...");

                    await InitializeFroalaEngineAsync();
                }
                else if (message == "INITIALIZED")
                {
                    EditorWebView.Visibility = Visibility.Visible;
                }
                else if (message == "ACTION:EXPAND")
                {
                    ExpandRequested?.Invoke(this, EventArgs.Empty);
                }
                else if (message.Contains("EDIT_LINK"))
                {
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // The null-forgiving operator hides a literal "null" message. It would fail on
                    // the next line with a NullReferenceException, which the outer catch reports
                    // as telemetry.
                    var payload = JsonSerializer.Deserialize<EditLinkPayload>(message, options)!;

                    // Update the flyout's bound values
                    LinkUrl = payload.Url ?? string.Empty;
                    LinkDisplayText = payload.Text ?? string.Empty;

                    // Enqueue layout resolution on native Microsoft.UI.Dispatching pipeline
                    this.EditorWebView.DispatcherQueue.TryEnqueue(() =>
                    {
                        FlyoutShowOptions? flyoutArgs = null;

                        // A missing rect or a Bottom of zero or less skips positioning. The flyout
                        // then opens at its default placement on EditorRootGrid.
                        if (payload.Rect != null && payload.Rect.Bottom > 0)
                        {
                            double flyoutWidth = 320d;
                            double flyoutEstimatedHeight = 220d;

                            // The rect arrives in WebView2 coordinates, but the clipping checks
                            // need window coordinates. The WebView2's own origin is therefore
                            // added before comparing against the root content size.
                            var webViewOrigin = EditorWebView.TransformToVisual(XamlRoot.Content).TransformPoint(new Windows.Foundation.Point(0, 0));

                            double absLeft = webViewOrigin.X + payload.Rect.Left;
                            double absBottom = webViewOrigin.Y + payload.Rect.Bottom;

                            double canvasWidth = XamlRoot.Content.ActualSize.X;
                            double canvasHeight = XamlRoot.Content.ActualSize.Y;

                            // targetX stays relative to the WebView2 because ShowAt positions it
                            // against EditorWebView. Only the clipping test uses absolute values.
                            double targetX = payload.Rect.Left;

                            // Anti-Clipping logic (Right overflow)
                            if (absLeft + flyoutWidth > canvasWidth)
                            {
                                // Example: origin X 100, Left 500, canvas 800. Then absLeft + 320
                                // = 920 > 800, so targetX = max(8, 800 - 320 - 8) - 100 = 372.
                                // That puts the flyout's right edge 8 px inside the window.
                                targetX = Math.Max(8d, canvasWidth - flyoutWidth - 8d) - webViewOrigin.X;
                            }

                            // Below (Inline)
                            if (absBottom + flyoutEstimatedHeight <= canvasHeight)
                            {
                                flyoutArgs = new FlyoutShowOptions
                                {
                                    Position = new Windows.Foundation.Point(targetX, payload.Rect.Bottom + 4),
                                    Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedLeft
                                };
                            }
                            else
                            {
                                flyoutArgs = new FlyoutShowOptions
                                {
                                    Position = new Windows.Foundation.Point(targetX, payload.Rect.Top - 4),
                                    Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.TopEdgeAlignedLeft
                                };
                            }
                        }

                        if (flyoutArgs != null)
                        {
                            EditLinkFlyout.ShowAt(EditorWebView, flyoutArgs);
                        }
                        else
                        {
                            EditLinkFlyout.ShowAt(EditorRootGrid);
                        }
                    });
                }
                else if (message.StartsWith("OPEN_URL:"))
                {
                    // Everything after the prefix is the URL, with surrounding whitespace trimmed.
                    // An empty remainder fails TryCreate and is ignored.
                    string urlStr = message["OPEN_URL:".Length..].Trim();

                    if (Uri.TryCreate(urlStr, UriKind.Absolute, out Uri? uri) && IsBrowserLinkScheme(uri))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = uri.AbsoluteUri,
                            UseShellExecute = true
                        });
                    }
                }
                else if (message.StartsWith("JS_ERROR:"))
                {
                    RaiseTelemetry(FroalaTelemetryLogLevel.Error, $"CoreWebView2_WebMessageReceived: {message}");
                }
                else if (message.StartsWith("JS_WARNING:"))
                {
                    RaiseTelemetry(FroalaTelemetryLogLevel.Warning, $"CoreWebView2_WebMessageReceived: {message}");
                }
                else if (message.StartsWith("JS_INFO:"))
                {
                    RaiseTelemetry(FroalaTelemetryLogLevel.Info, $"CoreWebView2_WebMessageReceived: {message}");
                }
                else if (message.StartsWith("RESIZE:"))
                {
                    // Check the editor mode before resizing. Resizing while the editor is in EditWrite can cause layout problems because it is technically
                    // an infinite resize loop. Resizing only in ViewOnly mode prevents the infinite resize loop. The scroll bar for EditWrite is provied by
                    // the Froala editor when the content overflows.
                    if (Mode == EditorMode.ViewOnly)
                    {
                        var heightText = message["RESIZE:".Length..].Trim();
                        // Invariant culture keeps "1234.5" parsing the same on any locale. Zero,
                        // negative or unparsable heights are ignored.
                        if (double.TryParse(heightText, NumberStyles.Any, CultureInfo.InvariantCulture, out double contentHeight) && contentHeight > 0)
                        {
                            // Cap height to prevent excessive container height, ensuring internal scrolling
                            const double MaxViewOnlyHeight = 3000d;
                            var webView = EditorWebView;

                            // Example: a 4200 px document pins both heights to 3000 and turns on
                            // inner scrolling. A 900 px document sets both heights to 900 and
                            // hides the inner scrollbar.
                            if (contentHeight > MaxViewOnlyHeight)
                            {
                                // Pin layout height via WinUI 3 container coordinate values
                                this.Height = MaxViewOnlyHeight;
                                if (webView != null)
                                {
                                    webView.Height = MaxViewOnlyHeight;

                                    // Instruct the browser document to enable internal overflow
                                    try
                                    {
                                        await webView.ExecuteScriptAsync("document.documentElement.style.overflowY = 'auto'; document.body.style.overflowY = 'auto';");

                                        RaiseTelemetry(FroalaTelemetryLogLevel.Warning, $"[ViewOnly] Document height ({contentHeight}px) exceeds safe ceiling ({MaxViewOnlyHeight}px). Capped native height and enabled internal scrolling.");
                                    }
                                    catch (Exception ex)
                                    {
                                        RaiseTelemetry(ex, "CoreWebView2_WebMessageReceived: Overflow script execution skipped.");
                                    }
                                }
                            }
                            else
                            {
                                // Apply height to both the control and the WebView2 control
                                this.Height = contentHeight;
                                if (webView != null)
                                {
                                    webView.Height = contentHeight;

                                    // Instruct the browser document to disable internal overflow
                                    try
                                    {
                                        await webView.ExecuteScriptAsync("document.documentElement.style.overflowY = 'hidden'; document.body.style.overflowY = 'hidden';");
                                    }
                                    catch (Exception ex)
                                    {
                                        RaiseTelemetry(ex, "CoreWebView2_WebMessageReceived: Overflow script execution skipped.");
                                    }
                                }
                            }
                        }
                    }
                }
                else if (message.StartsWith("SCROLL_PARENT:"))
                {
                    // Check the editor mode because we only use this scrll method when the editor is view only
                    if (Mode == EditorMode.ViewOnly)
                    {
                        // Positive deltas scroll down and negative deltas scroll up. The value is
                        // used as sent, with no scaling.
                        string deltaYText = message["SCROLL_PARENT:".Length..].Trim();

                        // Scroll the parent container by the wheel scrolled delta
                        if (double.TryParse(deltaYText, NumberStyles.Any, CultureInfo.InvariantCulture, out double deltaY))
                        {
                            ScrollParentContainer(deltaY);
                        }
                    }
                }
                else if (message == "SHUTDOWN")
                {
                    RaiseTelemetry(FroalaTelemetryLogLevel.Info, "CoreWebView2_WebMessageReceived: Froala JS editor was shut down successfully. Shutting down WebView2 instance...");

                    // This undoes the subscription made in Loaded.
                    if (MyVMBase != null)
                    {
                        MyVMBase.CustomValidationInvoked -= FroalaRichTextEditor_CustomValidationInvoked;
                    }

                    // Having finished shutting down the Froala editor in JS, shut down the entire WebView2 instance
                    if (EditorWebView?.CoreWebView2 != null)
                    {
                        // Handlers are detached before Stop and Close so no further messages or
                        // new-window requests reach this instance.
                        EditorWebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                        EditorWebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                        EditorWebView.CoreWebView2.Stop();
                        EditorWebView.Close();
                    }

                    RaiseTelemetry(FroalaTelemetryLogLevel.Info, "CoreWebView2_WebMessageReceived: FroalaRichTextEditor shutdown complete");
                    CleanupCompleted?.Invoke(this, EventArgs.Empty);
                }
                else if (message.StartsWith("{") && message.EndsWith("}"))
                {
                    // We can assume it's a payload from Froala, as we check for "INITIALIZED" and "SHUTDOWN" earlier
                    var payload = JsonSerializer.Deserialize<EditorContentPayload>(message);
                    ArgumentNullException.ThrowIfNull(payload, nameof(payload));

                    _currentVisibleCharacters = payload.CharacterCount;

                    // The flag is set only around this assignment. SetValue runs
                    // OnHtmlContentChanged synchronously, so the handler sees it as true and skips
                    // the push back to JS. The callback does not run when the new string equals
                    // the current value.
                    _isUpdatingFromJs = true;
                    // Setting this updates any binding on HtmlContent without pushing the content back to JS
                    this.HtmlContent = payload.HtmlContent;
                    _isUpdatingFromJs = false;

                    // Notify custom event listeners
                    ContentChanged?.Invoke(this, payload.HtmlContent);

                    // Check for Easter eggs in editor content
                    CheckForQaEasterEgg(payload.HtmlContent);
                }
                else
                {
                    // Unrecognized messages are turned into an exception so they surface through
                    // the catch below as error telemetry instead of being ignored silently.
                    throw new InvalidDataException($"Unexpected message: {message}");
                }
            }
            catch (Exception ex)
            {
                RaiseTelemetry(ex, "CoreWebView2_WebMessageReceived");
            }
        }

        /// <summary>
        /// Determines whether the URI uses a web or mail link scheme that may be handed to the default browser.
        /// </summary>
        private static bool IsBrowserLinkScheme(Uri uri)
        {
            // Only http, https and mailto are handed to the shell. Uri.Scheme is lower-case, so
            // plain equality is enough.
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// Checks if the provided rich text HTML content contains an activation keyword and raises an error-level telemetry event.
        /// </summary>
        /// <param name="htmlContent">The raw HTML string content to check.</param>
        private void CheckForQaEasterEgg(string htmlContent)
        {
            // The match ignores case and is reported as an error-level event only. The content
            // itself is not changed.
            if (!string.IsNullOrEmpty(htmlContent) && htmlContent.Contains("supercalifragilisticexpialidocious", StringComparison.OrdinalIgnoreCase))
            {
                RaiseTelemetry(FroalaTelemetryLogLevel.Error, "Supercalifragilisticexpialidocious detected in Editor HTML payload!");
            }
        }

        /// <summary>
        /// Walks up the visual tree to find an ancestor <see cref="ScrollViewer"/> and scrolls it vertically by a specified pixel delta.
        /// </summary>
        /// <param name="deltaY">The vertical amount in pixels to scroll (positive scrolls down, negative scrolls up).</param>
        private void ScrollParentContainer(double deltaY)
        {
            DependencyObject? current = this;
            ScrollViewer? targetScrollViewer = null;

            while (current != null)
            {
                // The search starts at the parent, so the nearest enclosing ScrollViewer wins. If
                // there is none, the scroll request is ignored.
                current = VisualTreeHelper.GetParent(current);
                if (current is ScrollViewer scrollViewer)
                {
                    targetScrollViewer = scrollViewer;
                    break;
                }
            }

            if (targetScrollViewer != null)
            {
                double newVerticalOffset = targetScrollViewer.VerticalOffset + deltaY;

                // Scroll to the new offset with animation enabled
                targetScrollViewer.ChangeView(null, newVerticalOffset, null, false);
            }
        }

        /// <summary>
        /// Creates telemetry event arguments with the local timestamp
        /// and raises the <see cref="TelemetryReceived"/> event for host listeners.
        /// </summary>
        private void RaiseTelemetry(FroalaTelemetryLogLevel level, string message)
        {
            // Timestamps use local time, not UTC.
            var eventArgs = new FroalaTelemetryEventArgs(level, message, DateTime.Now);
            TelemetryReceived?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises a telemetry event describing an unexpected, unrecoverable internal exception.
        /// </summary>
        /// <param name="exception">The exception instance thrown during execution.</param>
        /// <param name="context">The name of the method or operation where the exception occurred.</param>
        private void RaiseTelemetry(Exception exception, string context)
        {
            RaiseTelemetry(FroalaTelemetryLogLevel.Error, $"Caught a {exception.GetType().Name} in {context}: {exception.Message}");
        }

        /// <summary>
        /// Returns a human-readable string description of the current editor instance, including its unique ID and key display configurations.
        /// </summary>
        /// <returns>A formatted string detailing the editor's ID, display mode, character limit, and content byte size.</returns>
        public override string ToString()
        {
            return $"{nameof(FroalaRichTextEditor)}: ID: {Id} Mode: {Mode} MaxVisibleCharacters: {MaxVisibleCharacters} HtmlContent: {HtmlContent.Length} bytes";
        }

        /// <summary>
        /// Inserts or replaces an active hyperlink inside the editor body using the popup flyout inputs,
        /// and clears the link properties for future usage.
        /// </summary>
        private async void InsertLinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding raises Closed, whose handler resets the insertLink toolbar button. The script
            // below then inserts the link.
            EditLinkFlyout.Hide();

            if (EditorWebView?.CoreWebView2 != null)
            {
                string encodedUrl = JavaScriptEncoder.Default.Encode(LinkUrl ?? string.Empty);
                string encodedDisplay = JavaScriptEncoder.Default.Encode(LinkDisplayText ?? string.Empty);

                // URL and text are encoded for the same single-quoted literal reason as
                // setEditorHtml.
                await EditorWebView.ExecuteScriptAsync($"insertLinkFromNative('{encodedUrl}', '{encodedDisplay}');");

                // Clean out inputs for future use
                LinkUrl = string.Empty;
                LinkDisplayText = string.Empty;
            }
        }

        /// <summary>
        /// Payload structure deserialized from the Froala.js JS Interop JSON message.
        /// </summary>
        private class EditorContentPayload
        {
            public string HtmlContent { get; set; } = string.Empty;
            public int CharacterCount { get; set; }
        }

        /// <summary>
        /// Payload structure for the EDIT_LINK bridge message containing link attributes and bounding rectangle.
        /// </summary>
        private class EditLinkPayload
        {
            [JsonPropertyName("action")]
            public string Action { get; set; } = string.Empty;

            [JsonPropertyName("url")]
            public string Url { get; set; } = string.Empty;

            [JsonPropertyName("text")]
            public string Text { get; set; } = string.Empty;

            [JsonPropertyName("rect")]
            public BoundingRect? Rect { get; set; }
        }

        /// <summary>
        /// Represents a spatial bounding rectangle of an element inside a DOM document.
        /// </summary>
        private class BoundingRect
        {
            [JsonPropertyName("left")]
            public double Left { get; set; }

            [JsonPropertyName("top")]
            public double Top { get; set; }

            [JsonPropertyName("bottom")]
            public double Bottom { get; set; }

            [JsonPropertyName("height")]
            public double Height { get; set; }
        }
    }
}
