using System.Collections.ObjectModel;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace MelneDor.Common.Applications.Services
{

    /// <summary>The product service.</summary>
    public class ProductService : IProductService, IDisposable
    {
        /// <summary>The _my setups.</summary>
        private List<MMySetupProduct> _mySetups;

        /// <summary>The _logger.</summary>
        private readonly ILogWrapper _logger;

        /// <summary>The _session context provider.</summary>
        private readonly SessionContextProvider _SessionContextProvider;

        /// <summary>The _data base service.</summary>
        private IDataBaseService _dataBaseService;

        /// <summary>The _detail group enabled.</summary>
        private bool? _detailGroupEnabled;

        /// <summary>The _call report id.</summary>
        private string _callReportId;

        /// <summary>The _db conn.</summary>
        private SQLite.SQLiteConnectionWithLock _dbConn;

        /// <summary>The no products.</summary>
        private const string NO_PRODUCTS = "NO PRODUCTS";

        /// <summary>The _call.</summary>
        private MCall _call;

        /// <summary>The _products.</summary>
        private Dictionary<string, MProduct> _products = new Dictionary<string, MProduct>();

        /// <summary>The _groups by product.</summary>
        private Dictionary<string, List<MProductGroup>> _groupsByProduct = new Dictionary<string, List<MProductGroup>>();

        /// <summary>The _use lock.</summary>
        private bool _useLock = true;

        /// <summary>The _call details.</summary>
        private ObservableCollection<CallDetail> _callDetails = new ObservableCollection<CallDetail>();

        /// <summary>The _allowed products on call.</summary>
        private List<string> _allowedProductsOnCall = new List<string>();

        /// <summary>The _restricted products on call.</summary>
        private List<string> _restrictedProductsOnCall = new List<string>();

        /// <summary>The _tsf allowed products.</summary>
        private List<string> _tsfAllowedProducts = new List<string>();

        /// <summary>Initializes a new instance of the <see cref="ProductService"/> class.</summary>
        /// <param name="dbConn">The db conn.</param>
        /// <param name="callId">The call id.</param>
        /// <param name="useLock">The use lock.</param>
        public ProductService(SQLite.SQLiteConnectionWithLock dbConn, string callId, bool useLock = true)
        {
            _dataBaseService = ServiceLocator.Current.GetInstance<IDataBaseService>();
            _logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
            _SessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            _dbConn = dbConn;
            _useLock = useLock;
            _callReportId = callId;
        }

        /// <summary>The get product group by product.</summary>
        /// <param name="pid">The pid.</param>
        /// <returns>The <see cref="List"/>.</returns>
        public List<MProductGroup> GetProductGroupByProduct(string pid)
        {
            return RepoProducts.GetProductGroupByProduct(pid);
        }

        /// <summary>The get product groups.</summary>
        /// <param name="prodIds">The prod ids.</param>
        /// <returns>The <see cref="Dictionary"/>.</returns>
        public Dictionary<string, List<MProductGroup>> GetProductGroups(IEnumerable<string> prodIds)
        {
            return RepoProducts.GetProductGroups(prodIds);
        }

        /// <summary>The get my setups.</summary>
        /// <returns>The <see cref="List"/>.</returns>
        public List<MMySetupProduct> GetMySetups()
        {
            // Loads the call first so later validity checks see the call's restriction lists; the
            // call is reloaded on every invocation.
            LoadCallData();
            return GetMySetups(false);
        }

        /// <summary>The get my setups.</summary>
        /// <param name="includeNonCompanyProds">The include non company prods.</param>
        /// <returns>The <see cref="List"/>.</returns>
        public List<MMySetupProduct> GetMySetups(bool includeNonCompanyProds)
        {
            return RepoProducts.GetMySetups(includeNonCompanyProds);
        }

        /// <summary>The get products.</summary>
        /// <param name="prodIds">The prod ids.</param>
        /// <returns>The <see cref="Dictionary"/>.</returns>
        public Dictionary<string, MProduct> GetProducts(IEnumerable<string> prodIds)
        {
            return RepoProducts.GetProducts(prodIds);
        }

        /// <summary>The get product name.</summary>
        /// <param name="productId">The product id.</param>
        /// <returns>The <see cref="string"/>.</returns>
        public string GetProductName(string productId)
        {
            // A blank id returns an empty string without querying.
            string productName = string.Empty;
            if (string.IsNullOrWhiteSpace(productId))
            {
                return productName;
            }

            // Quotes in the id are doubled because it is concatenated into the SQL text.
            string sql = "Select name__v from product__v Where id = '" + productId.Replace("'", "''") + "'";
            try
            {
                if (_useLock)
                {
                    productName = _dataBaseService.QueryScalar<string>(_dbConn, sql);
                }
                else
                {
                    productName = _dataBaseService.QueryScalarNoLock<string>(_dbConn, sql);
                }
            }
            catch
            {
            }

            return productName;
        }

        /// <summary>The get all prod ids.</summary>
        /// <returns>The <see cref="List"/>.</returns>
        public List<string> GetAllProdIds()
        {
            return RepoProducts.GetAllProdIds();
        }

        /// <summary>The get all my setup products.</summary>
        /// <returns>The <see cref="List"/>.</returns>
        public List<MProduct> GetAllMySetupProducts()
        {
            return RepoProducts.GetAllMySetupProducts();
        }

        /// <summary>The get company detail products.</summary>
        /// <returns>The <see cref="List"/>.</returns>
        public List<MProduct> GetCompanyDetailProducts()
        {
            return RepoProducts.GetCompanyDetailProducts();
        }

        /// <summary>The get all valid products for call.</summary>
        /// <returns>The <see cref="List"/>.</returns>
        public List<MProduct> GetAllValidProductsForCall()
        {
            var products = new List<MProduct>();

            try
            {
                // get the MySetupProducts
                var mySetupProducts = GetMySetups();

                if (mySetupProducts != null && mySetupProducts.Count > 0)
                {
                    var prodIds = GetAllProdIds();
                    var ves_products = GetProducts(prodIds);

                    // products at mysetup level
                    foreach (var prod in ves_products)
                    {
                        // make sure that the product or some parent product exists in mysetup,
                        // allowing subproducts candidates
                        if (!mySetupProducts.Select(x => x.GetParent("product__vr")?.id).Contains(prod.Value.id) &&
                        RepoProducts.IsParentProdInMySetup(ves_products, mySetupProducts, prod.Value, true))
                        {
                            {
                                // Skips ids already collected so each subproduct appears once in
                                // the result.
                                if (!products.Select(x => x.id).Contains(prod.Value.id))
                                {
                                    if (!mySetupProducts.Select(x => x.GetParent("product__vr")?.id).Contains(prod.Value.id))
                                    {
                                        products.Add(prod.Value);
                                    }
                                }
                            }
                        }
                    }

                    // combine the MySetup products with the sub products and keep those valid for the call
                    var finalProdnList = new List<MProduct>();
                    // The list mixes setup parents with subproduct candidates and then removes
                    // duplicates by reference, so two distinct MProduct instances with the same id
                    // would both survive.
                    var productlist = mySetupProducts.Select(x => x.GetParent("product__vr") as MProduct).Concat(products).Distinct();
                    try
                    {
                        foreach (var prod in productlist)
                        {
                            // Each candidate is checked against the call's allowed, restricted and
                            // territory lists loaded by GetMySetups.
                            if (isProductValidForCall(prod))
                            {
                                finalProdnList.Add(prod);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }

                    // When validation throws partway, the products accepted before the failure are
                    // still returned.
                    products = finalProdnList;
                }
            }
            catch (Exception)
            {
            }

            // Returns an empty list when there are no setup products or when any earlier step
            // throws.
            return products;
        }

        /// <summary>The is product valid for call.</summary>
        /// <param name="prod">The prod.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool isProductValidForCall(MProduct prod)
        {
            try
            {
                // for a call: validate resticted products
                if (_call == null)
                {
                    // Without a loaded call there is nothing to restrict against, so every product
                    // passes.
                    return true;
                }

                var product = prod;
                // Tortenex CRM expects that this test should include the allowed/restricted/tsf product tests regardless of topic:
                // call product must not be restricted
                if (!IsProductRestricted(product.name__v))
                {
                    return true;
                }
                // get parent prod
                else if (!string.IsNullOrEmpty(prod.parent_product__v))
                {
                    // A restricted product is still valid when a parent product passes; the walk
                    // climbs one parent per recursion until one passes or a product has no parent.
                    var parentProduct = GetProducts(new List<string>() { prod.parent_product__v }).FirstOrDefault();
                    // When the parent lookup finds nothing, Value is null and the resulting
                    // exception falls through to return false.
                    return isProductValidForCall(parentProduct.Value);
                }
            }
            catch (Exception)
            {

            }

            // Reached when the product is restricted and has no parent, or when any step throws.
            return false;
        }

        /// <summary>The is product restricted.</summary>
        /// <param name="product">The product.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool IsProductRestricted(string product)
        {
            if (string.IsNullOrEmpty(product))
            {
                return false;
            }

            // can't restrict added details
            if (_callDetails.FirstOrDefault(x => x.Product.name__v == product) != null)
            {
                return false;
            }

            // restricted product types
            if (_allowedProductsOnCall.Count > 0 &&
                !_allowedProductsOnCall.Contains(product, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }

            // restricted product types call
            if (IsCallProductRestricted(product))
            {
                return true;
            }

            return false;
        }

        /// <summary>The is call product restricted.</summary>
        /// <param name="product">The product.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool IsCallProductRestricted(string product)
        {
            // Unlike the allowed list, the territory and restricted lists are matched
            // case-sensitively.
            return !IsProductAllowedOnTSF(product) || _restrictedProductsOnCall.Contains(product);
        }

        /// <summary>The is product allowed on tsf.</summary>
        /// <param name="product">The product.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool IsProductAllowedOnTSF(string product)
        {
            if (string.IsNullOrEmpty(product))
            {
                return true;
            }

            // No territory list allows everything; a list holding NO_PRODUCTS allows nothing;
            // otherwise the product must be named in it.
            return _tsfAllowedProducts.Count == 0 ||
                   !_tsfAllowedProducts.Contains(NO_PRODUCTS) && _tsfAllowedProducts.Contains(product);
        }

        /// <summary>The load call data.</summary>
        private void LoadCallData()
        {
            try
            {
                // With no call id, _call stays null and every product is treated as valid for the
                // call.
                if (string.IsNullOrEmpty(_callReportId))
                {
                    return;
                }

                var callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
                // A parent call held by the call report service takes precedence over reading the
                // call from the database.
                if (callReportService.ParentCall != null)
                {
                    _call = callReportService.ParentCall;
                }
                else
                {
                    string query = string.Empty;
                    // Single quotes are doubled because the id is spliced into the SQL text.
                    string callId = _callReportId.Replace("'", "''");
                    // The mobile id column is only queried when the metadata defines it, since a
                    // missing column would make the query fail.
                    if (ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>().GetFieldDefn("call2__v", "mobile_id__v", true) == null)
                    {
                        query = $"SELECT * FROM {"call2__v"} Where {"id"} = '{callId}'";
                    }
                    else
                    {
                        query = $"SELECT * FROM {"call2__v"} Where {"id"}= '{callId}' OR {"mobile_id__v"} = '{callId}'";
                    }

                    _call = _dataBaseService.Query<MCall>(_dataBaseService.MainDbConn, query).FirstOrDefault();
                }

                if (_call != null)
                {
                    // Details must be loaded before the restriction lists are used, because added
                    // details are exempt from restriction.
                    _callDetails = GetCallDetails(_call);

                    if (!string.IsNullOrEmpty(_call.allowed_products__v))
                    {
                        // Each list is stored as one string joined by ";;"; for example "A;;B;;"
                        // yields ["A", "B"].
                        _allowedProductsOnCall = _call.allowed_products__v.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }

                    if (!string.IsNullOrEmpty(_call.Restricted_Product_Names_vod__x))
                    {
                        _restrictedProductsOnCall = _call.Restricted_Product_Names_vod__x.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }

                    if (!string.IsNullOrEmpty(_call.Tsf_Allowed_Products_vod__x))
                    {
                        _tsfAllowedProducts = _call.Tsf_Allowed_Products_vod__x.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>The get call details.</summary>
        /// <param name="call">The call.</param>
        /// <returns>The <see cref="ObservableCollection"/>.</returns>
        private ObservableCollection<CallDetail> GetCallDetails(MCall call)
        {
            // delete gets passed as a detail so don't include if we are deleted on this pull
            if (call == null || call.add_detail__v == "DELETE")
            {
                return new ObservableCollection<CallDetail>();
            }

            List<CallDetail> detailList = new List<CallDetail>();
            int priority = 1;
            if (!String.IsNullOrEmpty(call.add_detail__v))
            {
                // The HashSet drops repeated entries, so a detail listed twice is counted once.
                HashSet<string> details = new HashSet<string>();
                foreach (string detail in call.add_detail__v.Split(','))
                {
                    details.Add(detail);
                }

                foreach (String detailWithType in details)
                {
                    // Each entry is "productKey;;type"; the type part is optional and left unset
                    // when missing.
                    String[] typ = detailWithType.Split(new String[] { ";;" }, StringSplitOptions.None);

                    MProduct product = GetCallProduct(typ[0].Split(MProduct.KeySeparator));
                    if (product != null)
                    {
                        var detail = new MCallDetail();
                        if (typ.Length > 1)
                        {
                            detail.type__v = typ[1];
                        }

                        // Priority counts only details whose product resolves, so with "a,b,c"
                        // where b is unknown, a gets 1 and c gets 2.
                        detail.detail_priority__v = priority++;

                        detailList.Add(new CallDetail(detail, product));
                    }
                }
            }

            return new ObservableCollection<CallDetail>(detailList);
        }

        /// <summary>The get call product.</summary>
        /// <param name="ids">The ids.</param>
        /// <returns>The <see cref="MProduct"/>.</returns>
        private MProduct GetCallProduct(string[] ids)
        {
            return RepoCallReports.GetCallProduct(ids);
        }

        /// <summary>The get call product.</summary>
        /// <param name="productId">The product id.</param>
        /// <returns>The <see cref="MProduct"/>.</returns>
        public MProduct GetCallProduct(string productId)
        {
            return RepoCallReports.GetCallProduct(productId);
        }

        /// <summary>The get call product.</summary>
        /// <param name="productGroupId">The product group id.</param>
        /// <param name="productId">The product id.</param>
        /// <returns>The <see cref="MProduct"/>.</returns>
        public MProduct GetCallProduct(string productGroupId, string productId)
        {
            return RepoCallReports.GetCallProduct(productGroupId, productId);
        }

        /// <summary>Determines whether key msg prod viewable.</summary>
        /// <param name="keyMsg">The key msg.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool IsKeyMsgProdViewable(ValidProdDetailsKeyMsg keyMsg)
        {
            return IsProdViewable(keyMsg.product__v, keyMsg.detail_group__v);
        }

        /// <summary>Determines whether prod viewable.</summary>
        /// <param name="product__v">The product v.</param>
        /// <param name="detail_group__v">The detail group v.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool IsProdViewable(string product__v, string detail_group__v)
        {
            return RepoProducts.IsProdViewable(product__v, detail_group__v);
        }

        /// <summary>
        /// Returns ids of surveys to treat as restricted; every survey not assigned by product is
        /// included unconditionally.
        /// </summary>
        public IReadOnlySet<string> GetSurveysRestrictedByMySetups(IReadOnlyList<MSurvey> surveys)
        {
            var restrictedSurveys = surveys.Where(i => i.assignment_type__v != "product__v").Select(i => i.id).ToHashSet();

            var surveysRestrictedByProducts = surveys.Where(i => i.assignment_type__v == "product__v")
                .Select(i => (i.id, i.product__v, i.detail_group__v));

            restrictedSurveys.UnionWith(GetObjectsRestrictedByMySetups(surveysRestrictedByProducts));

            return restrictedSurveys;
        }
        /// <summary>
        /// Decides per object whether the rep's active setup restricts it; objects whose product is
        /// not in the setup are left out of the result.
        /// </summary>
        public IReadOnlySet<string> GetObjectsRestrictedByMySetups(IEnumerable<(string id, string productId, string detailGroupId)> objects)
        {
            var restrictedObjects = new HashSet<string>();

            // Only active setup products count, and for a product listed more than once the first
            // entry is kept.
            var mySetupByProduct = GetMySetups()
                .Where(i => i.Product?.status__v == "active__v")
                .GroupBy(i => i.product__v).ToDictionary(g => g.Key, g => g.First());

            foreach (var (id, productId, detailGroupId) in objects)
            {
                // An object with no product is always restricted.
                if (string.IsNullOrEmpty(productId))
                {
                    restrictedObjects.Add(id);
                    continue;
                }

                if (!mySetupByProduct.TryGetValue(productId, out var mySetupProduct))
                {
                    continue;
                }

                // A setup product that is not a detail or detail topic restricts the object.
                if (mySetupProduct.Product.product_type__v is not "detail__v" and not "detail_topic__v")
                {
                    restrictedObjects.Add(id);
                    continue;
                }

                // A detail object with no detail group, or whose detail group is itself an active
                // setup detail group, is restricted.
                if (string.IsNullOrEmpty(detailGroupId) || mySetupByProduct.TryGetValue(detailGroupId, out var mySetupDetailGroup) && mySetupDetailGroup.Product.product_type__v == "detail_group__v")
                {
                    restrictedObjects.Add(id);
                    continue;
                }
            }

            return restrictedObjects;
        }

        /// <summary>The dispose.</summary>
        public void Dispose()
        {
            try
            {
                if (_dataBaseService != null)
                {
                    // Only drops references; the connection itself is not closed here because the
                    // caller passed it in.
                    _dataBaseService = null;
                }

                if (_dbConn != null)
                {
                    _dbConn = null;
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }
    }

    /// <summary>The call detail.</summary>
    public class CallDetail
    {
        /// <summary>Gets or sets the detail.</summary>
        public MCallDetail Detail { get; set; }

        /// <summary>Gets or sets the product.</summary>
        public MProduct Product { get; set; }

        /// <summary>Initializes a new instance of the <see cref="CallDetail"/> class.</summary>
        public CallDetail()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="CallDetail"/> class.</summary>
        /// <param name="detail">The detail.</param>
        /// <param name="prod">The prod.</param>
        public CallDetail(MCallDetail detail, MProduct prod)
        {
            this.Detail = detail;
            this.Product = prod;
        }
    }

    /// <summary>The valid prod details key msg.</summary>
    public class ValidProdDetailsKeyMsg
    {
        /// <summary>Gets or sets the id.</summary>
        public string id { get; set; }

        /// <summary>Gets or sets the status v.</summary>
        public string status__v { get; set; }

        /// <summary>Gets or sets the media file name v.</summary>
        public string media_file_name__v { get; set; }

        /// <summary>Gets or sets the product v.</summary>
        public string product__v { get; set; }

        /// <summary>Gets or sets the detail group v.</summary>
        public string detail_group__v { get; set; }
    }

    /// <summary>
    /// Factory to create the ProductService and only create one instance per call
    /// </summary>
    public class ProductServiceFactory
    {
        /// <summary>The _product services.</summary>
        static Dictionary<string, IProductService> _productServices;

        /// <summary>The get product service.</summary>
        /// <param name="dbConn">The db conn.</param>
        /// <param name="callId">The call id.</param>
        /// <param name="useLock">The use lock.</param>
        /// <returns>The <see cref="IProductService"/>.</returns>
        public static IProductService GetProductService(SQLite.SQLiteConnectionWithLock dbConn, string callId, bool useLock = true)
        {
            if (_productServices == null)
            {
                _productServices = new Dictionary<string, IProductService>();
            }

            // try and get the product service for this call
            string key = GetProductServiceKey(dbConn, callId);
            // An existing entry is returned as is, even when a different useLock value is passed.
            if (!_productServices.ContainsKey(key))
            {
                // cache it for next use
                ProductService productService = new ProductService(dbConn, callId, useLock);
                _productServices.Add(key, productService);
            }

            return _productServices[key];
        }

        /// <summary>The get product service key.</summary>
        /// <param name="dbConn">The db conn.</param>
        /// <param name="callId">The call id.</param>
        /// <returns>The <see cref="string"/>.</returns>
        static string GetProductServiceKey(SQLite.SQLiteConnectionWithLock dbConn, string callId)
        {
            // Keyed as path plus "_" plus call id, for example "C:\db.sqlite_C1"; a null call id
            // gives "C:\db.sqlite_".
            return dbConn.DatabasePath + "_" + callId;
        }

        /// <summary>The reset product services.</summary>
        public static void ResetProductServices()
        {
            if (_productServices != null)
            {
                foreach (KeyValuePair<string, IProductService> pair in _productServices)
                {
                    // Disposes every cached service before the cache is dropped, so later requests
                    // build fresh ones.
                    pair.Value.Dispose();
                }

                _productServices.Clear();
            }

            _productServices = null;
        }

        /// <summary>The reset product service.</summary>
        /// <param name="dbConn">The db conn.</param>
        /// <param name="callId">The call id.</param>
        public static void ResetProductService(SQLite.SQLiteConnectionWithLock dbConn, string callId)
        {
            if (_productServices != null)
            {
                // try and get the product service for this call
                string key = GetProductServiceKey(dbConn, callId);
                // Missing entries are ignored, so resetting an unknown call is a no-op.
                if (_productServices.ContainsKey(key))
                {
                    _productServices[key].Dispose();
                    _productServices.Remove(key);
                }
            }
        }
    }
}
