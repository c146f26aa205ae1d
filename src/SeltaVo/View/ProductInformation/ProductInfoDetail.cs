/*
 * Supplies the product detail tab. It builds a view model for the product record through the
 * service-located IViewModelBuilder and renders it as a TortenexPage. Each visible section's
 * toggle section goes into a non-selectable ListView inside a grid of the expected width. The tab
 * is always allowed to show, and its pre and post hooks do nothing.
 */
namespace SeltaVo.View.ProductInformation;

using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.View.Controls;
using SeltaVo.Settings;
using SeltaVo.View.Utility;

public class ProductInfoDetail : IProductInfoTab {

    private MProduct _product;
    private double _expectedWidth;
    
    public ProductInfoDetail(MProduct product, double width) {
        _expectedWidth = width;
        _product = product;
    }
    
    public bool IsAllowedToShowTabInfo() {
        return true;
    }

    public FrameworkElement GetContentUI() {
        if (_product == null) {
            // A missing product yields no content, which leaves the tab's content area empty.
            return null;
        }
        
        var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
        // The view model is built from the product's id, the object name "product__v" and its
        // object type.
        var vm = viewModelBuilder.CreateInstance(_product.id, "product__v", _product.object_type__v);
        vm.DisableLink = true;

        TortenexPage page = TortenexPageBuilder.CreateTortenexPage(vm, null);
        
        var templateListView = new ListView() {
            ItemContainerTransitions = new TransitionCollection(),
            SelectionMode = ListViewSelectionMode.None,
            ItemContainerStyle = Application.Current.Resources["TortenexListViewItemStyle3"] as Style,
            BorderThickness = new Thickness(0),
            IsSwipeEnabled = false
        };
        
        // Set before the sections are walked below.
        page.PageWidth = _expectedWidth;
        var fields = new Dictionary<string, VMField>();
        foreach (var section in page.VSections) {
            // Collapsed sections are skipped entirely, so their fields are not collected either.
            if (section.ToRender() == Visibility.Collapsed) {
                continue;
            }
                
            var detailSection = section.BuildToggleSection(new Thickness(16, 0, 16, 10), null, false);
            if (detailSection == null) {
                continue;
            }

            var urlButtons = ViewUtils.FindVisualChildren<HyperlinkButton>(detailSection).ToList();
            
            foreach (var vmField in section.VMFields) {
                // Fields are keyed by definition name; a later field with the same name, from
                // AddedVMFields or a later section, replaces the earlier entry.
                fields[vmField.DescribeControl.DefnField.Name] = vmField;
            }

            foreach (var vmField in section.AddedVMFields) {
                fields[vmField.DescribeControl.DefnField.Name] = vmField;
            }

            templateListView.Items.Add(detailSection);
        }

        // Only fields from rendered sections are handed back to the view model.
        vm.SetVMFields(fields, false);
        
        var grid = new Grid() {
            MinHeight = 560,
            Width = _expectedWidth,
            Background = ColorUtils.AppColorC,
        };
        grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)});
        
        grid.Children.Add(templateListView);
        
        Grid.SetRow(templateListView, 0);

        // The view model becomes the data context inherited by the list and its sections.
        grid.DataContext = vm;
        return grid;
    }
   
    public string TabTitle {
        get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRODUCT_DETAILS,
                               MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Product Details"); }
    }
    
    /// <summary>
    /// No preparation is needed before building content, nor cleanup after.
    /// </summary>
    public void PreGetContent() {
    }

    public void PostGetContent() {
    }
}
