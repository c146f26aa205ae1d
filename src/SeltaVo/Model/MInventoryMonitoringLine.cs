/*
 * Models an inventory monitoring line as an SObject whose mapped properties raise change notices
 * and are stored in the columns named by their Column attributes. Lines sort by their assortment
 * line's sort value, then by the referenced product's sort code and name, then by rank. The
 * product code and name are looked up lazily and cached per instance. A static map pairs line
 * fields with the contract line fields that carry an IM_ prefix; it is built from object metadata
 * on first use and reset by Clear. Save hooks drop untouched new lines in mass-add entry mode, and
 * assortment and rank changes don't count as user edits.
 */
using AutoMapper;
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using ColumnAttribute = SeltaVo.Model.Schema.ColumnAttribute;
using IgnoreAttribute = SeltaVo.Model.Schema.IgnoreAttribute;

namespace SeltaVo.Model
{
    /// <summary>
    /// Implements IComparable so lists of lines can be sorted directly with CompareTo; the full
    /// sort order is set out in that method.
    /// </summary>
    public class MInventoryMonitoringLine : SObject, System.IComparable<MInventoryMonitoringLine>
    {

        /// <summary>
        /// Required fields core for inventory_monitoring_lineMapper. AutoMapper.DynamicMap does not support dynamic property names which creates a lot of objects from VMOD
        /// </summary>
        public static readonly System.Collections.Generic.ISet<string> RequiredFields = new HashSet<string>
        {
            "id", "name__v", "inventory_monitoring__v", "u_m__v", "product__v", "product_identifier__v","line_rank__v"
        };
        /// <summary>
        /// Fixes the object name used for this record type.
        /// </summary>
        public MInventoryMonitoringLine()
        {
            SObjName = "inventory_monitoring_line__v";
        }

        #region Mapped Fields

        private System.Nullable<long> _facingsSimple;
        [Column("facings_simple__v", TypeName = "INTEGER")]
        public System.Nullable<long> facings_simple__v
        {
            get { return _facingsSimple; }
            set
            {
                // A change notice is raised only when the value really differs, so assigning the
                // same value leaves listeners silent; the other backed properties follow the same
                // pattern.
                if (_facingsSimple != value)
                {
                    _facingsSimple = value;
                    RaisePropertyChanged("facings_simple__v");
                }
            }
        }

        private System.Nullable<long> _facingsHorizontal;
        [Column("facings_horizontal__v", TypeName = "INTEGER")]
        public System.Nullable<long> facings_horizontal__v
        {
            get { return _facingsHorizontal; }
            set
            {
                if (_facingsHorizontal != value)
                {
                    _facingsHorizontal = value;
                    RaisePropertyChanged("facings_horizontal__v");
                }
            }
        }

        private System.Nullable<long> _inventory;
        [Column("inventory__v", TypeName = "INTEGER")]
        public System.Nullable<long> inventory__v
        {
            get { return _inventory; }
            set
            {
                if (_inventory != value)
                {
                    _inventory = value;
                    RaisePropertyChanged("inventory__v");
                }
            }
        }

        private string _inventoryMonitoring = default(string);
        [Column("inventory_monitoring__v", TypeName = "STRING")]
        public string inventory_monitoring__v
        {
            get { return _inventoryMonitoring; }
            set
            {
                if (_inventoryMonitoring != value)
                {
                    _inventoryMonitoring = value;
                    RaisePropertyChanged("inventory_monitoring__v");
                }
            }
        }

        private string _layer = default(string);
        [Column("layer__v", TypeName = "STRING")]
        public string layer__v
        {
            get { return _layer; }
            set
            {
                if (_layer != value)
                {
                    _layer = value;
                    RaisePropertyChanged("layer__v");
                }
            }
        }

