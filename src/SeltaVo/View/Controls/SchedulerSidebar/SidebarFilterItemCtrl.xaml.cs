/*
 * Edits one sidebar filter row through three controls: a grouped field picker, an operator combo
 * box and a value control. When the control loads, it finds the enclosing SidebarFilterCtrl in the
 * visual tree and takes the SidebarFilterItem from DataContext. It then builds the picker and the
 * other controls from a copy of that item. Choosing a field rebuilds the operator list and the
 * value control, and each change writes back into FilterItem through UpdateData. An operator
 * change also notifies the parent, so ParentCtrl must be found during Loaded before any of the
 * other methods run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.UI;
using static System.Runtime.CompilerServices.RuntimeHelpers;


namespace SeltaVo.View.Controls.SchedulerSidebar
{
    public sealed partial class SidebarFilterItemCtrl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Index into the current filter type's operator list; setting it raises PropertyChanged.
        /// </summary>
        private int _selectedOperatorIndex;

        /// <summary>
        /// This is the DataContext object itself, assigned during Loaded, and the methods below
        /// change it in place.
        /// </summary>
        public SidebarFilterItem FilterItem { get; set; }
        /// <summary>
        /// Reads and writes the picker directly; it is null when nothing is selected.
        /// </summary>
        public SidebarFilterItem SelectedFieldItem { get => cmbField.SelectedItem as SidebarFilterItem; set { cmbField.SelectedItem = value;} }
        public int SelectedOperatorIndex
        {
            get => _selectedOperatorIndex ;
            set
            {
                _selectedOperatorIndex = value;
                OnPropertyChanged(nameof(SelectedOperatorIndex));
            }
        }
        public double PanelWidth { get; set; }
        public Scheduler.SidebarFilterCtrl ParentCtrl { get; private set; }

        public bool IsMccpFilter => FilterItem.IsMccpItem;

        public SidebarFilterItemCtrl()
        {
            this.InitializeComponent();
            // These paths name, in turn, the property that marks header rows, the text shown in
            // the list, and the "category - field" text shown for the selected item.
            cmbField.IsHeaderMemberPath = nameof(SidebarFilterItem.IsGroupHeader);
            cmbField.DisplayMemberPath = nameof(SidebarFilterItem.PropertyNameLabel);
            cmbField.SelectedTextPath = nameof(SidebarFilterItem.GroupAndDisplayLabel);
        }

        public void InitializeAvailableFields(SidebarFilterItem filterItem)
        {
            // The parent decides which fields are offered for this filter kind and the given item.
            List<SidebarFilterItem> availableFilterLines = ParentCtrl.GetAvailableFilterLines(IsMccpFilter, filterItem)?.ToList();
            availableFilterLines = AddCategoriesForDisplay(availableFilterLines, filterItem);
            // The operator list and value are cleared before the field list is replaced, so they
            // never show data for an earlier field.
            cmbOperator.ItemsSource = null;
            filterValueCtrl.ClearValue();
            cmbField.PlaceholderText = ParentCtrl.AddFilterString;
            cmbField.ItemsSource = availableFilterLines;
            // Matched by table and property, because the list holds different instances from the
            // passed item; if nothing matches, the picker shows its placeholder.
            cmbField.SelectedItem = availableFilterLines.FirstOrDefault(x => x.EqualsTableAndProperty(filterItem));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ParentCtrl = GetParentSidebarFilterCtrl();
            FilterItem = (this.DataContext as SidebarFilterItem);
            // The controls are built from a copy, so FilterItem itself only changes through
            // UpdateData.
            SidebarFilterItem clonedFilterItem = new SidebarFilterItem(FilterItem); 
            InitializeAvailableFields(clonedFilterItem);
            UpdateControlFromData(clonedFilterItem);

            // Subscribed after the first fill; from then on each value-control change is written
            // into FilterItem.
            this.filterValueCtrl.PropertyChanged += FilterValueCtrl_PropertyChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.filterValueCtrl.PropertyChanged -= FilterValueCtrl_PropertyChanged;
        }

        private void FilterValueCtrl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GetDataFromControl();
        }

        public void UpdateControlFromData(SidebarFilterItem filterItem)
        {
            if (filterItem == null)
            {
                return;
            }

            SidebarFilterBaseType filteredType = filterItem.GetFilterType();
            if (SelectedFieldItem == null || filteredType == null)
            {
                // Hide the operator and value controls if no field has been selected yet.
                cmbOperator.Visibility = Visibility.Collapsed;
                filterValueCtrl.Visibility = Visibility.Collapsed;
                return;
            }

            cmbOperator.Visibility = Visibility.Visible;
            cmbOperator.PlaceholderText = string.Empty;
            filterValueCtrl.Visibility = Visibility.Visible;

            // Operators
            cmbOperator.ItemsSource = filteredType?.Operators.Select(op => SidebarFilterConstants.ConvertOperatorString(op, true)).ToList() ?? [];
            // FindIndex gives -1 when the item's operator is not in the list, which leaves no
            // operator selected.
            SelectedOperatorIndex = filteredType.Operators.FindIndex(x => x == filterItem.Oper);

            this.filterValueCtrl.Initialize(filterItem, filteredType);
            
            // Copies the given item (the clone or the picked field) into the bound FilterItem.
            FilterItem.UpdateData(filterItem);
        }

        public SidebarFilterItem GetDataFromControl()
        {
            int rowIndex = -1;
            string input = filterValueCtrl.GetComparedDataFromCtrl(out rowIndex);
            
            // The existing operator is kept unless the combo index is in range. Combo items were
            // built in the same order as Operators. For example, with operators [a, b, c], index 1
            // gives b, while index -1 keeps the current one.
            string oper = FilterItem.Oper;

            SidebarFilterBaseType filteredType = FilterItem.GetFilterType();
            if (cmbOperator.SelectedIndex >= 0 && cmbOperator.SelectedIndex < filteredType.Operators.Count)
            {
                oper = filteredType.Operators[cmbOperator.SelectedIndex];
            }

            // Table and property stay as they are; only the value, operator and row index come
            // from the controls.
            FilterItem.UpdateData(FilterItem.TableName, FilterItem.PropertyName, input, oper, rowIndex);
            return FilterItem;
        }

        private void cmbField_DropDownOpened(object sender, object e)
        {
            // Each opening rebuilds the list from a fresh copy, so it reflects what the parent
            // returns at that moment.
            SidebarFilterItem clonedFilterItem = new SidebarFilterItem(FilterItem); 
            InitializeAvailableFields(clonedFilterItem);
            UpdateControlFromData(clonedFilterItem);
        }

        private void cmbField_SelectionChanged(object sender, ValuePickerWithGroupsSelectionChangedEventArgs e)
        {
            if (FilterItem == null)
            {
                return;
            }
            
            // FilterItem takes the selected field's data here only when it names a different table
            // or property.
            if (!FilterItem.EqualsTableAndProperty(SelectedFieldItem))
            {
                FilterItem.UpdateData(SelectedFieldItem);
            }
            UpdateControlFromData(SelectedFieldItem);
        }

        private void cmbOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetDataFromControl();
            // The parent learns which row changed and whether it belongs to the MCCP set.
            ParentCtrl.NotifyFieldChanged(IsMccpFilter, FilterItem);
        }

        private Scheduler.SidebarFilterCtrl GetParentSidebarFilterCtrl()
        {
            // Climbs one parent per step and returns the nearest SidebarFilterCtrl ancestor, or
            // null once the root is passed.
            DependencyObject parent = this;
            while (parent != null)
            {
                parent = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(parent);
                if (parent is Scheduler.SidebarFilterCtrl elem)
                {
                    return elem;
                }
            }

            return null;
        }

        /// <summary>
        /// Groups fields under header rows, in the order of categoriesToAdd. Fields whose table is
        /// not listed are dropped, and empty categories get no header. Example: [address.city,
        /// account.name, other.x] becomes [account header, account.name, address header,
        /// address.city].
        /// </summary>
        List<SidebarFilterItem> AddCategoriesForDisplay(List<SidebarFilterItem> availableFields, SidebarFilterItem currentFilterItem = null)
        {
            var currentProduct = currentFilterItem?.MCCP?.GetProduct();
            var currentChannel = currentFilterItem?.MCCP?.GetChannel();
            string multichannelLabel = currentChannel?.Model?.channel_label__v ?? MessageManager.getMessageCatalogWithDefault("MCCP_CHANNEL", "Multichannel", "Channel");
            // The product header reads "Product @ Channel" only when both are found; otherwise it
            // is an empty string.
            string header = currentProduct != null && currentChannel != null ? $"{currentProduct.ProductName} @ {multichannelLabel}" : string.Empty;
            (string, string)[] categoriesToAdd =
            [("account__v", SidebarFilterConstants.GetLocalizedTableName("account__v")),
            ("address__v", SidebarFilterConstants.GetLocalizedTableName("address__v")),
            ("tsf__v", SidebarFilterConstants.GetLocalizedTableName("tsf__v")),
            ("child_account__v", SidebarFilterConstants.GetLocalizedTableName("child_account__v")),
            ("childaccount_tsf__v", SidebarFilterConstants.GetLocalizedTableName("childaccount_tsf__v")),
            ("mc_cycle_plan_target__v", MessageManager.getMessageCatalogWithDefault("TARGET", "Multichannel", "Target")),
            ("mc_cycle_plan_channel__v", multichannelLabel),
            ("mc_cycle_plan_product__v", header) ];

            // ToDictionary needs distinct keys; the table names above are distinct.
            var categoryForTable = categoriesToAdd.ToDictionary(c => c.Item1, c => c.Item2);
            var objectsByCategory = categoriesToAdd.ToDictionary(c => c.Item1, _ => new List<SidebarFilterItem>());

            foreach (var sidebarItem in availableFields)
            {
                if (objectsByCategory.TryGetValue(sidebarItem.TableName, out var list))
                {
                    // The label is set on the item returned by the parent, not on a copy.
                    sidebarItem.GroupAndDisplayLabel = $"{categoryForTable[sidebarItem.TableName]} - {sidebarItem.PropertyNameLabel}";
                    list.Add(sidebarItem);
                }
            }

            List<SidebarFilterItem> itemsToAdd = new();
            foreach (var category in categoriesToAdd)
            {
                var (tableName, categoryName) = (category.Item1, category.Item2);
                if (objectsByCategory[tableName].Any())
                {
                    itemsToAdd.Add(SidebarFilterItem.CreateHeaderItem(tableName, categoryName));
                    itemsToAdd.AddRange(objectsByCategory[tableName]);
                }
            }

            return itemsToAdd;
        }
    }
}
