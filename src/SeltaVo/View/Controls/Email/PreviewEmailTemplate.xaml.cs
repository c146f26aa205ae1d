/*
 * Code-behind for an email preview control. The constructor binds the preview view model, hands it
 * the BCC text box and the WebView2, and subscribes to SendEnabled so the send buttons are
 * restyled on the UI thread. On Loaded, the WebView2 is created with an environment from
 * IWebView2Helper when needed. Its CoreWebView2Initialized handler then wires the view model's
 * handlers, settings, a local folder mapping and an injected script before calling UpdateHtml. The
 * add-documents popup connects its view model's AttachEventHandler to AttachFragment and detaches
 * it once the popup closes, and Unloaded disposes the SendEnabled subscription.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views.Features;
using Microsoft.Web.WebView2.Core;
using ReactiveUI;
using MelneDor.Common.Applications.Interfaces;
using WinUIEx;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace SeltaVo.View.Controls.Email
{
	public sealed partial class PreviewEmailTemplate : UserControl
	{		
		public Thickness OuterBorderThickness
		{
			// Write-only property; the value goes straight to the root grid's border.
			set => this.RootGrid.BorderThickness = value;
		}
		
		/// <summary>
		/// Both script names are joined into the document-created script so that calls to the
		/// second name are forwarded to the first.
		/// </summary>
		private const string WEBVIEW2_POSTMESSAGE_FUNCTION_NAME = "window.chrome.webview.postMessage";
		private const string WEBVIEW_POSTMESSAGE_FUNCTION_NAME = "window.external.notify";

		/// <summary>
		/// Held so that UserControl_Unloaded can end the SendEnabled subscription.
		/// </summary>
		private IDisposable _sendEnabledChangedDisposable;
		/// <summary>
		/// Refers to the popup from the latest addDocumentsButton_Click; AttachFragment reads its
		/// Child and closes it.
		/// </summary>
		private Popup _popup;
		
		public PreviewEmailTemplate(ViewModel.Email.VMPreviewEmail vm)
		{
			InitializeComponent();
			
			DataContext = vm;
			
			vm.LoadEmailAlerts();
			
			vm.BccTextBox                     =  BccEntryTextBox;
			
			// When the template error is shown, the view model never gets the WebView2, and
			// UserControl_Loaded skips creating the core as well.
			if (!vm.IsTemplateErrorVisible)
			{
				Webviewer.CoreWebView2Initialized += WebviewerOnCoreWebView2Initialized;
				vm.Webviewer = Webviewer;
			}
			
			// ObserveOn moves each value to the UI thread, because OnSendEnabledChange sets button
			// properties.
			_sendEnabledChangedDisposable = vm.WhenAnyValue(x => x.SendEnabled)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(isSendEnabled =>  this.OnSendEnabledChange(isSendEnabled));
		}
		
		private void OnSendEnabledChange(bool isSendEnabled)
		{
			// When sending is disabled, both buttons get the theme's disabled accent brush; the
			// 'as' cast leaves a null background if that resource is not a SolidColorBrush.
			if (!isSendEnabled)
			{
				sendNowToggleButton.Background = null;
				sendNowToggleButton.Background = Application.Current.Resources["AccentFillColorDisabledBrush"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
				scheduleSendToggleButton.Background = null;
				scheduleSendToggleButton.Background = Application.Current.Resources["AccentFillColorDisabledBrush"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
			}
			else
			{
				// When sending is enabled, both toggles are checked and forced into the "Checked"
				// visual state without transitions.
				sendNowToggleButton.IsChecked = true;
				scheduleSendToggleButton.IsChecked = true;
				VisualStateManager.GoToState(sendNowToggleButton, "Checked", false);
				VisualStateManager.GoToState(scheduleSendToggleButton, "Checked", false);
			}
		}
		
		private async void WebviewerOnCoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
		{
			// this should be the only way an instance of PreviewEmailTemplate is created, but if not
			//  ignore the entire method.
			if (this.DataContext == null)
				return;

			var vm = (ViewModel.Email.VMPreviewEmail)this.DataContext;
			
			// Setup runs only when the core exists and initialization reported no exception;
			// otherwise UpdateHtml is never called from here.
			if (vm?.Webviewer?.CoreWebView2 != null && args.Exception == null)
			{ 
				// A "*" filter over all resource contexts matches every request the page makes.
				vm.Webviewer.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);	
				vm.Webviewer.CoreWebView2.WebMessageReceived += vm.Webviewer_ScriptNotify;
				vm.Webviewer.CoreWebView2.NavigationStarting += vm.WebView_NavigationStarting;
				vm.Webviewer.CoreWebView2.NavigationCompleted += vm.Webviewer_NavigationCompleted;
				vm.Webviewer.CoreWebView2.NewWindowRequested += vm.Webviewer_NewWindowRequested;
				vm.Webviewer.GotFocus                        += vm.Webviewer_GotFocus;
				vm.Webviewer.LostFocus                       += vm.Webviewer_LostFocus;
				
				// Dev tools, scripts and web messages stay on, while the default context menu,
				// error page, status bar and zoom controls are off.
				vm.Webviewer.CoreWebView2.Settings.AreDevToolsEnabled = true;
				vm.Webviewer.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
				vm.Webviewer.CoreWebView2.Settings.IsScriptEnabled  = true;
				vm.Webviewer.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
				vm.Webviewer.CoreWebView2.Settings.IsWebMessageEnabled = true;
				vm.Webviewer.CoreWebView2.Settings.IsStatusBarEnabled = false;
				vm.Webviewer.CoreWebView2.Settings.IsZoomControlEnabled = false;						
				
				vm.Webviewer.CoreWebView2.Profile.PreferredColorScheme = CoreWebView2PreferredColorScheme.Light;
				vm.Webviewer.DefaultBackgroundColor = Windows.UI.Color.FromArgb(255, 255, 255, 255);
				
				//map a virtual host name to the application folder so the webview
				// resolves those resources from the local disk.
				var homeFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				// URLs whose host is "HomeFolder" are served from the directory of the executing
				// assembly.
				vm.Webviewer.CoreWebView2.SetVirtualHostNameToFolderMapping("HomeFolder", homeFolder, CoreWebView2HostResourceAccessKind.Allow);				
				
				// Ensure window.external.notify is available (WebView2-only override)
				await vm.Webviewer.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("eval(\"" + WEBVIEW_POSTMESSAGE_FUNCTION_NAME + " = function(request) { " + WEBVIEW2_POSTMESSAGE_FUNCTION_NAME + "(request); };\")");
				
				// The HTML is loaded only after the script registration is awaited, so the notify
				// alias exists in the documents it creates.
				vm.UpdateHtml();
			}
		}

		#region PictureChip
		
		private void BccEntryTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{				
			// The text box origin is mapped into panel coordinates, and the view scrolls so that
			// its right edge plus 20 px meets the viewer's right edge. For example, X=300, viewer
			// 200 and box 50 give an offset of 170, showing 170–370.
			var point = BccEntryTextBox.TransformToVisual(BccItemsPanel).TransformPoint(new Windows.Foundation.Point(0, 0));
			BccScrollviewer.ChangeView(point.X - BccScrollviewer.ActualWidth + BccEntryTextBox.ActualWidth + 20, null, null, false);
		}
		
		private void BccItemsPanel_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
		{
			// Leaving the tap unhandled lets it keep routing while focus moves to the entry box.
			e.Handled                           = false;
			BccEntryTextBox.Focus(FocusState.Programmatic);
		}
		
		private async void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			var vm = (ViewModel.Email.VMPreviewEmail)this.DataContext;
			if (vm != null) {
				// Limit the ComboBox width to the width of the ContentControl hosting it
				if (vm.SubjectStyle == ViewModel.Email.SubjectStyle.PickList)
				{
					// The width is read at load time, so later resizes do not update the ComboBox
					// limit.
					double contentControlMinWidth = SubjectContentControl.ActualWidth;
					var combobox = SubjectContentControl.ContentTemplateRoot as ComboBox;
					if (combobox is not null) { 
						combobox.MaxWidth = contentControlMinWidth;
					}			
				}

				// EnsureCoreWebView2Async raises CoreWebView2Initialized, which runs the handler
				// that the constructor registered.
				if (!vm.IsTemplateErrorVisible && Webviewer.CoreWebView2 == null )
				{
					var webview2Helper = CommonServiceLocator.ServiceLocator.Current.GetInstance<IWebView2Helper>();
					
					var env = await webview2Helper.GetUserDataFolderAgnosticEnvironment();
					// Ensure WebView2 is initialized with user-data-folder-agnostic environment
					await Webviewer.EnsureCoreWebView2Async(env);
				}
				
				// after initialization has completed (if even required above), ensure the interactive
				// state of the send button has been applied
				
				// delay 50ms to give everything time to render
				await System.Threading.Tasks.Task.Delay(50);
				
				// After the 50 ms delay, the button styling is applied again from the current
				// SendEnabled value.
				OnSendEnabledChange(vm.SendEnabled);
			}
		}


		private void addDocumentsButton_Click(object sender, RoutedEventArgs e)
		{
			var vm = (ViewModel.Email.VMPreviewEmail)this.DataContext;

			var controlVM = vm.getNewVMAddFragments();

			// A null view model shows the limit message from the preview view model instead of
			// opening a popup.
			if (controlVM is null)
			{
				var errorBox = new TortenexMessageOK(vm.FragmentsLimitTitle, vm.FragmentsLimitError);
				errorBox.Show();
			}
			else
			{
				// Each click builds a new popup and overwrites _popup.
				this._popup = new Microsoft.UI.Xaml.Controls.Primitives.Popup();

				_popup.XamlRoot                = App.XamlRoot;
				_popup.IsLightDismissEnabled   = false;
				_popup.VerticalAlignment       = VerticalAlignment.Stretch;
				_popup.HorizontalAlignment     = HorizontalAlignment.Stretch;
				_popup.VerticalOffset          = 0f;
				_popup.HorizontalOffset        = 0f;
			
				// The popup content is sized to the full window bounds.
				double safeWidth = App.Window.Bounds.Width;
				double  safeHeight = App.Window.Bounds.Height;
			
				var control = new VAddDocumentView(controlVM, safeHeight, safeWidth, _popup);

				// Plain assignment replaces any earlier handler, and the Closed handler below
				// removes it again.
				controlVM.AttachEventHandler = AttachFragment;
			
				HandleAddDocumentPopupClosed(_popup, controlVM, control);
	
				_popup.Child = control;
				_popup.IsOpen = true;
				vm.ShowFragmentsOpen           = true;
			}
			
		}
		
		private void HandleAddDocumentPopupClosed(Popup popup, ViewModel.Email.VMAddFragments controlVM, VAddDocumentView control)
		{
			// The variable is declared first so that the lambda can refer to itself and
			// unsubscribe, which makes the handler run once.
			EventHandler<object> popupClosedHandler = null;
			popupClosedHandler = (s, args) =>
			{
				popup.Closed  -= popupClosedHandler;
				controlVM.AttachEventHandler -= this.AttachFragment;
			};

			popup.Closed += popupClosedHandler;
		}

		private async void AttachFragment(object sender, object e)
		{					
			var vm = (ViewModel.Email.VMPreviewEmail)this.DataContext;
			var emailAddFragmentView = this._popup.Child as VAddDocumentView;
			// The search result is applied only when the add-fragments view model reports no
			// error, but the popup is closed in both cases.
			if (string.IsNullOrEmpty((emailAddFragmentView.DataContext as ViewModel.Email.VMAddFragments)!.Error))
			{
				await vm.SearchCompleted(emailAddFragmentView);
			}
			
			// Closing the popup fires Closed, which detaches AttachFragment from the view model.
			this._popup.IsOpen = false;
		}

		private void ToggleSwitch_Toggled(object sender, RoutedEventArgs e)
		{
			((ViewModel.Email.VMPreviewEmail)this.DataContext).SwitchEditModeCommand.Execute(null);
		}

		private void scheduleMenuButton_Click(object sender, RoutedEventArgs e)
		{	
			((ViewModel.Email.VMPreviewEmail)this.DataContext).ScheduleCommmand.Execute(sendNowToggleButton);
		}
		
		private void cancelScheduledSendMenuItem_Click(object sender, RoutedEventArgs e)
		{
			((ViewModel.Email.VMPreviewEmail)this.DataContext).ScheduledTime = null;
		}

		#endregion
		
		#region Dispose

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Nulling the field makes a second Unloaded a no-op.
			if (_sendEnabledChangedDisposable != null)
			{
				_sendEnabledChangedDisposable.Dispose();
				_sendEnabledChangedDisposable = null;
			}
		}
		#endregion

		private void bccBorder_PointerEntered(object sender, PointerRoutedEventArgs e)
		{			
			if (sender is UIElement element)
			{
				// An I-beam cursor over the BCC area hints at text entry; PointerExited resets it
				// by passing null.
				element.ChangeCursor(InputSystemCursor.Create(InputSystemCursorShape.IBeam));
			}
		}

		private void bccBorder_PointerExited(object sender, PointerRoutedEventArgs e)
		{
			if (sender is UIElement element)
			{
				element.ChangeCursor(null);
			}
		}
	}
}