        private System.Nullable<long> _movedGoods;
        [Column("moved_goods__v", TypeName = "INTEGER")]
        public System.Nullable<long> moved_goods__v
        {
            get { return _movedGoods; }
            set
            {
                if (_movedGoods != value)
                {
                    _movedGoods = value;
                    RaisePropertyChanged("moved_goods__v");
                }
            }
        }
        private string _position = default(string);
        [Column("position__v", TypeName = "STRING")]
        public string position__v
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    RaisePropertyChanged("position__v");
                }
            }
        }

        /// <summary>
        /// Holds the product id; product__vr, the reference key declared on this property, is the
        /// same key that GetProductSortCode and GetProductSortName check first.
        /// </summary>
        private string _product = default(string);
        [Column("product__v", TypeName = "STRING")]
        [Reference(ReferenceId = "product__vr", RefType = ReferenceType.Soft, TargetObjectName = "product__v")]
        public string product__v
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }
        
        private string _productIdentifier = default(string);
        [Column("product_identifier__v", TypeName = "STRING")]
        public string product_identifier__v
        {
            get { return _productIdentifier; }
            set
            {
                if (_productIdentifier != value)
                {
                    _productIdentifier = value;
                    RaisePropertyChanged("product_identifier__v");
                }
            }
        }

        private string _UM = default(string);
        [Column("u_m__v", TypeName = "STRING")]
        public string u_m__v
        {
            get { return _UM; }
            set
            {
                if (_UM != value)
                {
                    _UM = value;
                    RaisePropertyChanged("u_m__v");
                }
            }
        }

        private System.Nullable<long> _facingVertical;
        [Column("facings_vertical__v", TypeName = "INTEGER")]
        public System.Nullable<long> facings_vertical__v
        {
            get { return _facingVertical; }
            set
            {
                if (_facingVertical != value)
                {
                    _facingVertical = value;
                    RaisePropertyChanged("facings_vertical__v");
                }
            }
        }

        #endregion
        #region Not Mapped Fields

        /// <summary>
        /// The private field is serialized to JSON but excluded from storage by Ignore;
        /// UserChangedProperty also keeps changes here from counting as user changes.
        /// </summary>
        [JsonProperty, Ignore]
        private MAssortmentLine _AssortmentLine = default(MAssortmentLine);
        public MAssortmentLine AssortmentLine
        {
            get { return _AssortmentLine; }
            set
            {
                if (_AssortmentLine != value)
                {
                    _AssortmentLine = value;
                    RaisePropertyChanged("AssortmentLine");
                }
            }
        }

        /// <summary>
        /// Falls back to 9999 when there is no assortment line or it has no sorting value. Example:
        /// sorting 3 against a line without an assortment line compares 3 with 9999, so the first
        /// line sorts first.
        /// </summary>
        public int AssortmentSortCode
        {
            get { return _AssortmentLine == null? 9999: _AssortmentLine.sorting__v == null? 9999: _AssortmentLine.sorting__v.Value;  }
        }

        [Ignore]
        private bool _userDataEntry = default(bool);
        /// <summary>
        /// Not stored or serialized; setting it to true stops DiscardBeforeSave from dropping a
        /// new, otherwise unchanged line.
        /// </summary>
        [JsonIgnore]
        public bool UserDataEntry
        {
            get { return _userDataEntry; }
            set
            {
                if (_userDataEntry != value)
                {
                    _userDataEntry = value;
                    RaisePropertyChanged("UserDataEntry");
                }
            }
        }

        /// <summary>
        /// Only the backing field carries Ignore; the property itself maps to the line_rank__v
        /// column, which is also listed in RequiredFields.
        /// </summary>
        [Ignore]
        private int _line_rank__v = default(int);
        [Column("line_rank__v", TypeName = nameof(ColumnType.INTEGER))]
        public int line_rank__v
        {
            get { return _line_rank__v; }
            set
            {
                if (_line_rank__v != value)
                {
                    _line_rank__v = value;
                    RaisePropertyChanged("line_rank__v");
                }
            }
        }
        #endregion

        /// <summary>
        /// Inventory monitoring lines always report that they can be neither deleted nor edited
        /// through these generic checks.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }

        public override bool IsEditable()
        {
            return false;
        }

        /// <summary>
        /// With the MassAddLines touch entry mode, a new line the user never changed or entered data on is
        /// dropped instead of saved; once edited it is kept.
        /// </summary>
        public override bool DiscardBeforeSave()
        {
            // opt out after user edit
            var im_settings = TortenexSettings.GetIMTouchEntryMode();
            // Bitwise flag test: the condition holds whenever MassAddLines is among the configured
            // flags, whatever other flags are also set.
            if ((im_settings & TouchEntryMode.MassAddLines) != 0 && IsNew_vod && !IsChanged_vod && !_userDataEntry)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes to AssortmentLine and line_rank__v are excluded from what counts as a user
        /// change; every other property name defers to the base rule.
        /// </summary>
        protected override bool UserChangedProperty(string name)
        {
            if (nameof(AssortmentLine) == name)
            {
                return false;
            }
            if (nameof(line_rank__v).Equals(name))
            {
                return false;
            }
            return base.UserChangedProperty(name);
        }

        /// <summary>
        /// Static cache that maps inventory line field names to contract line IM_ field names; null
        /// means it has not been built yet.
        /// </summary>
        private static Dictionary<string, string> _lineToContractLineIMField = null;

        /// <summary>
        /// Builds the map on first use and then returns the same shared instance, so a rebuild
        /// happens only after Clear.
        /// </summary>
        public static IDictionary<string, string> GetLineToContractLineField()
        {
            initIMContractLineFields();

            return _lineToContractLineIMField;
        }


        private static void initIMContractLineFields()
        {
            if (_lineToContractLineIMField != null)
            {
                return;
            }

            IMetadataProvider metadataProvider = GetMetadataProvider();

            // The map is assigned before the metadata checks run, so when contract line metadata
            // is missing, an empty map is cached and kept until Clear.
            _lineToContractLineIMField = new Dictionary<string, string>();

            var clMetadata = metadataProvider.GetDescribeObjectResult("contract_line__v", null);

            if (clMetadata == null)
            {
                return;
            }

            var imlMetadata = metadataProvider.GetDescribeObjectResult("inventory_monitoring_line__v", null);

            if (clMetadata == null)
            {
                return;
            }

            foreach (var field in clMetadata.Fields)
            {
                var fieldName = field.Name;
                if (fieldName.StartsWith("IM_"))
                {
                    // Example: a contract line field IM_facings_simple__v gives facings_simple__v,
                    // which is resolved against the inventory line metadata; a match maps that
                    // inventory field's name to IM_facings_simple__v.
                    var zvodFieldName = fieldName.Substring(3);
                    // With no inventory line metadata, no pair is added.
                    var imlField = imlMetadata == null ? null : imlMetadata.GetZvodSourceField(field, zvodFieldName);
                    if (imlField != null)
                    {
                        // Dictionary.Add throws if two contract line fields resolve to the same
                        // inventory line field.
                        _lineToContractLineIMField.Add(imlField.Name, fieldName);
                    }
                }
            }
        }

        /// <summary>
        /// Forces the next GetLineToContractLineField call to rebuild the map from the current
        /// metadata.
        /// </summary>
        public static void Clear()
        {
            _lineToContractLineIMField = null;
        }

        #region Comparable & Sortable

        /// <summary>
        /// Per-instance caches for the product sort code and sort name. Null means not looked up
        /// yet, and an empty string means the lookup found nothing. Neither cache is reset when
        /// product__v changes.
        /// </summary>
        private string _sortCode;

        private string _sortName;

        public int CompareTo(MInventoryMonitoringLine other)
        {

            int iRes = 0;
            // Then sort by sort codes
            iRes = AssortmentSortCode.CompareTo(other.AssortmentSortCode);
            if (iRes != 0)
            {
                return iRes;
            }

            // Blank or whitespace sort codes go after non-blank ones. Example: code "A10" against
            // a blank code gives -1. Two blank codes fall through to string.Compare.
            var actCode = GetProductSortCode();
            var thatCode = other.GetProductSortCode();
            if (string.IsNullOrWhiteSpace(actCode))
            {
                if (!string.IsNullOrWhiteSpace(thatCode))
                {
                    iRes = 1;
                }
            }
            else if (string.IsNullOrWhiteSpace(thatCode))
            {
                iRes = -1;
            }

            if (iRes == 0)
            {
                iRes = string.Compare(actCode, thatCode);
            }

            // Then sort by product name.
            if (iRes == 0)
            {
                iRes = GetProductSortName().CompareTo(other.GetProductSortName());
            }


            if (iRes == 0)
            {
                // Rank is the last tiebreaker, so lines with equal assortment value, code and name
                // come out in ascending rank.
                iRes = line_rank__v.CompareTo(other.line_rank__v);
            }

            return iRes;
        }


        public string GetProductSortCode()
        {
            if (_sortCode != null)
            {
                return _sortCode;
            }

            // A loaded product__vr reference is used first; it is cast to MProduct to read its
            // sort code.
            if (References.ContainsKey("product__vr"))
            {
                var product = References["product__vr"] as MProduct;
                _sortCode = product.sort_code__v;
            }
            // Falls back to a lookup by id that fetches only sort_code__v, also when the
            // referenced product has no sort code. A missing product caches an empty string, so
            // the lookup is not repeated.
            if (_sortCode == null)
            {
                var objProduct = DataServiceUtils.GetObjectFromId("product__v", this.product__v , new List<string> { "sort_code__v" }) as MProduct;

                if (objProduct != null)
                {
                    _sortCode = objProduct.sort_code__v;
                }
                else
                {
                    _sortCode = string.Empty;
                }

            }
            return _sortCode;
        }


        public string GetProductSortName()
        {
            if (_sortName != null)
            {
                return _sortName;
            }

            // Unlike GetProductSortCode, a present reference is used as it is. A null name there
            // is not looked up by id, and it leaves the cache null, so the reference is read again
            // on the next call.
            if (References.ContainsKey("product__vr"))
            {

                _sortName = References["product__vr"].name__v;
            }
            else
            {
                var objProduct = DataServiceUtils.GetObjectFromId("product__v", this.product__v , new List<string> { "name__v" }) as MProduct;

                if (objProduct != null)
                {
                    _sortName = objProduct.name__v;
                }
                else
                {
                    _sortName = string.Empty;
                }
            }

            return _sortName;
        }
        #endregion
    }
}
