/*
 * Models a key message record whose properties map to columns through their Column attributes,
 * plus in-memory helpers built on those values. The comma-separated reaction and vehicle columns
 * are split into lists whenever they are set. A thumbnail path is resolved on demand through the
 * media utilities service. The product is resolved lazily from the detail group and product ids,
 * or replaced by a placeholder when no product id is set. That cached product drives the display
 * names, the product-and-category label and sorting, which orders by product, then display order,
 * then name.
 */
using AutoMapper;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using ColumnAttribute = SeltaVo.Model.Schema.ColumnAttribute;
using IgnoreAttribute = SeltaVo.Model.Schema.IgnoreAttribute;

namespace SeltaVo.Model
{
    public class MKeyMessage : SObject, System.IComparable<MKeyMessage>
    {
        /// <summary>
        /// Filled only by the vehicle__v setter, which clears the list and refills it from the
        /// comma-separated value; the list instance itself is never replaced.
        /// </summary>
        public List<string> CustomVehicles { get; } = new List<string>();

        /// <summary>
        /// Fixes the object name used for this record type.
        /// </summary>
        public MKeyMessage()
        {
            SObjName = "key_message__v";
        }

        #region Mapped Fields

        // do not place any more DB fields.

        [Column("clm_id__v", TypeName = nameof(SeltaVo.Model.ColumnType.REFMD))]
        [Reference(ReferenceId = "clm_id__vr", TargetObjectName = "clm__v", RefType = ReferenceType.Soft)]
        public string clm_id__v { get; set; }

        [Column("category__v", TypeName = nameof(SeltaVo.Model.ColumnType.PICKLIST))]
        public string category__v {get; set;}

        [Column("detail_group__v", TypeName = nameof(SeltaVo.Model.ColumnType.REFMD))]
        [Reference(ReferenceId = "detail_group__vr", TargetObjectName = "product_group__v", RefType = ReferenceType.Master)]
        public string detail_group__v { get; set; }

        /// <summary>
        /// The schema types this column as BOOLEAN, but the value is held here as a string.
        /// </summary>
        [Column("disable_actions__v", TypeName = nameof(SeltaVo.Model.ColumnType.BOOLEAN))]
        public string disable_actions__v {get; set;}

        /// <summary>
        /// Nullable; CompareTo sorts key messages that have no display order after those that have
        /// one.
        /// </summary>
        [Column("display_order__v", TypeName = nameof(SeltaVo.Model.ColumnType.INTEGER))]
        public System.Nullable<int> display_order__v { get; set; }

        [Column("language__v", TypeName = nameof(SeltaVo.Model.ColumnType.PICKLIST))]
        public string language__v { get; set; }

        [Column("product__v", TypeName = nameof(SeltaVo.Model.ColumnType.REFERENCE))]
        [Reference(ReferenceId = "product__vr", TargetObjectName = "product__v", RefType = ReferenceType.Soft)]
        public string product__v { get; set; }

        [Column("product_strategy__v", TypeName = nameof(SeltaVo.Model.ColumnType.PICKLIST))]
        public string product_strategy__v {get; set;}

        [Column("segment__v", TypeName = nameof(SeltaVo.Model.ColumnType.PICKLIST))]
        public string segment__v {get; set;}

        [Column("active__v", TypeName = nameof(SeltaVo.Model.ColumnType.BOOLEAN))]
        public bool active__v { get; set; }


        [Column("is_shared_resource__v", TypeName = nameof(SeltaVo.Model.ColumnType.BOOLEAN))]
        public bool is_shared_resource__v { get; set; }

        /// <summary>
        /// GetSharedResourceKeyMsgId reads this column by name through GetValue rather than through
        /// this property.
        /// </summary>
        [Column("shared_resource__v", TypeName = nameof(SeltaVo.Model.ColumnType.STRING))]
        public string shared_resource__v { get; set; }

        [Column("cdn_path__v", TypeName = nameof(SeltaVo.Model.ColumnType.STRING))]
        public string cdn_path__v { get; set; }

        [Column("key_message_status__v", TypeName = nameof(SeltaVo.Model.ColumnType.PICKLIST))]
        public string key_message_status__v { get; set; }

        #endregion

        #region NotMappedFields


        /// <summary>
        /// Ignore applies to the backing field; the property still maps to the url__v column.
        /// </summary>
        [Ignore]
        private string _url__v = default(string);
        [Column("url__v", TypeName = nameof(ColumnType.STRING))]
        public string url__v
        {
            get { return _url__v; }
            set
            {
                if (_url__v != value)
                {
                    _url__v = value;
                    RaisePropertyChanged("url__v");
                }
            }
        }

        private string _media_type__v = default(string);
        [Column("media_type__v", TypeName = nameof(ColumnType.STRING))]
        public string media_type__v
        {
            get { return _media_type__v; }
            set
            {
                if (_media_type__v != value)
                {
                    _media_type__v = value;
                    RaisePropertyChanged("media_type__v");
                }
            }
        }

