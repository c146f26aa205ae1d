/*
 * Builds the order history tab for one product and account: a header row of sortable column
 * buttons above a list bound to HistoryEntries. The first read of HistoryEntries loads the entries
 * lazily. It queries the order lines for the product, then the orders those lines point to within
 * the account, and pairs each line with its order. Column labels come from field metadata, and
 * each column key ("object.field") maps to a sort accessor; the order-date accessor is also the
 * default. PreGetContent applies the default ascending sort. Each header click flips that column's
 * direction and re-sorts the same collection in place, so the bound list refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using static SeltaVo.View.Utility.ColorUtils;

namespace SeltaVo.View.ProductInformation
{
    // This class is responsible for rendering the "Histories" tab in the Product Info.
    public class ProductInfoHistories : IProductInfoTab
    {
        /// <summary>
        /// When null, GetContentUI returns null and GetHistories returns no entries.
        /// </summary>
        private MProduct _product;
        /// <summary>
        /// Total width of the grid, header and list; the header divides it equally among the
        /// labelled columns.
        /// </summary>
        private double _expectedWidth;

        /// <summary>
        /// Stays null until HistoryEntries is first read, and that one collection is reused
        /// afterwards, so the two queries run at most once per instance.
        /// </summary>
        private ObservableCollection<ProductInfoHistoryEntry> _historyEntries = null;
        /// <summary>
        /// The header whose sort arrows are currently shown. Only this one is reset when a
        /// different header is clicked.
        /// </summary>
        private TortenexSunriseHeader _lastClickedheaderButton;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        // Field keys mapped to the labels shown in the header
        private Dictionary<string, string>  _nameLabels       = new Dictionary<string, string>();
        // Sorting in History Entry
        private Dictionary<string, Func<ProductInfoHistoryEntry, object>> _getFieldFunc = new Dictionary<string, Func<ProductInfoHistoryEntry, object>>();
        /// <summary>
        /// A null account id becomes empty, and an empty account id makes GetHistories return no
        /// entries.
        /// </summary>
        private string _accountId;

        // CONSTRUCTOR 
        public ProductInfoHistories(MProduct product, string acctId, double width)
        {
            _accountId = acctId ?? string.Empty;
            _product = product;
            // The labels and sort accessors must exist before GetContentUI builds the header and
            // before any Sort call.
            BuildClassNamesLabels();
            _expectedWidth = width;
        }

        // Returns if the tab should display its information or not.
        public bool IsAllowedToShowTabInfo()
        {
            // The tab is always shown, whatever the product or account.
            return true;
        }

        // Returns the control to be displayed as the mean tab content
        public FrameworkElement GetContentUI()
        {
            // With no product this returns null, not an empty grid.
            if (_product == null)
            {
                return null;
            }

            Grid content = new Grid
            {
                MinHeight = 560,
                Width = _expectedWidth,
                Background = ColorWhite
            };

            // The header row sizes to its content and the list takes the remaining height.
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });


            FrameworkElement header = HistoryHeader();
            content.Children.Add(header);
            Grid.SetRow(header, 0);

            FrameworkElement history = HistoryListView();
            content.Children.Add(history);
            Grid.SetRow(history, 1);

            // Lets bindings inside the grid resolve against this tab's public properties.
            content.DataContext = this;

            return content;
        }

        // Tab Title
        public string TabTitle
        {
            get
            {
                // Reading OrderHistoryCount loads the entries, so fetching the title can run both
                // queries if they have not run yet.
                return String.Format(
                        MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_OM_ORDER_HISTORY_WITH_COUNT,
                            MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT,
                            "Order History ({0})"
                        ),
                        OrderHistoryCount
                    );
            }
        }

        // Pre Processing before rendering: applies the default sort
        public void PreGetContent()
        {
            // An empty key has no accessor, so CorrespondingData falls back to the order date. The
            // result is an ascending date sort, which also triggers the first load of the entries.
            Sort(string.Empty, true);
        }

        // Post Processing after its rendering
        public void PostGetContent()
        {
        }

        // Returns the width of the histories header
        public GridLength HistoryColumnWidth
        {
            get
            {
                // No labels means the metadata had none of the four fields. Returning zero here
                // avoids dividing by zero; with labels, a width of 800 and 4 labels gives 200 per
                // column.
                if (_nameLabels.Count == 0)
                {
                    return new GridLength(0);
                }
                return new GridLength(_expectedWidth / _nameLabels.Count);
            }
        }

        // Returns the entries
        public ObservableCollection<ProductInfoHistoryEntry> HistoryEntries
        {
            get
            {
                if (_historyEntries == null)
                {
                    _historyEntries = GetHistories();
                }
                return _historyEntries;
            }
        }

        // Fills the header labels from the field metadata and registers the sort accessors
        private void BuildClassNamesLabels()
        {
            // Fields with no metadata are left out of the header, so the header can have fewer
            // than four columns. The sort accessors below are still registered for all four.
            _nameLabels.Clear();
            AddToDictionary("order_date__v", "order__v");
            AddToDictionary("quantity__v", "order_line__v");
            AddToDictionary("net_amount__v", "order_line__v");
            AddToDictionary("order_status__v", "order__v");

            _getFieldFunc.Clear();
            // The keys use the same "object.field" form as the labels. That form becomes each
            // header button's Name and reaches Sort as the key.
            AddToGetFieldFunc("order_date__v", "order__v", GetEntryDate, true);
            AddToGetFieldFunc("quantity__v", "order_line__v", GetEntryQuantity);
            AddToGetFieldFunc("net_amount__v", "order_line__v", GetEntryNetAmount);
            AddToGetFieldFunc("order_status__v", "order__v", GetEntryStatus);
        }

        private void AddToGetFieldFunc(string field, string sobjName, Func<ProductInfoHistoryEntry, object> func, bool makeDefault = false)
        {
            // Dictionary.Add throws on a duplicate key, so each field can be registered only once,
            // and only one call may pass makeDefault.
            _getFieldFunc.Add($"{sobjName}.{field}", func);
            if (makeDefault)
            {
                // Sorting uses this accessor for any key that has no entry of its own.
                _getFieldFunc.Add("DefaultEntry", func);
            }
        }

        // Adds a new element to the _nameLabels dictionary
        private void AddToDictionary(string field, string sobjName)
        {
            // The label is taken from the field's metadata, and the field only becomes a column if
            // metadata is found.
            global::Metadata.SeltaVo.Metadata.VaultObject.Field fld = _metadataProvider.GetObjectField(field, sobjName, true);
            if (fld != null)
            {
                _nameLabels.Add($"{sobjName}.{field}", fld.Label);
            }
        }

        // Returns the ListView that contains the listed histories entries
        private FrameworkElement HistoryListView()
        {
            TortenexListView historyListView = new TortenexListView
            {
                Name = "HistoryListViewHolder",
                SelectionMode = Microsoft.UI.Xaml.Controls.ListViewSelectionMode.None,
                IsSwipeEnabled = true,
                ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0),
                MinHeight = 560,
                Width = _expectedWidth,
                DataContext = this
            };

            // The binding is OneWay to the same ObservableCollection that Sort clears and refills.
            // The list therefore updates through collection-change notifications, without any
            // property-change event.
            historyListView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding
            {
                Path = new PropertyPath("HistoryEntries"),
                Mode = BindingMode.OneWay
            });
            historyListView.ItemTemplate = Application.Current.Resources["ProductInfoHistoryEntryDataTemplate"] as DataTemplate;

            return historyListView;
        }

        // Returns all the history entries using the OrderLine and Order Queries
        private ObservableCollection<ProductInfoHistoryEntry> GetHistories()
        {
            ObservableCollection<ProductInfoHistoryEntry> productInfoHistoryEntries = new ObservableCollection<ProductInfoHistoryEntry>();
            // Without a product or an account id, nothing is queried and the list stays empty.
            if (_product == null || string.IsNullOrEmpty(_accountId))
            {
                return productInfoHistoryEntries;
            }

            // Get OrderLine Query
            IDataService orderLineService = DataServiceFactory.GetInstance();
            orderLineService.ObjectName = "order_line__v";
            orderLineService.SelectFields = new HashSet<string>() { "order__v", "quantity__v", "net_amount__v" };
            // Selects every order line for this product, whatever the account; the account filter
            // is applied later, on the order query.
            orderLineService.WhereClause = $"product__v = '{_product.id}'";
            orderLineService.Execute(true);

            // No OrderLine
            if (orderLineService.GetSObjects().Count == 0) 
            {
                return productInfoHistoryEntries;
            }

            // Retrieve the Order Ids of the OrderLines
            List<MOrderLine> validOrderLines = orderLineService.GetSObjects().OfType<MOrderLine>().Where(orderLine => orderLine.order__v.IsSomething(true)).ToList();
            HashSet<string> orderIds = validOrderLines
                                        .Select(orderLine => orderLine.order__v)
                                        .ToHashSet();

            // Order Query
            string StoredOrderIds = StringUtils.ToCommaSeperated(orderIds);
            IDataService orderService = DataServiceFactory.GetInstance();
            orderService.ObjectName = "order__v";
            orderService.SelectFields = new HashSet<string>() { "id", "order_date__v", "order_status__v", "local_currency__sys" };
            // Ids longer than 20 characters are also matched against mobile_id__v, but only when
            // that field is defined. For example, ids {"A1", a 30-character id} give "id in (both)
            // OR mobile_id__v IN (the 30-character one)". The whole condition is still limited to
            // this account.
            if (_metadataProvider.GetFieldDefn("order__v", "mobile_id__v", true) != null 
                && orderIds.Any(x => x != null && x.Length > 20)) 
            {
                string mobileOrderIds = StringUtils.ToCommaSeperated(orderIds.Where(x => x != null && x.Length > 20));
                orderService.WhereClause = $"(id in {StoredOrderIds} OR mobile_id__v IN {mobileOrderIds}) and account__v = '{_accountId}'";      
            } 
            else
            {
                orderService.WhereClause = $"id in {StoredOrderIds} and account__v = '{_accountId}'";
            }
            
            orderService.Execute(true);
            // Used to go from the ORDER ID -> ORDER
            Dictionary<string, MOrder> id2Order = orderService.GetSObjects().OfType<MOrder>().ToDictionarySafe(order => order.id, order => order);
            // Create history entries
            foreach (MOrderLine orderLine in validOrderLines)
            {
                // Couldn't find the order. Continue
                if (!id2Order.TryGetValue(orderLine.order__v, out MOrder order))
                {
                    continue;
                }

                // The date, status and culture come from the order; the quantity and net amount
                // come from the line.
                productInfoHistoryEntries.Add(new ProductInfoHistoryEntry(
                                                        order.order_date__v,
                                                        order.order_status__v,
                                                        orderLine.LineQuantity,
                                                        orderLine.net_amount__v,
                                                        order.GetCultureInfo()
                                            ));
            }
            return productInfoHistoryEntries;
        }

        // Returns the header of the table
        private FrameworkElement HistoryHeader()
        {
            Grid HistoriesHeader = new Grid
            {
                Width = _expectedWidth
            };
            
            int column = 0;
            foreach (KeyValuePair<string, string> historyElement in _nameLabels) 
            {
                // Every column gets the same width from HistoryColumnWidth, one share per label.
                HistoriesHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = HistoryColumnWidth });

                // The button's Name is the "object.field" key, which btn_Click later passes to
                // Sort.
                TortenexSunriseHeader headerBtn = HeaderButton(historyElement.Value, historyElement.Key);
                HistoriesHeader.Children.Add(headerBtn);

                Grid.SetColumn(headerBtn, column);

                column = column + 1;
            }

            return HistoriesHeader;
        }

        // Creates the button for the header and associates the function to be called after pressing
        private TortenexSunriseHeader HeaderButton(string label, string btnName)
        {
            // Tag stores the direction of this column's last sort. It starts as null, so the first
            // click on a column sorts ascending.
            TortenexSunriseHeader headerButton = new TortenexSunriseHeader
            {
                HeaderClick = btn_Click,
                Name = btnName,
                Header = label,
                Tag = null
            };
            return headerButton;
        }

        // Called when the a given header button is clicked. Used to sort all the entries based on the criteria specified
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve the sender
            if (!(sender is Button headerButton))
            {
                return;
            }

            // Retrieve the header used
            if (!(headerButton.Parent is TortenexSunriseHeader header))
            {
                return;
            }

            // Reset last pressed button
            if (_lastClickedheaderButton != null && header != _lastClickedheaderButton)
            {
                _lastClickedheaderButton.ShowSortUp = false;
                _lastClickedheaderButton.ShowSortDown = false;
            }
            _lastClickedheaderButton = header;

            // Determine order & settings
            bool ascending = true;
            // First click: Tag is null, so ascending is true. Next click on the same header: Tag
            // is true, so ascending becomes false.
            if (header.Tag is bool)
            {
                ascending = !(bool) header.Tag;
            }
            header.Tag = ascending;
            header.ShowSortUp = ascending;
            header.ShowSortDown = !ascending;

            // Sort entries
            Sort(header.Name, ascending);
        }

        // The number of entries we have
        public int OrderHistoryCount
        {
            get
            {
                // Reading this loads the entries, and runs the queries, if they have not been
                // loaded yet.
                return HistoryEntries.Count;
            }
        }

        // Sorts the entries in ascending or descending order, based on the column element itself.
        public void Sort(string key, bool ascending)
        {
            if (HistoryEntries == null)
            {
                return;
            }

            // ToList materialises the sorted order before the Clear below. The query reads
            // HistoryEntries lazily, so without it, clearing first would leave an empty collection
            // to sort.
            List<ProductInfoHistoryEntry> sortedEntries = ascending ?
                HistoryEntries.OrderBy(y => CorrespondingData(y, key)).ToList() :
                HistoryEntries.OrderByDescending(y => CorrespondingData(y, key)).ToList();

            // Clearing and re-adding the same collection raises change notifications, so the bound
            // list redraws in the new order.
            HistoryEntries.Clear();

            foreach (ProductInfoHistoryEntry entry in sortedEntries)
            {
                HistoryEntries.Add(entry);
            }
        }

        private object GetEntryDate(ProductInfoHistoryEntry entry)
        {
            if (entry.OrderDate.HasValue)
            {
                return entry.OrderDate.Value;
            }
            // Entries with no date sort as DateTime.MinValue, which puts them first when ascending
            // and last when descending.
            return DateTime.MinValue;
        }

        private object GetEntryNetAmount(ProductInfoHistoryEntry entry)
        {
            return entry.NetAmount;
        }

        private object GetEntryQuantity(ProductInfoHistoryEntry entry)
        {
            return entry.Quantity;
        }

        private object GetEntryStatus(ProductInfoHistoryEntry entry)
        {
            // A null status is sorted as an empty string.
            return entry.Status ?? string.Empty;
        }

        // Retrieve the desired information from the list. The information will be sorted based on what we are returning
        private object CorrespondingData(ProductInfoHistoryEntry entry, string key)
        {
            // Unknown keys, including the empty key from PreGetContent, use the date accessor.
            // Within one column all keys have the same boxed type, so the default comparer
            // compares them.
            if (_getFieldFunc.ContainsKey(key)) 
            {
                return _getFieldFunc[key](entry);
            }
            // BuildClassNamesLabels always registers "DefaultEntry", so this lookup finds an
            // accessor once the constructor has run.
            return _getFieldFunc["DefaultEntry"](entry);
        }
    }
}
