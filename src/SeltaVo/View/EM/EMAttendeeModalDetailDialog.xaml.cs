/*
 * Shows one attendee's details in a modal dialog: the view model is built from the attendee item
 * and event, and on load the profile view fills the details container while the dialog's height
 * tracks the window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.WinUI.Collections;
using DataModelsShared;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Newtonsoft.Json;
using SeltaVo.Common;
using SeltaVo.Extension;
using SeltaVo.Globalization;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.EM;
using SeltaVo.ViewModel.EM;
using Windows.Foundation;


namespace SeltaVo.View.EM
{
	public sealed partial class EMAttendeeModalDetailDialog : ContentDialog
	{
		public VMEMAttendeeModalDetail ViewModel { get; }

		public EMAttendeeModalDetailDialog(SeltaVo.ViewModel.EM.EMAttendeeManager.AttendeeItem item, SeltaVo.Model.EM.MEMEvent @event)
		{
			ViewModel = new VMEMAttendeeModalDetail(item, @event);
			this.InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ProfileView.BuildDetailsSection(DetailsContainer);
			UpdateDialogSize();
			// Subscribed on load and removed on unload, so a dialog that has closed stops reacting
			// to window size changes.
			this.XamlRoot.Changed += XamlRoot_Changed;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			this.XamlRoot.Changed -= XamlRoot_Changed;
		}

		private void XamlRoot_Changed(XamlRoot sender, XamlRootChangedEventArgs args)
		{
			UpdateDialogSize();
		}

		private void UpdateDialogSize()
		{
			// Leaves 32 units of space below the window height; for example, a 900-high root gives
			// a MaxHeight of 868.
			MaxHeight = this.XamlRoot.Size.Height - 32;
		}
	}
}
