namespace MelneDor.Common.Applications.Interfaces
{
	using System.Collections.Generic;
	using Microsoft.Web.WebView2.Core;

	public interface IWebView2Helper
	{
		public List<string> WebView2Params { get; }

		public bool UseHardwareAccelerationWhenAvailable { get; }

		/// <summary>
		/// Creates user data folder agnostic environmnet by specifying all arguments and NULL user data folder.
		/// </summary>
		/// <returns></returns>
		public Windows.Foundation.IAsyncOperation<CoreWebView2Environment> GetUserDataFolderAgnosticEnvironment();
	}
}
