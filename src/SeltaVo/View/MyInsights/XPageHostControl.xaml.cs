/*
 * Hosts an X-Page report in a WebView2. Init must run first: it creates the core with a shared
 * environment, sends new-window requests to the system browser, sets the view model as DataContext
 * and starts navigation behind a loading ring. Messages posted by the page are validated and
 * passed to the view model's request processor. When the report URI finishes loading, the control
 * hides the ring and either shows the web view or sets an error message. Unloading detaches the
 * new-window handler.
 */
using System;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Localization;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.ViewModel.MyInsights;
using CommonServiceLocator;

namespace SeltaVo.View.MyInsights
{
	/// <summary>
	/// an X-Page Report within a Parent Page
	/// </summary>
	public sealed partial class XPageHostControl
	{
		#region Fields

		private VMXPageBasicPage _viewModel;

		#endregion

		#region Dependency Properties

		public static readonly DependencyProperty ShowTitleProperty =
			DependencyProperty.Register("ShowTitle", typeof(bool), typeof(XPageHostControl),
				new PropertyMetadata(true));

		public bool ShowTitle
		{
			// Falls back to true when the stored value is not a bool.
			get => GetValue(ShowTitleProperty) is not bool value || value;
			set => SetValue(ShowTitleProperty, value);
		}

		public static readonly DependencyProperty WebviewMarginProperty =
			DependencyProperty.Register("WebviewMargin", typeof(Thickness), typeof(XPageHostControl),
				new PropertyMetadata(new Thickness(16, 0, 16, 16)));

		public Thickness WebviewMargin
		{
			// The Thickness(16) fallback applies only when the stored value is not a Thickness;
			// the registered default is 16,0,16,16.
			get => GetValue(WebviewMarginProperty) is not Thickness thickness ? new Thickness(16) : thickness;
			set => SetValue(WebviewMarginProperty, value);
		}

		#endregion

		#region Constructor

		public XPageHostControl()
		{
			InitializeComponent();
			Unloaded += OnUnloaded;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (XPageWebView.CoreWebView2 != null)
				XPageWebView.CoreWebView2.NewWindowRequested -= WebView2Extensions.HandleNewWindowInBrowser;
		}

		#endregion

		#region Init

		public async Task Init(VMXPageBasicPage viewModel)
		{
			var webview = XPageWebView;
			var environment = await ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();
			await webview.EnsureCoreWebView2Async(environment);

			// Redirect new window requests to system browser instead of calling navigation -> thereby Url/Api handling does not work in Reports
			if (XPageWebView.CoreWebView2 != null)
			{
				// Removing before adding keeps one subscription when Init runs more than once.
				XPageWebView.CoreWebView2.NewWindowRequested -= WebView2Extensions.HandleNewWindowInBrowser;
				XPageWebView.CoreWebView2.NewWindowRequested += WebView2Extensions.HandleNewWindowInBrowser;
			}

			DataContext = _viewModel = viewModel;

			// Navigation starts only with no error and a URI; the web view stays collapsed until
			// navigation completes.
			if (viewModel.ErrorMessage.IsNothing(true) && _viewModel.NavigationUri != null)
			{
				LoadingRingGrid.Visibility = Visibility.Visible;
				XPageWebView.Visibility = Visibility.Collapsed;
				XPageWebView.Source = _viewModel.NavigationUri;
			}
		}

		#endregion

		#region Events

		private async void XPageWebView_OnCoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
		{
			await JavaScriptHelpers.EnableWebview2(sender);
		}

		private async void XPageWebView_OnWebMessageReceived(WebView2 sender,
			CoreWebView2WebMessageReceivedEventArgs args)
		{
			var message = args.TryGetWebMessageAsString();

			if (!RequestProcessor.IsValidRequest(message))
			{
				return;
			}

			// Valid messages are still dropped while no report is loaded.
			if (_viewModel?.Report == null)
			{
				return;
			}
			await _viewModel.GetRequestProcessor().RunApiRequest(message, XPageWebView);
		}

		private void XPageWebView_OnNavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
		{
			// Completions for any source other than the report URI, such as links followed inside
			// the page, leave the view unchanged.
			if (sender.Source != _viewModel.NavigationUri) return;

			LoadingRingGrid.Visibility = Visibility.Collapsed;
			if (args.IsSuccess)
			{
				_viewModel.ErrorMessage = string.Empty;
				XPageWebView.Visibility = Visibility.Visible;
			}
			else
			{
				// HasPageUrl true means the page is configured, so the failure is reported as
				// unreachable; false or a null report gives the misconfigured message.
				_viewModel.ErrorMessage = _viewModel.Report?.HasPageUrl == true
					? XPagesMessageManager.ServerCouldNotBeReachedMessage
					: XPagesMessageManager.PageMisconfiguredMessage;
			}
		}

		#endregion
	}
}
