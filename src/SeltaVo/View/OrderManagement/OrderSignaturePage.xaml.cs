/*
 * Shows an order for signing: navigation passes a VMOrder, which becomes the DataContext, and an
 * initializer builds the VOrderPage whose visible sections fill the header list. Page_Loaded and
 * LoadPage can finish in either order, so each checks what the other sets, and the one that runs
 * second builds the header sections. Tapping the sign area opens a popup whose strokes are stored
 * as RawSignature and shown as an image. The selector bar switches between header and lines; the
 * lines list is built on first use and its width adjusted on each layout pass. A second class
 * renders a wholesaler field as a combo box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using EventArgs = System.EventArgs;
using System.Threading.Tasks;
using SeltaVo.Common;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Views;

namespace SeltaVo.View.OrderManagement
{
    /// <summary>
    ///     Pagina para agregar firma a la orden antes de sincronizar
    /// </summary>
    public sealed partial class OrderSignaturePage : Page, IModalPage
    {
        private VMOrder _vm;        
        /// <summary>
        /// Stays null until LoadPage finishes; the header build, tab switching and layout handler
        /// all read it.
        /// </summary>
        private VOrderPage _tortenexOrderPage;
        private TapToSignPopup _tapToSign;
        private Type _pageType;
        private object _parameter;
        /// <summary>
        /// Set only when the lines tab is first built; until then OrderLinesGrid_LayoutUpdated does
        /// nothing.
        /// </summary>
        private ListView _linesListView;
        private OrderSignaturePageResult _orderSignaturePageResult;
        /// <summary>
        /// Tells LoadPage whether the header list is ready for sections; set at the end of
        /// Page_Loaded.
        /// </summary>
        private bool _isPageLoaded;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public OrderSignaturePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            TitleTextBlock.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGN,
                MessageCatalogConstants.MSG_CAT_TABLET, "Sign");
            MenuItemOrderHeader.Text = MessageManager.getMessageCatalogWithDefault("ORDER_HEADER", "ORDER_MANAGEMENT", "Order Header");
            MenuItemOrderLines.Text = _metadataProvider.GetDescribeObjectResult("order_line__v")?.LabelPlural;
            MenuItemOrderHeader.IsSelected = true;

            appBarAccept.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ACCEPT,
                MessageCatalogConstants.MSG_CAT_TABLET, "Accept");
            appBarCancel.Content = MessageManager.getMessageCatalogWithDefault("CANCEL",
                MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            // Let's make sure the controls are good for the screen readers
            AutomationProperties.SetName(appBarAccept, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ACCEPT,
                MessageCatalogConstants.MSG_CAT_TABLET, "Accept"));
            AutomationProperties.SetName(appBarCancel, MessageManager.getMessageCatalogWithDefault("CANCEL",
                MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"));

            // The signature area keeps a 4:1 ratio taken from its width at load, e.g. 800 wide
            // gives 200 high; it is not recomputed on resize.
            var height = GridTapToSign.ActualWidth / 4;
            GridTapToSign.Height = height;
            TapToSignText.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGN,
                MessageCatalogConstants.MSG_CAT_TABLET, "Sign");
            
            // The flag is set before the field is checked, so if LoadPage has already assigned
            // _tortenexOrderPage the sections are built here, otherwise LoadPage builds them.
            _isPageLoaded = true;
            if (_tortenexOrderPage != null)
                BuildHeaderSections();
        }

        private void BuildHeaderSections()
        {
            foreach (TortenexSection section in _tortenexOrderPage.VSections)
            {
                // Hidden sections are skipped, and a section whose builder returns null adds
                // nothing.
                if (section.ToRender() == Visibility.Visible)
                {
                    var sectionUi = section.BuildToggleSection(new Thickness(10, 0, 0, 10), null,
                        false, TypographyThemeResourceKey.Title1);
                    if (sectionUi != null)
                        OrderView.Items.Add(sectionUi);
                }
            }
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            _pageType = e.SourcePageType;
            _parameter = e.Parameter;
            _vm = _parameter as VMOrder;
            // The view model is bound before the await, so bindings have it while the initializer
            // runs.
            DataContext = _vm;

            await LoadPage();
        }

        private async Task LoadPage()
        {
            _vm = _parameter as VMOrder;
            DataContext = _vm;

            var orderSignaturePageInitializer = new OrderSignaturePageInitializer();
            var pageResult = await orderSignaturePageInitializer.NavigateToPage(_pageType, _parameter);
            // The result must be an OrderSignaturePageResult, because its VOrderPage is read on
            // the next line.
            _orderSignaturePageResult = pageResult as OrderSignaturePageResult;
            // The header sections and the tab handlers read _tortenexOrderPage, so they rely on
            // this assignment having completed.
            _tortenexOrderPage = _orderSignaturePageResult.VOrderPage;
            // Controls are initialised before any section UI is built from this page.
            _tortenexOrderPage.InitControls(false);
            if (_isPageLoaded)
                BuildHeaderSections();
        }

        protected override async void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            var orderSignaturePageInitializer = new OrderSignaturePageInitializer();
            // Hands back the result saved by LoadPage so the initializer can handle leaving the
            // page.
            await orderSignaturePageInitializer.NavigateFromPage(_orderSignaturePageResult);
        }

        private void TapToSign_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // The popup opens with the current RawSignature, so an earlier signature is shown for
            // editing; a new popup and subscription are made on each tap.
            _tapToSign = new TapToSignPopup(_vm, _vm.RawSignature, false);
            _tapToSign.EventClose += tapToSign_EventAccept;
            _tapToSign.Show();
        }
        
        private async void tapToSign_EventAccept(object sender, EventArgs e)
        {
            // Runs on the popup's close event, so whatever strokes the popup returns on close
            // replace the stored signature.
            _vm.RawSignature = _tapToSign.GetStrokes();

            // An empty stroke string means no signature: the prompt comes back, the image is
            // removed and the receipt checkbox is cleared.
            if (_vm.RawSignature == string.Empty)
            {
                SignatureViewbox.Visibility = Visibility.Collapsed;
                TapToSignText.Visibility = Visibility.Visible;
                RequestReceiptCheckBox.IsChecked = false;
                SignatureViewbox.Child = null;
            }
            else
            {
                // Turns the stored stroke string into an image for display in the viewbox.
                Image image = await TortenexSignaturePageField.StringToImage(_vm.RawSignature);
                SignatureViewbox.Child = image;
                SignatureViewbox.Visibility = Visibility.Visible;
                TapToSignText.Visibility = Visibility.Collapsed;
            }            
        }


        private void RequestReceiptCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            if (checkBox == null)
            {
                return;
            }

            // Only checking the box runs the command, with the checkbox as its parameter;
            // unchecking, including the reset in tapToSign_EventAccept, does nothing here.
            if (checkBox.IsChecked.GetValueOrDefault())
            {
                _vm.ShowMenuFlyoutCommand.Execute(checkBox);
            }
        }

        private void LanguageListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only when nothing is selected yet and the view model has a language; IndexOf
            // gives -1 for a language not in Languages, which leaves the list unselected.
            if (LanguageListBox.SelectedIndex < 0 && _vm.SelectedLanguage != null)
            {
                LanguageListBox.SelectedIndex = _vm.Languages.IndexOf(_vm.SelectedLanguage);
            }
        }

        private void OrderLinesGrid_LayoutUpdated(object sender, object e)
        {
            OrderLineRelatedList list = _tortenexOrderPage?.VRelatedLists.FirstOrDefault(x =>
                x.DescribeControl.ObjectName == "order_line__v") as OrderLineRelatedList;

            if (list != null && _linesListView != null)
            {
                // Takes the larger of the rest-columns width and the space left beside the first
                // column, e.g. max(600, 1000 - 300) = 700; header and items get the same minimum
                // so columns line up.
                var maxWidth = Math.Max(list.RestColumnsWidth, (int)OrderBody.ActualWidth - list.FirstColumnWidth);
                var scrollViewer = _linesListView.GetFirstDescendantOfType<ScrollViewer>();
                // The list's template may not be applied yet, in which case there is nothing to
                // size.
                if (scrollViewer == null)
                    return;
                Grid topHeader = scrollViewer.TopHeader as Grid;
                if (topHeader != null)
                    topHeader.MinWidth = maxWidth;
                
                var presenter = ViewUtils.FindChildControl<ItemsPresenter>(_linesListView, "ScrollViewerItemsPresenter");
                if (presenter != null)
                {
                    presenter.MinWidth = maxWidth;
                }
            }
        }

        private void HeaderSelector_OnSelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
        {
            if (HeaderSelector.SelectedItem == MenuItemOrderHeader)
            {
                OrderLinesGrid.Visibility = Visibility.Collapsed;
                OrderView.Visibility = Visibility.Visible;
            }
            else
            {
                OrderView.Visibility = Visibility.Collapsed;
                OrderLinesGrid.Visibility = Visibility.Visible;

                // An empty grid means the lines list has not been built yet, so the build happens
                // once per page.
                if (OrderLinesGrid.Children.Count == 0)
                {
                    var relatedList =
                        _tortenexOrderPage.VRelatedLists.FirstOrDefault(x =>
                            x.DescribeControl.ObjectName == "order_line__v");

                    if (relatedList != null)
                    {
                        // The flag is set before buildFullRelatedList so the list is built for
                        // this page.
                        if (relatedList is OrderLineRelatedList)
                        {
                            (relatedList as OrderLineRelatedList).IsFromOrderSigaturePage = true;
                        }
                        var stack = relatedList.buildFullRelatedList(true) as StackPanel;

                        if (stack != null && stack.Children.Count > 0)
                        {
                            UIElement listView = stack.Children[0];

                            _linesListView = listView as ListView;

                            // A XAML element can have only one parent, so the list view is
                            // detached from the stack before it is added to the grid.
                            stack.Children.Clear();

                            OrderLinesGrid.Children.Add(listView);
                        }
                    }
                }
            }
        }
    }

    internal class OrderWholeSalerPageField : TortenexLinkLabel
    {
        public OrderWholeSalerPageField(SeltaVo.View.Metadata.DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // A read-only field keeps the base link-label control.
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            // Gives no control when the parent page's DataContext is not a VMOrder.
            var vm = Parent.ParentPage.DataContext as VMOrder;

            if (vm == null)
                return null;

            var combobox = new ComboBox();
            combobox.Style = Microsoft.UI.Xaml.Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style;
            
            // A required field with exactly two wholesalers gets a disabled combo box.
            if (VMField.IsRequired && vm.WholeSalers.Count == 2)
                combobox.IsEnabled = false;

            AutomationProperties.SetAutomationId(combobox, GetAutomationId());
            combobox.ItemsSource = vm.WholeSalers;
            // The field binding drives SelectedValue, which is read from each item's "id"
            // property.
            combobox.SetBinding(Selector.SelectedValueProperty, PageFieldBinding);
            combobox.SelectedValuePath = "id";

            return combobox;
        }
    }
}
