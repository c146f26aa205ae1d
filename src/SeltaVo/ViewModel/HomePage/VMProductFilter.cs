/*
 * Product filter entries and the named groups that hold them. Setting ProductId or GroupId on a
 * VMProductFilter looks up the record's name through DataServiceUtils at once. An unresolved
 * product gets an empty name and an unresolved group gets the catalog's "Common" label.
 * VMProductGroup keeps its Filters collection ordered by ProductName each time a filter is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Repository;


using SeltaVo.Settings;

namespace SeltaVo.ViewModel.HomePage
{
    public class VMProductGroup : TortenexObservableObject
    {
        private string _groupName;
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    RaisePropertyChanged(nameof(GroupName));
                }
            }
        }
        private readonly ObservableCollection<VMProductFilter> _filters = new ObservableCollection<VMProductFilter>();
        /// <summary>
        /// The collection instance stays the same, so bindings keep working, and it is rebuilt in
        /// sorted order. For example, [B, D] plus C gives [B, C, D]. The sort query reads the
        /// copied list, not _filters, so clearing _filters before the query runs loses nothing.
        /// OrderBy is stable, so equal names keep their insertion order.
        /// </summary>
        public void AddFilter(VMProductFilter line)
        {
            var filters = _filters.ToList();
            filters.Add(line);
            var sortedFiltersList = from filter in filters orderby filter.ProductName select filter;
            while (_filters.Count > 0)
            {
                _filters.RemoveAt(0);
            }
            foreach (VMProductFilter filter in sortedFiltersList)
            {
                _filters.Add(filter);
            }
        }
        public ObservableCollection<VMProductFilter> Filters
        {
            get { return _filters; }
        }
    }
    public class VMProductFilter : TortenexObservableObject
    {
        private string _productId;
        private string _groupId;
        private string _productName = string.Empty;
        /// <summary>
        /// Until GroupId resolves to a named record, the group name is the catalog's common label.
        /// </summary>
        private string _groupName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
        private bool _isChecked;
        public string ProductId
        {
            get { return _productId; }
            set
            {
                if (_productId != value)
                {
                    _productId = value;
                    RaisePropertyChanged(nameof(ProductId));
                    // The lookup runs synchronously inside the setter, and ProductName is
                    // read-only. Its notification follows the one for ProductId, so a binding sees
                    // the id change first.
                    if (!string.IsNullOrEmpty(_productId))
                    {
                        Model.SObject productObject = DataServiceUtils.GetObjectFromId("product__v", _productId, new List<string>() { "name__v" });
                        if (productObject == null)
                        {
                            _productName = string.Empty;
                        }
                        else
                        {
                            _productName = productObject.name__v;
                        }
                    }
                    else
                    {
                        _productName = string.Empty;
                    }
                    RaisePropertyChanged("ProductName");
                }
            }
        }
        public string ProductName
        {
            get { return _productName; }
        }
        public string GroupId
        {
            get { return _groupId; }
            set
            {
                if (_groupId != value)
                {
                    _groupId = value;
                    RaisePropertyChanged(nameof(GroupId));
                    if (!string.IsNullOrEmpty(_groupId))
                    {
                        // Group ids are looked up against product__v as well, so a group is itself
                        // a product record.
                        Model.SObject groupObject = DataServiceUtils.GetObjectFromId("product__v", _groupId, new List<string>() { "name__v" });
                        if (groupObject == null)
                        {
                            // When a group does not resolve, the name falls back to the "Common"
                            // label rather than the empty string that ProductName uses.
                            _groupName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
                        }
                        else
                        {
                            _groupName = groupObject.name__v;
                        }
                    }
                    else
                    {
                        _groupName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
                    }
                    RaisePropertyChanged("GroupName");
                }
            }
        }
        public string GroupName
        {
            get { return _groupName; }
        }
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(nameof(IsChecked));
                    CheckedAction?.Invoke();
                }
            }
        }
        public void CleanUp()
        {
            CheckedAction = null;
        }
        /// <summary>
        /// The field is written directly, so CheckedAction does not run, and the notification is
        /// raised even when the flag was already false.
        /// </summary>
        public void ClearFilter()
        {
            _isChecked = false;
            RaisePropertyChanged(nameof(IsChecked));
        }
        public Action CheckedAction { get; set; }
    }
}