        private string _description__v = default(string);
        [Column("description__v", TypeName = nameof(ColumnType.STRING))]
        public string description__v
        {
            get { return _description__v; }
            set
            {
                if (_description__v != value)
                {
                    _description__v = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }

        private string _media_file_name__v = default(string);
        [Column("media_file_name__v", TypeName = nameof(ColumnType.STRING))]
        public string media_file_name__v
        {
            get { return _media_file_name__v; }
            set
            {
                if (_media_file_name__v != value)
                {
                    _media_file_name__v = value;
                    RaisePropertyChanged("media_file_name__v");
                }
            }
        }

        private string _media_file_crc__v = default(string);
        [Column("media_file_crc__v", TypeName = nameof(ColumnType.STRING))]
        public string media_file_crc__v
        {
            get { return _media_file_crc__v; }
            set
            {
                if (_media_file_crc__v != value)
                {
                    _media_file_crc__v = value;
                    RaisePropertyChanged("media_file_crc__v");
                }
            }
        }

        /// <summary>
        /// Holds the raw comma-separated reactions; the setter keeps _customReactions in step with
        /// this value.
        /// </summary>
        private string _customReaction = null;
        /// <summary>
        /// Comma separated list, also exposed split as CustomReactions
        /// </summary>
        [Column("custom_reaction__v", TypeName = nameof(ColumnType.STRING))]
        public string custom_reaction__v
        {
            get { return _customReaction; }
            set
            {
                // Example: "a, ,b" yields ["a","b"], because entries are trimmed and empty ones
                // removed. Null or empty leaves the list empty.
                if (_customReaction != value)
                {
                    _customReactions.Clear();
                    _customReaction = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        _customReactions.AddAll(_customReaction.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                    }
                }
            }
        }

        /// <summary>
        /// Split form of custom_reaction__v; CustomReactions returns this same live list instance.
        /// </summary>
        private List<string> _customReactions = new List<string>();

        private string _vehicle = null;
        /// <summary>
        /// Comma separated list, also exposed split as CustomVehicles
        /// </summary>
        [Column("vehicle__v", TypeName = nameof(ColumnType.STRING))]
        public string vehicle__v
        {
            get { return _vehicle; }
            set
            {
                // Uses the same splitting as custom_reaction__v, but fills CustomVehicles.
                if (_vehicle != value)
                {
                    CustomVehicles.Clear();
                    _vehicle = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        CustomVehicles.AddAll(_vehicle.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                    }
                }
            }
        }

        [Column("keywords__v", TypeName = nameof(ColumnType.STRING))]
        public string keywords__v { get; set; }

        [Column("vault_external_id__v", TypeName = nameof(ColumnType.STRING))]
        public string vault_external_id__v { get; set; }

        /// <summary>
        /// The schema types this column as INTEGER, but the value is held here as a string.
        /// </summary>
        [Column("slide_version__v", TypeName = nameof(ColumnType.INTEGER))]
        public string slide_version__v { get; set; }

        [Column("hq_slide_notes__v", TypeName = nameof(ColumnType.STRING))]
        public string hq_slide_notes__v { get; set; }

        /// <summary>
        /// Not stored or serialized; only SetMediaThumbFilePath sets it, after the record is
        /// loaded.
        /// </summary>
        [Ignore]
        private string _mediaThumbFilePath = default(string);
        [JsonIgnore]
        public string MediaThumbFilePath
        {
            get { return _mediaThumbFilePath; }
        }

        /// <summary>
        /// Cache behind the Product property; null means the product has not been resolved yet.
        /// </summary>
        [Ignore]
        private MProduct _product = default(MProduct);

        /// <summary>
        /// Resolves the thumbnail only when a media file name exists and no path is cached yet, so
        /// repeat calls are cheap. The path from IMediaUtils is converted to an 8.3 short name. An
        /// empty result or any exception leaves the path unset, so a later call tries again.
        /// </summary>
        public void SetMediaThumbFilePath()
        {
            // this.MediaThumbFilePath does not exist on the sqlite table.  This property is set after it is read into memory.             
            try
            {
                if (!string.IsNullOrEmpty(this.media_file_name__v) && string.IsNullOrEmpty(_mediaThumbFilePath))
                {
                    var mediaUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaUtils>();
                    var thumbPath = FilePathHelpers.ToShortPath_8point3_Name(mediaUtils.GetThumbnailPath(id, cdn_path__v, media_file_crc__v, media_file_name__v));
                    if (!string.IsNullOrEmpty(thumbPath))
                    {
                        _mediaThumbFilePath = thumbPath;
                        RaisePropertyChanged("MediaThumbFilePath");
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public List<string> CustomReactions { get { return _customReactions; } }

        [Column("target_platform__v", TypeName = nameof(SeltaVo.Model.ColumnType.PICKLIST))]
        public string target_platform__v { get; set; }

        [Column("vault_guid__v", TypeName = nameof(SeltaVo.Model.ColumnType.STRING))]
        public string vault_guid__v { get; set; }

        #endregion
        #region Comparison

        /// <summary>
        /// Records with a Product sort before those without, then Product.CompareTo decides. Next
        /// comes display order ascending with missing orders last, then name with empty names last.
        /// Example: same product, display orders 2 and null gives -1, so the ordered message comes
        /// first.
        /// </summary>
        public int CompareTo(MKeyMessage other)
        {
            int iRes = 0;
            if (this.Product == null)
            {
                if (other.Product != null)
                {
                    return 1;
                }
            }
            else
            {
                if (other.Product == null)
                {
                    return -1;
                }
                iRes = this.Product.CompareTo(other.Product);
            }

            if (iRes == 0)
            {
                if (this.display_order__v.HasValue)
                {
                    if (other.display_order__v.HasValue == false)
                        return -1;
                    iRes = this.display_order__v.Value.CompareTo(other.display_order__v.Value);
                }
                else if (other.display_order__v.HasValue == false)
                {
                    iRes = 0;
                }
                else
                    return 1;

                if (iRes == 0)
                {
                    // An empty name sorts after a non-empty name; two empty names are equal.
                    if (string.IsNullOrEmpty(this.name__v))
                        return string.IsNullOrEmpty(other.name__v) ? 0 : 1;
                    if (string.IsNullOrEmpty(other.name__v))
                        return -1;
                    // Non-empty names are compared with string.CompareTo, which is
                    // culture-sensitive.
                    iRes = this.name__v.CompareTo(other.name__v);
                }
            }

            return iRes;
        }

        #endregion
        #region Field Accessors


        /// <summary>
        /// Get product object, which may or may not refer to a real product
        /// </summary>
        public MProduct Product
        {
            get
            {
                // Resolved once and cached; later changes to product__v or detail_group__v don't
                // refresh it unless the setter assigns a new product.
                if (this._product == null)
                {
                    if (string.IsNullOrEmpty(this.product__v))
                    {
                        // With no product id, CLM key messages get MProduct.ProductEmpty and all
                        // others MProduct.DummyProduct, so the getter returns a placeholder here
                        // rather than null.
                        if (IsCLMKeyMessage())
                            this._product = MProduct.ProductEmpty;
                        else
                            this._product = MProduct.DummyProduct;

                    }
                    else
                    {
                        // The call-report repository resolves the product from the detail group
                        // and product ids. A null result is not remembered, so the lookup runs
                        // again on the next read.
                        this._product = RepoCallReports.GetCallProduct(detail_group__v, product__v);
                    }
                }
                return this._product;
            }
            set { this._product = value; }
        }

        [Ignore]
        private string _productName = null;
        [JsonProperty]
        public string Product_Name_vod__x
        {
            get
            {
                // Filled from Product on first read. If the product name is null, the cache stays
                // null and is re-read each time. The setter replaces the cached value through
                // SetProperty.
                if (_productName == null)
                {
                    _productName = Product?.name__v;
                }
                return _productName;
            }
            set
            {
                SetProperty(ref _productName, value);
            }
        }

        [Ignore]
        private string _detailGroupName = null;
        [JsonProperty]
        public string Detail_Group_Name_vod__x
        {
            get
            {
                if (_detailGroupName == null)
                {
                    // A missing product or group is coalesced to an empty string, which is cached,
                    // so no further lookup happens.
                    _detailGroupName = Product?.ProductGroup?.name__v ?? string.Empty;
                }
                return _detailGroupName;
            }
            set
            {
                SetProperty(ref _detailGroupName, value);
            }
        }

        public string ProductAndCategory
        {
            get
            {
                // category__v is a picklist
                if (!string.IsNullOrEmpty(category__v))
                {
                    // Shows the picklist label for category__v when one exists, else the raw
                    // value. Example: a product shown as X with category c1 labelled Label gives
                    // "X (Label)"; with no label it gives "X (c1)".
                    var categoryLabel = MetadataProvider.GetPicklistLabel(category__v, "key_message__v", "category__v");
                    if (string.IsNullOrEmpty(categoryLabel)==false)
                        return $"{Product} ({categoryLabel})";
                    else
                        return $"{Product} ({category__v})";
                }
                else
                    return this.Product.ToString();
            }
        }

        #endregion
        #region Edit Methods

        /// <summary>
        /// Key messages always report that they can be neither deleted nor edited.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }

        public override bool IsEditable()
        {
            return false;
        }

        // used to determine whether call attachment was created from a remote source(Key Message > CLM Presentation)
        public bool IsCLMKeyMessage()
        {
            // True when a CLM id is set or the media file name has non-whitespace text; Product
            // uses this test to choose its placeholder.
            return ((!string.IsNullOrEmpty(this.clm_id__v)) || !string.IsNullOrWhiteSpace(this.media_file_name__v));
        }

        public bool HasProduct()
        {
            // check that the product__v retrieved is a valid product
            if (string.IsNullOrEmpty(this.product__v) || Product == null)
            {
                return false;
            }
            return true;
        }

        public string GetSharedResourceKeyMsgId()
        {
            // Returns null when no value is stored under that name; otherwise the value is cast to
            // string.
            var value = GetValue("shared_resource__v");
            return value == null ? null : (string)value;
        }

        #endregion

    }
}
