/*
 * Builds a tabbed product information panel. The constructor turns a comma-separated list of tab
 * keywords into tabs through ProductInfoTabFactory. It adds a sunrisebar header for each tab that
 * allows itself to be shown, then displays the first such tab. Each header binds to OpenTabCommand
 * with its tab as parameter, so selecting it routes to GoToTab, which swaps the content of
 * ContentHolder and records the current tab. The control is hosted either in a TaskPanePopup
 * placed at given offsets or, through the obsolete path, in a full-window Popup framed by dimmed
 * side borders.
 */
namespace SeltaVo.View.ProductInformation;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.View.Controls;
using SeltaVo.Settings;
using SeltaVo.View.Utility;

public sealed partial class ProductInfoControl : UserControl, INotifyPropertyChanged {
    private MProduct _product;
    private OrderProduct _orderProduct;
    private Action _actionWhenClosed;
    private Popup _popup;

    private string _accountId;
    private string _contractId;
    /// <summary>
    /// Tab whose content is in ContentHolder; GoToTab compares against it so re-selecting a tab
    /// does not rebuild it.
    /// </summary>
    private IProductInfoTab _currentInfoTab;
    private VMSunrisebar _vmSunrisebar;
    private RelayCommand<IProductInfoTab> _openTabCommand;
    /// <summary>
    /// Replaced on every OpenAsTaskPopup call, after the previous one is cleaned up.
    /// </summary>
    private TaskPanePopup _taskPopup;

    // Constructor for Product Detail tab only.
    public ProductInfoControl(MProduct product, double? width = null) : this(null, product, string.Empty, string.Empty, "Detail", width) {
    }
    
    /// <summary>
    /// Passing an empty whichToShow makes the private constructor use every keyword in
    /// ProductInfoTabFactory.ValidKeywords.
    /// </summary>
    public ProductInfoControl(OrderProduct orderProduct, string accountId, string contractId, double? width = null) : this(orderProduct, null, accountId, contractId, string.Empty, width) {
    }

