/*
 * Show builds a window-sized grid holding a tinted dimmer and the given content, opens a Popup
 * around it, and subscribes to the popup's Closed event and to XamlRoot.Changed. Close stores the
 * result and closes the popup, which runs Cleanup and then raises Closed with that result. Cleanup
 * clears the popup, root and subscriptions for the next Show. Dispose runs the same cleanup, but
 * because the popup handler is removed first, Closed is not raised.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

using Windows.Foundation;
using Windows.UI;

namespace SeltaVo.View.Controls.SchedulerSidebar;

/// <summary>
/// A modal popup that shows a <see cref="UserControl"/> centered over a dimmed overlay inside an
/// in-window <see cref="Popup"/> that covers the whole window. The content is limited to 80% of the
/// window height and follows the window size.
/// </summary>
public class ModalPopup : IDisposable
{
	public event EventHandler<ContentDialogResult>? Closed;

	public ContentDialogResult Result { get; private set; }

	public bool IsCloseOnDimmerClickEnabled { get; set; } = true;

	private Popup? _popup;
	private Grid? _root;
	private UserControl? _content;
	private readonly XamlRoot _xamlRoot;

	public ModalPopup(XamlRoot xamlRoot)
	{
		_xamlRoot = xamlRoot;
	}

	public void Show(UserControl content)
	{
		// A second Show while the popup is open is ignored, so the content passed to it is never
		// displayed.
		if (_popup?.IsOpen == true)
		{
			return;
		}

		_content = content;
		_root = BuildRoot(_xamlRoot.Size, _content);

		_popup = new Popup
		{
			XamlRoot = _xamlRoot,
			Child = _root,
			IsOpen = true,
		};
		_popup.Closed += OnPopupClosed;
		_xamlRoot.Changed += OnXamlRootChanged;
	}

	public void Close(ContentDialogResult result)
	{
		Result = result;
		if (_popup is not null)
		{
			_popup.IsOpen = false;
		}
	}

	private Grid BuildRoot(Size size, UserControl content)
	{
		Grid root = new Grid
		{
			Width = size.Width,
			Height = size.Height,
		};

		Grid dimmer = new Grid
		{
			Background = new SolidColorBrush(Color.FromArgb(120, 0, 0, 0)),
		};
		// Tapping the dimmed area closes with Secondary only while IsCloseOnDimmerClickEnabled is
		// true; taps on the content land on the content, which is added above the dimmer.
		dimmer.Tapped += (_, _) =>
		{
			if (IsCloseOnDimmerClickEnabled)
			{
				Close(ContentDialogResult.Secondary);
			}
		};
		root.Children.Add(dimmer);
		
		// The cap tracks the window height, for example 900 pixels gives a MaxHeight of 720;
		// OnXamlRootChanged reapplies it on resize.
		content.MaxHeight = 0.8 * size.Height;
		content.HorizontalAlignment = HorizontalAlignment.Center;
		content.VerticalAlignment = VerticalAlignment.Center;

		root.Children.Add(content);

		return root;
	}

	private void OnXamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
	{
		if (_root is null)
		{
			return;
		}
		_root.Width = sender.Size.Width;
		_root.Height = sender.Size.Height;
		
		_content?.MaxHeight = 0.8 * sender.Size.Height;
	}

	private void OnPopupClosed(object? sender, object e)
	{
		Cleanup();
		Closed?.Invoke(this, Result);
	}

	private void Cleanup()
	{
		// Handlers are removed before IsOpen is set false, so closing from Dispose does not
		// re-enter OnPopupClosed or raise Closed.
		_xamlRoot.Changed -= OnXamlRootChanged;
		if (_popup is not null)
		{
			_popup.Closed -= OnPopupClosed;
			_popup.IsOpen = false;
			_popup = null;
		}
		// Clearing the children detaches the content from the old grid, so the same UserControl
		// can be given a new parent in a later Show.
		_root?.Children.Clear();
		_root = null;
	}

	public void Dispose()
	{
		Cleanup();
	}
}
