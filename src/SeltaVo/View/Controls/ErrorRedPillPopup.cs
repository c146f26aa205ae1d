using System.Collections.Generic;
using System.Collections.ObjectModel;

using SeltaVo.ViewModel;
using WinRT;

namespace SeltaVo.View.Controls;

/// <summary>
/// Represents the "red pill" (aka Details) popup for displaying custom error message and errors list.
/// </summary>
public class ErrorRedPillPopup
{
	// -------------------------------------------------------------------------------------------------------------------
	// Private Data Members

	private ValidationErrorPill _pill;

	/// <summary>
	/// Initializes the "red pill" Popup with the viewmodel of custom message and list of errors.
	/// </summary>
	/// <param name="customErrorMessage">The custom error message.</param>
	/// <param name="errors">The list of errors; none when omitted.</param>
	public ErrorRedPillPopup(string customErrorMessage, List<string> errors = null)
	{
		// The view model replaces null inputs, so the popup never holds a null message or list.
		var vm = new ErrorRedPillVm(customErrorMessage, errors);
		_pill = new ValidationErrorPill { DataContext = vm };
	}

	public void Open()
	{
		// Open and Close can be called in any order or repeatedly; each only sets IsOpen.
		if (_pill != null)
		{
			_pill.IsOpen = true;
			// Resized after IsOpen is set, so it runs against the opened popup.
			_pill.ResizeGrid();
		}
	}

	public void Close()
	{
		if (_pill != null)
		{
			_pill.IsOpen = false;
		}
	}

	private class ErrorRedPillVm : VMBase
	{
		private readonly string _customErrorMsg;

		public ErrorRedPillVm(string customErrorMessage, List<string> errors)
		{
			_customErrorMsg = customErrorMessage ?? string.Empty;
			// The errors are copied, so later changes to the caller's list do not show in the
			// popup.
			var e = errors ?? new List<string>();
			RecordErrors = new ObservableCollection<string>(e);
		}

		/// <summary>
		/// A custom message, when not empty, replaces the base error message; otherwise the base
		/// value shows.
		/// </summary>
		public override string ErrorMessage => !string.IsNullOrEmpty(_customErrorMsg)
			? _customErrorMsg
			: base.ErrorMessage;
	}
}
