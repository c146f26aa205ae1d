/*
 * An older product picker for call reports that reports every outcome through the Complete event.
 * The constructor picks an item template based on whether product metadata defines an identifier
 * field. It enables list selection and the add button only when multi-select is allowed. Add sends
 * all selected products, a product link sends just the tapped one, and cancel sends args with no
 * param set.
 */
using System;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.View.Controls;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Call
{
	[Obsolete("Not used anymore in uwp sunrise, use SearchCallDetailProducts instead. To be deleted.")]
	public sealed partial class SearchDetailProducts
	{
		public event EventHandler<EventArgsGeneric> Complete;
		private VMCallReport _vm;
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		bool _allowMultiProdSelect = true;

		public SearchDetailProducts(VMCallReport vm, bool allowMultiProdSelect)
		{
			InitializeComponent();
			_vm     = vm;
			DataContext = vm;
			_allowMultiProdSelect = allowMultiProdSelect;

			var idf = _metadataProvider.GetObjectField("product__v", "product_identifier__v");
			// With no identifier field, the second template is used and the identifier header
			// column gets zero width. Otherwise the header shows the field's label.
			if (idf == null)
			{
				ListViewProducts.ItemTemplate = Resources["ProductItemTemplate2"] as DataTemplate;
				HeaderGrid.ColumnDefinitions[1].Width = new GridLength(0);
			}
			else
			{
				ListViewProducts.ItemTemplate = Resources["ProductItemTemplate1"] as DataTemplate;
				HeaderIdentifier.Text = idf.Label;
			}

			// The ?. leaves the title null when no describe result exists for the product object.
			TitleProducts.Text = _metadataProvider.GetDescribeObjectResult("product__v")?.LabelPlural;
			// When multi-select is off, the list can't be selected and the add button is hidden,
			// so only product links can pick an item.
			AddSelected.Visibility = _allowMultiProdSelect ? Visibility.Visible : Visibility.Collapsed;
			ListViewProducts.SelectionMode = _allowMultiProdSelect ? ListViewSelectionMode.Multiple : ListViewSelectionMode.None;
		}

		private void ListViewProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		private void AddSelected_Tapped(object sender, TappedRoutedEventArgs e)
		{
			if (Complete != null)
			{
				var prods = new ObservableCollection<CallProduct>();
				foreach (var prod in ListViewProducts.SelectedItems)
				{
					// Any selected item that is not a CallProduct is added as null by the as cast.
					prods.Add(prod as CallProduct);
				}

				Complete(sender, new EventArgsGeneric { param = prods });
			}
		}

		private void Cancel_Tapped(object sender, TappedRoutedEventArgs e)
		{
			if (Complete != null)
			{
				// A listener tells cancel apart from a pick because param is left unset here.
				Complete(sender, new EventArgsGeneric());
			}
		}

		private void ProductLink_Tapped(object sender, TappedRoutedEventArgs e)
		{
			if (Complete != null)
			{
				// The tapped element's DataContext is taken as the row's product and wrapped in a
				// one-item collection, the same shape the add path sends.
				Complete(sender, new EventArgsGeneric
				{
					param = new ObservableCollection<CallProduct>
					{
						(sender as FrameworkElement).DataContext as CallProduct
					}
				});
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			txtSearch.Focus (FocusState.Programmatic);
		}
	}
}
