/*
 * Declares a check that inspects open popups and returns a bool.
 */
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Generic;

namespace SeltaVo.Navigation
{
	public interface IPopupNavigationChecker
	{
		bool IsSignaturePopupOpen(IReadOnlyList<Popup> popups);
	}
}
