/*
 * Supplies browser arguments for WebView2 and creates an environment that uses them. The argument
 * list is built once under a lock and cached. It always turns off web security, allows autoplay
 * without a user gesture, places the first window off screen at zero size and enables a shared OS
 * sign-on feature. It adds --disable-gpu when hardware acceleration is off, a setting read from
 * app settings and seeded from ShouldDisableGPU when missing.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using System.Collections.Generic;
	using CommonServiceLocator;
	using Microsoft.Web.WebView2.Core;
	using Tortenex.CrmDesktop.Common.Interfaces.Services;
	using MelneDor.Common.Applications.Interfaces;
	using MelneDor.Common.Wrappers;

	public class WebView2Helper : IWebView2Helper
	{
		private object _argsLock = new object();
		private const string DISABLE_WEB_SECURITY_OPTION = "--disable-web-security";
		private const string DISABLE_AUTOPLAY_POLICY_GESTURE_REQUIRED = "--autoplay-policy=no-user-gesture-required";
		private const string OPEN_WEBVIEW2_INIT_WINDOW_OUT_Of_VIEW = "--window-size=0,0 --window-position=20000,20000";
		private const string ENABLE_SSO_PRIMARY_ACCOUNT = "--enable-features=msSingleSignOnOSForPrimaryAccountIsShared";
		private const string DISABLE_GPU = "--disable-gpu";
		private List<string> _args = null;
		public List<string> WebView2Params
		{
			get
			{
				lock (_argsLock)
				{
					if (_args == null)
					{
						_args = new List<string>() { DISABLE_WEB_SECURITY_OPTION, DISABLE_AUTOPLAY_POLICY_GESTURE_REQUIRED, OPEN_WEBVIEW2_INIT_WINDOW_OUT_Of_VIEW, ENABLE_SSO_PRIMARY_ACCOUNT };

						// Read only when the list is first built, so a setting changed later does
						// not alter the cached arguments.
						if (!UseHardwareAccelerationWhenAvailable)
						{
							ServiceLocator.Current.GetInstance<ILogWrapper>().Info("Disabled GPU in WebView2.");
							_args.Add(DISABLE_GPU);
						}
					}
				}
				// Every caller gets the same list instance, so a change made through it affects
				// later environments.
				return _args;
			}
		}

		public bool UseHardwareAccelerationWhenAvailable
		{
			get
			{
				var appSettingsService = ServiceLocator.Current.GetInstance<IAppSettingsService>();
				if (appSettingsService.AppSettingsProvider.HardwareAcceleration == null)
				{
					// Stored on the settings provider, so later reads reuse this value without
					// calling ShouldDisableGPU again.
					appSettingsService.AppSettingsProvider.HardwareAcceleration = new HardwareAccelerationInfo { UseHardwareAccelerationWhenAvailable = !appSettingsService.ShouldDisableGPU() };
				}
				return appSettingsService.AppSettingsProvider.HardwareAcceleration.UseHardwareAccelerationWhenAvailable;
			}
		}

		public Windows.Foundation.IAsyncOperation<CoreWebView2Environment> GetUserDataFolderAgnosticEnvironment()
		{
			// Calling CreateWithOptionsAsync with a "null" userDataFolder argument 
			// results in all instances of a given app trying to write to the 
			// default data folder simultaneously.
			return CoreWebView2Environment.CreateWithOptionsAsync(null, null, new CoreWebView2EnvironmentOptions()
			{
				AdditionalBrowserArguments = string.Join(" ", WebView2Params),
			});
		}
	}
}
