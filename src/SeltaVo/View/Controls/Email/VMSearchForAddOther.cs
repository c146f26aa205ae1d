/*
 * Holds the search state for a list of product and group pairs. InitializeListData keeps a copy of
 * the source list, and each change to SearchDetail rebuilds the visible hits by a case-insensitive
 * substring match on the product's name or identifier. Each rebuild also refreshes the column
 * caption with the hit count and resets the selection count to zero. The file also declares
 * ProductAndItsGroup, the pair type used here and by the product lookups, and a small selectable
 * content-type descriptor.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Resources;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace SeltaVo.View.Controls.Email
{
    class VMSearchForAddOther : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private int _addSelectedDetailCount;
        /// <summary>
        /// Filtering always starts from this unfiltered list, so the hits can widen again as well
        /// as narrow.
        /// </summary>
        private List<ProductAndItsGroup> _originalList;
        private string _searchDetail = string.Empty;
        private string _searchDetailColName;
        private ObservableCollection<ProductAndItsGroup> _searchDetailHits;

        public int AddSelectedDetailCount
        {
            get { return _addSelectedDetailCount; }
            // Raises the label change too, because the label text embeds this count.
            set
            {
                _addSelectedDetailCount = value;
                RaisePropertyChanged("AddSelectedDetailCount");
                RaisePropertyChanged("LabelAddSelectedDetails");
            }
        }

        public string LabelAddSelectedDetails
        {
            // The message catalog receives the count as its only format argument.
            get { return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_MA_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, new string[] { AddSelectedDetailCount.ToString() }); }
        }

        public string SearchDetailColName
        {
            get { return _searchDetailColName; }
            set
            {
                if (_searchDetailColName != value)
                {
                    _searchDetailColName = value;
                    RaisePropertyChanged("SearchDetailColName");
                }
            }
        }

        public string SearchDetail
        {
            get { return _searchDetail; }
            set
            {
                // Setting the same text again does not run a new filter.
                if (_searchDetail != value)
                {
                    _searchDetail = value;
                    FilterDetailHits();
                }
            }
        }

        public ObservableCollection<ProductAndItsGroup> SearchDetailHits
        {
            get { return _searchDetailHits; }
            set
            {
                if (_searchDetailHits != value)
                {
                    _searchDetailHits = value;
                    RaisePropertyChanged("SearchDetailHits");
                }
            }
        }

        /// <summary>
        /// Must run before SearchDetail is set, because FilterDetailHits reads _originalList.
        /// </summary>
        public void InitializeListData(List<ProductAndItsGroup> products)
        {
            _originalList = new List<ProductAndItsGroup>();
            // Copying means later changes to the caller's list do not affect the search.
            _originalList.AddRange(products);
            SearchDetailHits = new ObservableCollection<ProductAndItsGroup>(_originalList);
            // The caption combines the field label and the hit count; a label "Name" with 12 hits
            // gives "Name (12)".
            SearchDetailColName = _metadataProvider.GetFieldDefn("product__v", "name__v", true).Label + " (" + SearchDetailHits.Count.ToString() + ")";
            AddSelectedDetailCount = 0;
        }

        private void FilterDetailHits()
        {
            var newSearchDetailHits = new List<ProductAndItsGroup>();
            foreach (var detail in _originalList)
            {
                // An empty search text matches every item, because IndexOf of an empty string
                // returns 0.
                if (detail.Product.name__v.IndexOf(_searchDetail, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    detail.Product.product_identifier__v.IndexOf(_searchDetail, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    newSearchDetailHits.Add(detail);
                }
            }

            // A new collection each time makes the setter raise SearchDetailHits.
            SearchDetailHits = new ObservableCollection<ProductAndItsGroup>(newSearchDetailHits);
            SearchDetailColName = _metadataProvider.GetFieldDefn("product__v", "name__v", true).Label + " (" + SearchDetailHits.Count.ToString() + ")";
            AddSelectedDetailCount = 0;
        }
    }

    public class ContentTypeDescription
    {
        public ContentTypeDescription(MContentType contentType)
        {
            Id = contentType.id;
            Label = contentType.name__v;
        }

        public string Id { get; set; }
        public string Label { get; set; }

        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Does not override equality, so Distinct and HashSet treat two instances as equal only when
    /// they are the same object.
    /// </summary>
    public class ProductAndItsGroup
    {
        public ProductAndItsGroup(MProduct prod, MProduct group)
        {
            this.Product = prod;
            this.ProductGrp = group;
        }

        public MProduct Product { get; private set; }
        public MProduct ProductGrp { get; private set; }

        public virtual string ShowName
        {
            get
            {
                if (Product == null)
                {
                    return string.Empty;
                }

                if (ProductGrp == null)
                {
                    return Product.name__v;
                }

                // A product "Alpha" in group "G1" shows as "Alpha | G1".
                return string.Format("{0} | {1}", Product.name__v, ProductGrp.name__v);
            }
        }

        public virtual string CombinedId
        {
            get
            {
                if (Product == null)
                {
                    return string.Empty;
                }

                if (ProductGrp == null)
                {
                    return Product.id;
                }

                // A product p1 in group g1 gives "p1|g1"; SearchProductData's valid-id list is
                // checked against this value.
                return string.Format("{0}|{1}", Product.id, ProductGrp.id);
            }
        }

        public string GroupId
        {
            get
            {
                if (ProductGrp == null || string.IsNullOrEmpty(ProductGrp.id))
                {
                    return string.Empty;
                }

                return ProductGrp.id;
            }
        }

        public bool IsMatch(string productId, string grpId)
        {
            if (Product == null || Product.id != productId)
            {
                return false;
            }

            // A null group id is treated as empty, which matches an ungrouped pair or a group
            // whose id is empty.
            var checkId = grpId ?? string.Empty;
            return (this.GroupId == checkId);
        }

        public bool IsSelected { get; set; }

        public string ProductKey
        {
            get
            {
                if (Product == null)
                {
                    return string.Empty;
                }

                if (ProductGrp == null)
                {
                    return Product.id;
                }

                // The group id comes first here, the reverse of CombinedId, and the separator
                // comes from MProduct.
                return string.Format("{0}{1}{2}", ProductGrp.id, MProduct.KeySeparator, Product.id);
            }
        }
    }
}