    private ProductInfoControl(OrderProduct orderProduct, MProduct product, string accountId, string contractId, string whichToShow, double? width = null) {
        // A null or empty whichToShow falls back to all valid keywords; otherwise only the listed
        // ones, such as "Detail", are built.
        var validTabTypes = string.IsNullOrEmpty(whichToShow) ? ProductInfoTabFactory.ValidKeywords : whichToShow;
        _accountId = accountId ?? string.Empty;
        _contractId = contractId ?? string.Empty;
        _vmSunrisebar = new VMSunrisebar() {
            ParentVM = this
        }; 
       
        _orderProduct = orderProduct;
        // When an order product is given, its product wins over the product argument.
        _product = _orderProduct != null ? _orderProduct.Product : product;
        // XAML bindings resolve against this control's own properties, such as VMSunrisebar, Title
        // and CloseButtonTitle.
        DataContext = this;
        InitializeComponent();
        
        IProductInfoTab firstTabInfo = null;

        foreach (var tabType in validTabTypes.Split(',', StringSplitOptions.RemoveEmptyEntries)) { 
            // With a width, each tab gets it minus 10 and the drag bar width, so 800 gives 790
            // minus DragBar.DRAG_BAR_WIDTH; without one, ProductPageWidth.
            var tabInfo = ProductInfoTabFactory.GetProductInfoTab(tabType, _orderProduct, _product, _accountId, _contractId, width != null ? (double) width - 10 - DragBar.DRAG_BAR_WIDTH : ProductPageWidth);
            // isSelected stays true until a header is actually added, so only the first shown tab
            // starts selected even if earlier keywords produced null or hidden tabs.
            var added = PrepareAndAddToActiveTab(tabInfo, firstTabInfo == null);
            if (firstTabInfo == null && tabInfo != null && added) {
                firstTabInfo = tabInfo;
            }
        }
        
        // If no tab was added, firstTabInfo is null and GoToTab leaves the content empty.
        GoToTab(firstTabInfo);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string propertyName = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    public VMSunrisebar VMSunrisebar {
        get { return _vmSunrisebar; }
    }
    
    /// <summary>
    /// Created on first read; header items reach it by the name "OpenTabCommand" in CommandPath.
    /// </summary>
    public RelayCommand<IProductInfoTab> OpenTabCommand {
        get {
            if (_openTabCommand == null)
                _openTabCommand = new RelayCommand<IProductInfoTab>(GoToTab);
            return _openTabCommand;
        }
    }

    /// <summary>
    /// Closes only the task-pane popup; the full-window popup is closed by PopupClosedAction.
    /// </summary>
    public void ClosePopup() {
        if (_taskPopup != null) {
            _taskPopup.popUp.IsOpen = false;
        }
    }

    public void OpenAsTaskPopup(double OffsetX, double OffsetY) {
        if (_taskPopup != null) {
            _taskPopup.Cleanup();
        }
        _taskPopup = new SeltaVo.View.Controls.TaskPanePopup(this,null,false);
        _taskPopup.SetPosition(OffsetX, OffsetY);
        _taskPopup.popUp.IsOpen = true;
    }
 
    [Obsolete]
    public void OpenAsPopup() {
        _actionWhenClosed = PopupClosedAction;
        // With a 1600-wide window, ProductPageWidth is 1400 minus two page margins, so each side
        // gets (1600 - that) / 2, that is 100 plus one margin.
        var sideWidth = (App.Window.Bounds.Width - ProductPageWidth)/2;
        var pageRoot = new Grid();
        // When opening this in a popup, add some padding on each side of the popup.
        // Do this by making the enclosing popup wider than the page itself.
        // Make the popup extend the width of the page, and let the page grid figure out how to center itself.
        pageRoot.Width = App.Window.Bounds.Width;
        pageRoot.Height = ProductPageHeight;
        pageRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(sideWidth) });
        pageRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ProductPageWidth) });
        pageRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(sideWidth) });
        var leftSideBorder = SideBorder(sideWidth);
        var rightSideBorder = SideBorder(sideWidth);
        Grid.SetColumn(leftSideBorder, 0);
        // The control itself fills the middle column between the two dimmed strips.
        Grid.SetColumn(this, 1);
        Grid.SetColumn(rightSideBorder, 2);
        pageRoot.Children.Add(leftSideBorder);
        pageRoot.Children.Add(this);
        pageRoot.Children.Add(rightSideBorder);
        
        _popup = new Popup { XamlRoot = App.XamlRoot };
        // Tapping outside does not dismiss this popup.
        _popup.IsLightDismissEnabled = false;
        _popup.Child = pageRoot;
        _popup.VerticalOffset = 0;
        _popup.HorizontalOffset = 0;
        _popup.IsOpen = true;
    }

    /// <summary>
    /// A 70% opaque black strip of the given width, as tall as the page.
    /// </summary>
    private Border SideBorder(double side) {
        return new Border() {
            BorderThickness = new Thickness(0),
            Background = ColorUtils.ColorBlack,
            Width = side,
            Height = ProductPageHeight,
            Opacity = .7
        };
    }

    public string Title {
        get {
            if (_product == null) {
                return string.Empty;
            }
            // Name and identifier joined by one space.
            return $"{_product.name__v} {_product.product_identifier__v}";
        }
    }

    public string CloseButtonTitle {
        get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE,
                   MessageCatalogConstants.MSG_CAT_COMMON, "Close"); }
    }

    /// <summary>
    /// Sizes are read from the window bounds at load time.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e) {
        ProductInfoGrid.Width = ProductPageWidth;
        ProductInfoGrid.Height = ProductPageHeight;
    }

    private double ProductPageWidth {
        // Seven eighths of the window width, less a page margin on each side.
        get { return ((App.Window.Bounds.Width*7)/8) - 2*TortenexPage.PageMargin; }
    }

    private double ProductPageHeight {
        get { return App.Window.Bounds.Height; }
    }

    private void PopupClosedAction() {
        if (_popup != null) {
            _popup.IsOpen = false;
        }
    }

    private void GoToTab(IProductInfoTab tabInfo) {
        if (tabInfo == null) {
            return;
        }
        
        if (tabInfo == _currentInfoTab) {
            return;
        }

        // The three calls run in this order for every tab switch; a null content result still
        // makes the tab current, with ContentHolder left empty.
        tabInfo.PreGetContent();
        
        var theNext = tabInfo.GetContentUI();
        
        tabInfo.PostGetContent();
        
        // Clearing first keeps at most one tab's content in the holder.
        ContentHolder.Children.Clear();
        if (theNext != null) {
            ContentHolder.Children.Add(theNext);
        }

        _currentInfoTab = tabInfo;
    }

    private bool PrepareAndAddToActiveTab(IProductInfoTab infoTab, bool isSelected) {
        if (infoTab == null) {
            return false;
        }

        // A tab that refuses gets no header and returns false, so it can never become the first
        // shown tab.
        if (infoTab.IsAllowedToShowTabInfo()) {
            var item = new VMSunrisebarItem() {
                Name = infoTab.TabTitle,
                Header = infoTab.TabTitle,
                CommandPath = "OpenTabCommand",
                CommandParameter = infoTab,
                IsSelected = isSelected
            };
            VMSunrisebar.SunrisebarHeaders.Add(item);
            return true;
        }
        
        return false;
    }

    private void ClosePaneButton_OnClick(object sender, RoutedEventArgs e) {
        ClosePopup();
    }
}
