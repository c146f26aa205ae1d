/*
 * Base for wrappers that expose fields of an SObject through named properties. Initialize sets the
 * backing object and the first field map. GetValue and SetValue then turn the calling property's
 * name into a field name and read or write it, with a change notification on each write. Product
 * queries pass straight to MDocument when a document backs the object. Otherwise they are built
 * from the virtual single-product hooks, which return null here unless a subclass overrides them.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.Model;
namespace MelneDor.Common.Applications.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class LogicalObjectBase : BindableBaseThreadSafe
    {
        /// <summary>
        /// Held as a frozen copy of whatever map was assigned.
        /// </summary>
        private IDictionary<string, string> _fieldLookup;
        /// <summary>
        /// Cached product list for objects not backed by a document; Initialize and
        /// ClearProductCache reset it to null.
        /// </summary>
        private List<MProduct> _legacyUserProducts;

        public SObject BackingObject { get; private set; }

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public IDictionary<string, string> FieldLookup
        {
            get => _fieldLookup;
            // Assigning freezes a copy, so later changes to the source dictionary do not reach
            // this map; null clears it.
            set => _fieldLookup = value?.ToFrozenDictionary();
        }

        /// <summary>
        /// A null backing object is ignored and the current one is kept. Otherwise the backing
        /// object is replaced and the product cache dropped. The first non-null lookup wins, so
        /// re-initializing with a different kind of object still uses the earlier map.
        /// </summary>
        protected void Initialize(
            SObject backingObject,
            IDictionary<string, string> fieldLookup)
        {
            if (backingObject == null)
                return;
            BackingObject = backingObject;
            _legacyUserProducts = null;

            if (FieldLookup == null)
                FieldLookup = fieldLookup;
        }

        /// <summary>
        /// Returns default when there is no backing object, no lookup, no entry for the property,
        /// or a raw value that is not a T. For example, a bool property whose field holds the
        /// string "true" reads as false.
        /// </summary>
        protected T GetValue<T>([CallerMemberName] string propertyName = "")
        {
            if (BackingObject is not null &&
                FieldLookup is not null &&
                FieldLookup.TryGetValue(propertyName, out var fieldName))
            {
                var rawValue = BackingObject.GetValue(fieldName);
                return rawValue is T actualValue ? actualValue : default;
            }

            return default;
        }

        /// <summary>
        /// Writes and notifies only when the property has a mapping; otherwise it does nothing. The
        /// notification is raised even if the value did not change.
        /// </summary>
        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = "")
        {
            if (BackingObject is not null &&
                FieldLookup is not null &&
                FieldLookup.TryGetValue(propertyName, out var fieldName))
            {
                BackingObject.SetValue(fieldName, value);
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Takes a raw field name and skips the lookup; it returns null when there is no backing
        /// object.
        /// </summary>
        public object GetValue(string fieldName)
        {
            return BackingObject?.GetValue(fieldName);
        }

        protected virtual MProduct GetLegacySingleProduct() => null;

        protected virtual string GetLegacySingleProductId() => null;

        protected virtual string GetLegacySingleProductName() => null;

        protected virtual string GetLegacySingleDetailGroupId() => null;

        /// <summary>
        /// Documents answer on every call. Other objects build the list once, holding the legacy
        /// product if there is one, and return that same cached instance, so callers who change it
        /// change the cache.
        /// </summary>
        public List<MProduct> UserProducts
        {
            get
            {
                if (BackingObject is MDocument doc)
                {
                    return doc.UserProducts;
                }

                if (_legacyUserProducts != null)
                {
                    return _legacyUserProducts;
                }

                _legacyUserProducts = [];
                var legacyProduct = GetLegacySingleProduct();
                if (legacyProduct != null)
                {
                    _legacyUserProducts.Add(legacyProduct);
                }

                return _legacyUserProducts;
            }
        }

        public bool HasProducts() => UserProducts.Count > 0;

        public string ProductNameString => string.Join(", ", UserProducts.Select(x => x.ToString()));

        /// <summary>
        /// Returns a new list on each call for non-document objects.
        /// </summary>
        public List<string> GetProductIds()
        {
            if (BackingObject is MDocument doc)
            {
                return doc.GetProductIds();
            }

            var legacyProductId = GetLegacySingleProductId();
            return legacyProductId.IsSomething(true)
                ? [legacyProductId]
                : [];
        }

        public List<string> GetProductNames()
        {
            if (BackingObject is MDocument doc)
            {
                return doc.GetProductNames();
            }

            var legacyProductName = GetLegacySingleProductName();
            return string.IsNullOrEmpty(legacyProductName)
                ? []
                : [legacyProductName];
        }

        public string GetPrimaryProductId()
        {
            return BackingObject is MDocument doc
                ? doc.GetPrimaryProductId()
                : GetLegacySingleProductId();
        }

        public string GetPrimaryDetailGroupId()
        {
            return BackingObject is MDocument doc
                ? doc.GetPrimaryDetailGroupId()
                : GetLegacySingleDetailGroupId();
        }

        public string GetAllProductDetails()
        {
            return (BackingObject as MDocument)?.GetAllProductDetails() ?? string.Empty;
        }

        public string GetUserProductDetails()
        {
            return (BackingObject as MDocument)?.GetUserProductDetails() ?? string.Empty;
        }

        /// <summary>
        /// Outside documents, the product ID must match with case-sensitive equality. The detail
        /// groups must then both be blank or else be equal. With the base hook's null detail group,
        /// ("p1", " ") matches product "p1" but ("p1", "dg") does not.
        /// </summary>
        public bool MatchesProduct(string productId, string detailGroupId)
        {
            if (BackingObject is MDocument doc)
            {
                return doc.MatchesProduct(productId, detailGroupId);
            }

            var legacyProductId = GetLegacySingleProductId();
            var legacyDetailGroupId = GetLegacySingleDetailGroupId();

            return legacyProductId != null && legacyProductId.Equals(productId) &&
                   ((string.IsNullOrWhiteSpace(legacyDetailGroupId) && string.IsNullOrWhiteSpace(detailGroupId)) ||
                    (!string.IsNullOrWhiteSpace(legacyDetailGroupId) &&
                     legacyDetailGroupId.Equals(detailGroupId)));
        }

        /// <summary>
        /// Call this after changing product fields on the backing object so that UserProducts is
        /// rebuilt.
        /// </summary>
        public void ClearProductCache()
        {
            _legacyUserProducts = null;
            if (BackingObject is MDocument doc)
            {
                doc.ClearProductCache();
            }
        }
    }
}
