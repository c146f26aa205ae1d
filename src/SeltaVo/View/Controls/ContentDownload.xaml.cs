/*
 * A page that hosts itself in a Popup to show a content sync for an SObject. The popup's IsOpen is
 * bound two-way to PopupOpen on the VMContentDownload view model, so either side can open or close
 * it. Download opens the popup and awaits InvokeSync, then closes the popup on success. On failure
 * the popup stays open with the progress ring stopped, and OK closes it.
 */
using System;
using SeltaVo.Model;
using SeltaVo.ViewModel;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using System.Threading.Tasks;

using Microsoft.UI.Dispatching;

namespace SeltaVo.View.Controls;

public sealed partial class ContentDownload : Page
{
	public Popup SyncPopup { get; set; }

	public ContentDownload(SObject sObj) {
		this.InitializeComponent();

		if (sObj != null) {
			this.SyncPopup = new Popup() {
				XamlRoot = App.XamlRoot
			};

			this.SyncPopup.Child = this;

			Binding syncPopupIsOpenBinding = new Binding() {
				Path = new PropertyPath("PopupOpen"),
				Mode = BindingMode.TwoWay
			};

			this.SyncPopup.SetBinding(Popup.IsOpenProperty, syncPopupIsOpenBinding);

			this.DataContext = new VMContentDownload(sObj);
			this.SyncPopup.DataContext = DataContext;

			// Loaded and Unloaded pair the SizeChanged subscription, so App.Window drops its
			// handler once the page leaves the tree.
			this.Loaded += new RoutedEventHandler(window_Loaded);
			this.Unloaded += new RoutedEventHandler(window_Unloaded);
		}
	}

	private void window_Unloaded(object sender, RoutedEventArgs e) {

		App.Window.SizeChanged -= OnSizeChanged;
	}

	void OnSizeChanged(object sender, WindowSizeChangedEventArgs args) {
		setLayout();
	}

	private void setLayout() {
		// The border is sized to the whole window, so the popup content covers it; OnSizeChanged
		// repeats this on each resize.
		this.border.Width = App.Window.Bounds.Width;
		this.border.Height = App.Window.Bounds.Height;
	}

	private void window_Loaded(object sender, RoutedEventArgs e) {

		App.Window.SizeChanged += OnSizeChanged;
		setLayout();
	}

	public async Task<bool> Download() {
		SyncPopup.IsOpen = true;

		VMContentDownload vm = DataContext as VMContentDownload;
		if (await vm.InvokeSync()) {

			if (SyncPopup.IsOpen) {
				SyncPopup.IsOpen = false;
			}

			return true;
		}

		vm.IsProgressRingActive = false;
		return false;
	}

	void OKClicked(object sender, RoutedEventArgs e) {

		if (SyncPopup.IsOpen) {
			SyncPopup.IsOpen = false;
		}
	}
}
