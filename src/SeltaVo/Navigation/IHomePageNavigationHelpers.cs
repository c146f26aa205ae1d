using System;
using SeltaVo.Database;

namespace SeltaVo.Navigation
{
	/// <summary>
	/// Lets the bottom bar route navigation through the user's chosen home page before reaching the
	/// target page.
	/// </summary>
	public interface IHomePageNavigationHelpers
	{
		/// <summary>
		/// Checks if navigation to the destination page is permitted by the HomePage set by the user.
		/// If not, it will navigate to the HomePage first before proceeding as requested.
		/// This interface is most useful for the menu implementation to showcase the selected tab in the UI.
		/// </summary>
		/// <param name="pageType">Type of the destination page.</param>
		/// <param name="navigationParameter">A navigation parameter - only for pages/tabs that require it. </param>
		void BottomBarHomePageNavigationCheck(Type pageType, object navigationParameter);		
	}
}
