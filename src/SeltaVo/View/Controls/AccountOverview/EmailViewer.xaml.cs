/*
 * Shows a sent email in a WebView2 by giving its template id, stored configuration JSON and
 * fragment list to a preview-mode VMPreviewEmail. The web view is wired up only when that JSON
 * parses, and HasProcessedEmail records whether it did. On load the control fills the window and
 * creates the WebView2 core. That raises the initialization handler, which turns off dev tools and
 * context menus, hooks the view model's message and navigation handlers, blocks new windows and
 * renders the HTML. On unload the handler is unhooked, the view model cleans up and the web view
 * reference is dropped.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using MelneDor.Common.Applications.Interfaces;
using Windows.Storage;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.Email;
using WinUIEx;

namespace SeltaVo.View.Controls.AccountOverview {
	public sealed partial class EmailViewer : UserControl {
		private VMPreviewEmail _vmPreviewEmail;
		public EmailViewer(MSentEmail email, VMActivityDetails vm) {
			this.InitializeComponent();
			HasProcessedEmail = false;
			this.DataContext = vm;
			_vmPreviewEmail = new VMPreviewEmail(null);
			_vmPreviewEmail.IsPreviewMode = true;
			_vmPreviewEmail.TemplateId = email.approved_email_template__v;

			JObject config = null;
			// Any parse exception is swallowed, and so is a missing value. config then stays null,
			// nothing is wired and HasProcessedEmail stays false.
			try {
				config = JObject.Parse(email.email_config_values__v);
			} catch {
			}

			if (config != null) {
				HasProcessedEmail = true;
				_vmPreviewEmail.ExistingConfig = config;

				if (!String.IsNullOrEmpty(email.email_fragments__v)) {
					// Empty entries are dropped before trimming, so "a, b,,c" gives a, b, c but a
					// whitespace-only entry becomes an empty id.
					string[] fragmentIds = email.email_fragments__v.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					List<string> presetIds = new List<string>();
					foreach (string id in fragmentIds) {
						presetIds.Add(id.Trim());
					}
					_vmPreviewEmail.PreSelectedFragmentIds = presetIds;
					_vmPreviewEmail.ProcessPreSelectedFragments();
				}

				emailWebView.CoreWebView2Initialized += EmailWebView_CoreWebView2Initialized;
				_vmPreviewEmail.Webviewer = emailWebView;
			}
		}

		public bool HasProcessedEmail { get; set; }

		private bool CanLaunchUrl(string url) {
			return false;
		}

		private void EmailWebView_CoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args) {
			// Nothing to set up when initialization failed or the popup was closed meanwhile.
			if (emailWebView?.CoreWebView2 == null) {
				return;
			}
			emailWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
			emailWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

			// Hooked before UpdateHtml so messages and navigations from the first render reach the
			// view model.
			_vmPreviewEmail.Webviewer.WebMessageReceived += _vmPreviewEmail.Webviewer_ScriptNotify;
			_vmPreviewEmail.Webviewer.NavigationStarting += _vmPreviewEmail.WebView_NavigationStarting;
			emailWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

			_vmPreviewEmail.UpdateHtml();
		}
		/// <summary>
		/// Every new-window request is marked handled, so no window opens and the user sees the
		/// cannot-navigate message instead.
		/// </summary>
		private void CoreWebView2_NewWindowRequested(CoreWebView2 sender, CoreWebView2NewWindowRequestedEventArgs args) {
			if (!CanLaunchUrl(args.Uri)) {
				args.Handled = true;
				_vmPreviewEmail.ShowCannotNavigateMessage();
			}
		}

		/// <summary>
		/// Only closes the hosting popup and does nothing when the parent is not a Popup.
		/// </summary>
		private void Cancel_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e) {
			if (this.Parent is Popup) {
				(this.Parent as Popup).IsOpen = false;
			}
		}

		/// <summary>
		/// Stops the spinner after every navigation, whether or not it succeeded.
		/// </summary>
		private void emailWebView_NavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args) {
			progressSpinner.IsActive = false;
		}

		private async void UserControl_Loaded(object sender, RoutedEventArgs e) {
			this.Height = App.Window.Bounds.Height;
			this.Width = App.Window.Bounds.Width;

			// Creating the core raises CoreWebView2Initialized, which finishes the setup; this is
			// skipped when a core already exists.
			if (emailWebView.CoreWebView2 == null) {
				var webView = emailWebView;
				var environment = await CommonServiceLocator.ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();

				await webView.EnsureCoreWebView2Async(environment);
			}
		}

		/// <summary>
		/// Same as Cancel_Tapped: it only closes the hosting popup.
		/// </summary>
		private void ButtonYes_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e) {
			if (this.Parent is Popup) {
				(this.Parent as Popup).IsOpen = false;
			}
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
			if (this.emailWebView != null && this.emailWebView.CoreWebView2 != null) {
				// Skipped when the core was never created; the field is cleared below, so this runs only on
				// the first unload.
				this.emailWebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
			}
			if (this._vmPreviewEmail != null) {
				this._vmPreviewEmail.CleanupBeforeClose();
			}
			emailWebView = null;
		}
	}
}
