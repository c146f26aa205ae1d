/*
 * Shows a product search for call details. On activation it binds a selected-count caption and
 * passes the view model's done label and commands to the save/cancel control. On load it focuses
 * the search box.
 */
using System.Reactive.Disposables;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.ViewModel.Call;
using SeltaVo.Settings;

namespace SeltaVo.View.Call
{
	public sealed partial class SearchCallDetailProducts : SearchCallDetailProductsViewBase
	{
		public SearchCallDetailProducts()
		{
			InitializeComponent();
		}

		protected override void Activated(CompositeDisposable disposable)
		{
			base.Activated(disposable);
			// Without a view model there is nothing to bind, so the caption and buttons are left
			// as they are.
			if (ViewModel == null) return;

			// Each change in the selected count formats the catalog message with the count as its
			// only argument, with "Selected" passed as the default text.
			this.OneWayBindDispose(disposable, ViewModel, vm => vm.SelectedProductsInAddOthers.Count, v => v.CaptionText.Text, 
				x => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECTED_ROWS, MessageCatalogConstants.MSG_CAT_COMMON, "Selected", [x.ToString()]));

			SaveCancel.PositiveButtonText = ViewModel.DoneButtonLabel;
			SaveCancel.PositiveCmd = ViewModel.PositiveCmd;
			SaveCancel.NegativeCmd = ViewModel.NegativeCmd;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			txtSearch.Focus(FocusState.Programmatic);
		}
	}
}
