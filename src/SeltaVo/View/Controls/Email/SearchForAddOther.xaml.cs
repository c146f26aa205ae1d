/*
 * Popup content for choosing products from a given list, with results handed back through the
 * parent popup's Tag before the popup closes. Cancel, or Add with nothing selected, leaves Tag
 * null. Add stores the selected items, and a product link stores just that one product. The
 * constructor fills the view model with the available products, loads the XAML, picks the list's
 * item template from product metadata, and sizes the control to the main window.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using WinUIEx;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class SearchForAddOther : UserControl
    {
        /// <summary>
        /// Resolved from the service locator when the control is constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private List<ProductAndItsGroup> _availableProducts;
        /// <summary>
        /// The selection that is reported back is built inside each handler and stored on the
        /// popup's Tag.
        /// </summary>
        private List<ProductAndItsGroup> _selected = new List<ProductAndItsGroup>();
        private VMSearchForAddOther _vm;

        private Popup _parentPopup;

        /// <summary>
        /// A null product sequence becomes an empty list, so the view model always gets a list.
        /// </summary>
        public SearchForAddOther(IEnumerable<ProductAndItsGroup> availableProducts, Popup parentPopup)
        {
            _availableProducts = availableProducts != null
                ? availableProducts.ToList()
                : new List<ProductAndItsGroup>();

            _parentPopup = parentPopup;

            // The view model is filled and set as DataContext before the XAML is loaded.
            _vm = new VMSearchForAddOther();
            _vm.InitializeListData(_availableProducts);
            DataContext = _vm;

            this.InitializeComponent();
            SetWordings();
            // Taking the main window's bounds makes the control as large as the window.
            Width = App.Window.Bounds.Width;
            Height = App.Window.Bounds.Height;
        }

        /// <summary>
        /// When the product identifier field has no metadata, the list uses the item template
        /// without an identifier and the header's second column collapses to zero width. Otherwise
        /// the template with the identifier is used and that header shows the field's label. The
        /// title is the product object's plural label, or null when there is no description.
        /// </summary>
        private void SetWordings()
        {
            var metadata = _metadataProvider.GetObjectField(
                CrmField.PRODUCT_IDENTIFIER__V,
                CrmObject.PRODUCT__V,
                true
            );

            if (metadata == null)
            {
                ListViewProducts.ItemTemplate = Resources[ApprovedEmailConstants.AddMoreItemTemplateNoProductIdentifier] as DataTemplate;
                HeaderGrid.ColumnDefinitions[1].Width = new GridLength(0);
            }
            else
            {
                ListViewProducts.ItemTemplate = Resources[ApprovedEmailConstants.AddMoreItemTemplateWithProductIdentifier] as DataTemplate;
                HeaderIdentifier.Text = metadata.Label;
            }

            var productObjectDescription = _metadataProvider.GetDescribeObjectResult(CrmObject.PRODUCT__V, null);
            TitleProducts.Text = productObjectDescription?.LabelPlural;
        }

        private void Cancel_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // A null Tag tells whoever opened the popup that nothing was chosen.
            _parentPopup.Tag = null;
            _parentPopup.IsOpen = false;
        }

        private void AddSelected_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // An empty selection is reported the same way as Cancel.
            if (ListViewProducts.SelectedItems == null || ListViewProducts.SelectedItems.Count == 0)
            {
                _parentPopup.Tag = null;
                _parentPopup.IsOpen = false;
                return;
            }

            // Otherwise, populate the tag and close
            var selected = new List<ProductAndItsGroup>();
            foreach (var item in ListViewProducts.SelectedItems)
            {
                // Items that are not ProductAndItsGroup are skipped; the ones kept are marked
                // selected before they are returned.
                if (item is ProductAndItsGroup group)
                {
                    group.IsSelected = true;
                    selected.Add(group);
                }
            }
            _parentPopup.Tag = selected;
            _parentPopup.IsOpen = false;
        }

        private void ListViewProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors the list's current selection count into the view model.
            _vm.AddSelectedDetailCount = ListViewProducts.SelectedItems.Count;
        }

        /// <summary>
        /// Clicking one product's link returns only that product and ignores any other selection in
        /// the list.
        /// </summary>
        private void ProductLink_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            if (sender is HyperlinkButton hb)
            {
                var product = hb.DataContext as ProductAndItsGroup;
                product.IsSelected = true;
                var selected = new List<ProductAndItsGroup> { product };
                _parentPopup.Tag = selected;
                _parentPopup.IsOpen = false;
            }
        }
    }
}
