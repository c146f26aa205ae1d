/*
 * Wraps either an MKeyMessage or an MDocument behind one set of properties. Most getters and
 * setters pass their own name to the base GetValue/SetValue, which look it up in the field map
 * picked when the object is first initialized: KeyMessageFieldLookup for key messages,
 * DocumentFieldLookup for documents. A property with no entry in the active map reads its default
 * and ignores writes. Members such as DetailGroup, Category and DisplayOrder read MKeyMessage
 * fields directly and fall back to empty or null for documents. Product lists come from the base
 * class, fed here by the legacy single-product overrides, and they drive both ProductAndCategory
 * and the sort order in CompareTo.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Model;
using SeltaVo.Utils;

namespace MelneDor.Common.Applications.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicalKeyMessage : LogicalObjectBase, IComparable<LogicalKeyMessage>
    {
        private string _mediaThumbFilePath;

        /// <summary>
        /// Keys come from nameof, so a renamed property keeps its entry in step. KeyMessageId and
        /// AdvancedSearchMatchId both map to "id", so they read and write the same field.
        /// </summary>
        protected static readonly FrozenDictionary<string, string> KeyMessageFieldLookup =
            new Dictionary<string, string>
            {
                {nameof(KeyMessageId), "id"},
                {nameof(Name), "name__v"},
                {nameof(CdnPath), "cdn_path__v"},
                {nameof(MediaFileCrc), "media_file_crc__v"},
                {nameof(MediaFileName), "media_file_name__v"},
                {nameof(VaultExternalId), "vault_external_id__v"},
                {nameof(SharedResource), "shared_resource__v"},
                {nameof(IsSharedResource), "is_shared_resource__v"},
                {nameof(Description), "description__v"},
                {nameof(CLM_ID), "clm_id__v"},
                {nameof(SlideVersion), "slide_version__v"},
                {nameof(Segment), "segment__v"},
                {nameof(Status), "key_message_status__v"},
                {nameof(SlideNotes), "hq_slide_notes__v"},
                {nameof(DisableActions), "disable_actions__v"},
                {nameof(CustomReaction), "custom_reaction__v"},
                {nameof(TargetPlatform), "target_platform__v"},
                {nameof(VaultGuid), "vault_guid__v"},
                {nameof(Keywords), "keywords__v"},
                {nameof(Url), "url__v"},
                {nameof(MediaType), "media_type__v"},
                {nameof(AdvancedSearchMatchId), "id"}
            }.ToFrozenDictionary();

        /// <summary>
        /// Uses the same keys as the key message map but document field names. Here
        /// AdvancedSearchMatchId maps to "document_id", apart from KeyMessageId's "id". Each key
        /// must equal the property name exactly, because GetValue finds the entry by its caller's
        /// member name.
        /// </summary>
        protected static readonly FrozenDictionary<string, string> DocumentFieldLookup =
            new Dictionary<string, string>
            {
                {nameof(KeyMessageId), "id"},
                {nameof(Name), "name__v"},
                {nameof(CdnPath), "cdn_path__v"},
                {nameof(MediaFileCrc), "media_file_crc__v"},
                {nameof(MediaFileName), "media_file_name__v"},
                {nameof(VaultExternalId), "source_vault_external_id__v"},
                {nameof(SharedResource), "shared_resource_backing_field__x"},
                {nameof(IsSharedResource), "is_shared_resource_backing_field__x"},
                {nameof(Description), "title__v"},
                {nameof(CLM_ID), "clm_id__v"},
                {nameof(SlideVersion), "VersionString"},
                {nameof(Segment), "segment__v"},
                {nameof(Status), "status__v"},
                {nameof(SlideNotes), "HqSlideNotes"},
                {nameof(DisableActions), "disable_actions__v"},
                {nameof(CustomReaction), "custom_reaction__v"},
                {nameof(TargetPlatform), "target_platform__v"},
                {nameof(VaultGuid), "source_vault_guid__v"},
                {nameof(Keywords), "keyword_backing_field__x"},
                {nameof(Url), "website_backing_field__x"},
                {nameof(MediaType), "media_type__v"},
                {nameof(AdvancedSearchMatchId), "document_id"}
            }.ToFrozenDictionary();

        /// <summary>
        /// The getter yields null while a document backs the object, so NullValueHandling.Ignore
        /// leaves out whichever of the two backing properties does not apply. The setter goes
        /// through Initialize, which keeps any FieldLookup already set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MKeyMessage KeyMessageBackingObject
        {
            get => BackingObject as MKeyMessage;
            set => Initialize(value, KeyMessageFieldLookup);
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MDocument DocumentBackingObject
        {
            get => BackingObject as MDocument;
            set => Initialize(value, DocumentFieldLookup);
        }

        /// <summary>
        /// Json.NET uses this constructor; the backing object then arrives through one of the two
        /// backing-object setters.
        /// </summary>
        [JsonConstructor] private LogicalKeyMessage()
        {
        }

        /// <summary>
        /// A null argument leaves BackingObject unset, so every mapped property returns its
        /// default.
        /// </summary>
        public LogicalKeyMessage(MKeyMessage backingObject)
        {
            Initialize(backingObject, KeyMessageFieldLookup);
        }

        public LogicalKeyMessage(MDocument backingObject)
        {
            Initialize(backingObject, DocumentFieldLookup);
        }

        public string KeyMessageId
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string MediaFileCrc
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string CdnPath
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string MediaFileName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Description
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string VaultExternalId
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string SharedResource
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool IsSharedResource
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string CLM_ID
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Only key messages carry a detail group; documents get an empty string.
        /// </summary>
        public string DetailGroup => BackingObject is MKeyMessage mkm ? mkm.detail_group__v : string.Empty;

        public string DetailGroupName => BackingObject is MKeyMessage mkm ? mkm.Detail_Group_Name_vod__x : string.Empty;

        public string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// SlideVersion is read-only; documents read it from "VersionString" rather than a "__v"
        /// field.
        /// </summary>
        public string SlideVersion => GetValue<string>();

        public string Segment
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Status
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string SlideNotes
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string DisableActions
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Keywords
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string CustomReaction
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string AdvancedSearchMatchId
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Without a backing object, each call returns a new empty list.
        /// </summary>
        public List<string> CustomReactions =>
            BackingObject switch
            {
                MKeyMessage mkm => mkm.CustomReactions,
                MDocument doc => doc.CustomReactions,
                _ => new List<string>()
            };

        public List<string> CustomVehicles =>
            BackingObject is MKeyMessage mkm ? mkm.CustomVehicles : new List<string>();

        public string Category => BackingObject is MKeyMessage mkm ? mkm.category__v : string.Empty;

        /// <summary>
        /// Asks the metadata provider for the label of name__v on the backing object's SObjName
        /// each time it is read. It returns an empty string when no field comes back.
        /// </summary>
        public string NameLabel =>
            ServiceLocator.Current.GetInstance<IMetadataProvider>()
                .GetObjectField(nameof(MKeyMessage.name__v), BackingObject.SObjName, true)
                ?.Label ?? string.Empty;

        public string MediaThumbFilePath => _mediaThumbFilePath;

        /// <summary>
        /// For a key message with products "A, B" and category__v "c1" labelled "Cat", this returns
        /// "A, B (Cat)". If the label is empty, the raw "c1" is shown instead. Documents and key
        /// messages without a category get just the product names.
        /// </summary>
        public string ProductAndCategory
        {
            get
            {
                if (BackingObject is not MKeyMessage mkm || string.IsNullOrEmpty(mkm.category__v))
                    return ProductNameString;

                var categoryLabel = ServiceLocator.Current.GetInstance<IMetadataProvider>()
                    .GetPicklistLabel(mkm.category__v, "key_message__v", "category__v");

                if (string.IsNullOrEmpty(categoryLabel))
                    categoryLabel = mkm.category__v;

                return ProductNameString + " (" + categoryLabel + ")";
            }
        }

        /// <summary>
        /// Resolves the path once: it runs only when MediaFileName is set and no path is cached
        /// yet. The result is turned into an 8.3 short path, stored, and announced only if it is
        /// non-empty. Any exception is swallowed and leaves the path unset, so a later call tries
        /// again.
        /// </summary>
        public void SetMediaThumbFilePath()
        {
            try
            {
                if (!string.IsNullOrEmpty(MediaFileName) && string.IsNullOrEmpty(_mediaThumbFilePath))
                {
                    var filePath = ServiceLocator.Current.GetInstance<IMediaUtils>()
                        .GetThumbnailPath(KeyMessageId, CdnPath, MediaFileCrc, MediaFileName)
                        .ToShortPath_8point3_Name();

                    if (!string.IsNullOrEmpty(filePath))
                    {
                        _mediaThumbFilePath = filePath;
                        RaisePropertyChanged(nameof(MediaThumbFilePath));
                    }
                }
            }
            catch (Exception)
            {
                // HANDLED
            }
        }

        public string Vehicle
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string TargetPlatform
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string VaultGuid
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Url
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string MediaType
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool IsKeyMessageDownloaded { get; set; }

        /// <summary>
        /// Counts as CLM content when CLM_ID is non-empty or MediaFileName holds non-whitespace
        /// text.
        /// </summary>
        public bool IsCLMKeyMessage()
        {
            return !string.IsNullOrEmpty(CLM_ID) || !string.IsNullOrWhiteSpace(MediaFileName);
        }

        /// <summary>
        /// Returns the linked Product only when product__v passes IsSomething(true), and null
        /// otherwise; the base UserProducts list then stays empty.
        /// </summary>
        protected override MProduct GetLegacySingleProduct()
        {
            return BackingObject is MKeyMessage mkm && mkm.product__v.IsSomething(true) ? mkm.Product : null;
        }

        protected override string GetLegacySingleProductId()
        {
            return (BackingObject as MKeyMessage)?.product__v;
        }

        protected override string GetLegacySingleProductName()
        {
            return (BackingObject as MKeyMessage)?.Product_Name_vod__x;
        }

        public bool IsLegacyKeyMessage()
        {
            return BackingObject is MKeyMessage;
        }

        /// <summary>
        /// True whenever TargetPlatform is anything but "vault__v", compared without case,
        /// including null or empty.
        /// </summary>
        public bool IsLegacyCLMContent => !IsVaultCLMContent;

        public bool IsVaultCLMContent => string.Equals(TargetPlatform, "vault__v", StringComparison.OrdinalIgnoreCase);

        public bool IsWebsitePresentationSupported => !string.IsNullOrEmpty(Url);

        /// <summary>
        /// False when there are no user products.
        /// </summary>
        public bool RequireKeyMessage => UserProducts.Any(x => x.require_key_message__v);

        /// <summary>
        /// Sorts by three keys in turn: the first user product, then DisplayOrder, then Name. At
        /// each stage a missing value sorts after a present one, and two missing values tie and
        /// pass to the next key. For example, two key messages sharing product P1, one with display
        /// order 2 and one with none, give -1 for the ordered one.
        /// </summary>
        public int CompareTo(LogicalKeyMessage other)
        {
            var product = UserProducts.FirstOrDefault();
            var otherProduct = other.UserProducts.FirstOrDefault();
            var result = product == null
                ? otherProduct == null ? 0 : 1
                : otherProduct == null
                    ? -1
                    : product.CompareTo(otherProduct);

            if (result == 0)
            {
                if (DisplayOrder.HasValue)
                {
                    result = other.DisplayOrder.HasValue
                        ? DisplayOrder.Value.CompareTo(other.DisplayOrder.Value)
                        : -1;
                }
                else
                {
                    result = !other.DisplayOrder.HasValue ? 0 : 1;
                }

                if (result == 0)
                {
                    // An empty name sorts after a non-empty one, and two empty names are equal.
                    // Name.CompareTo uses the current culture.
                    result = string.IsNullOrEmpty(Name)
                        ? string.IsNullOrEmpty(other.Name) ? 0 : 1
                        : string.IsNullOrEmpty(other.Name) ? -1 : Name.CompareTo(other.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Always null for documents, so two documents tie here and are ordered by name.
        /// </summary>
        public int? DisplayOrder => (BackingObject as MKeyMessage)?.display_order__v;

        /// <summary>
        /// Wraps a clone of the backing object in a new instance, which gets the default map for
        /// its type. The cached thumbnail path and IsKeyMessageDownloaded are not carried over.
        /// Returns null when there is no backing object.
        /// </summary>
        public LogicalKeyMessage Clone()
        {
            if (BackingObject is MKeyMessage mkm)
                return new LogicalKeyMessage((MKeyMessage) mkm.Clone(null));

            if (BackingObject is MDocument doc)
                return new LogicalKeyMessage((MDocument) doc.Clone(null));

            return null;
        }

        /// <summary>
        /// Works like Clone, but clears the product and detail-group fields on the cloned backing
        /// object before wrapping it. The original object keeps its products.
        /// </summary>
        public LogicalKeyMessage CloneWithoutProducts()
        {
            if (BackingObject is MKeyMessage mkm)
            {
                var clonedMkm = (MKeyMessage) mkm.Clone(null);
                clonedMkm.product__v = null;
                clonedMkm.detail_group__v = null;
                return new LogicalKeyMessage(clonedMkm);
            }

            if (BackingObject is MDocument doc)
            {
                var clonedDoc = (MDocument) doc.Clone(null);
                clonedDoc.product__v = null;
                clonedDoc.product_group__v = null;
                clonedDoc.detail_group__v = null;
                clonedDoc.detail_product__v = null;
                return new LogicalKeyMessage(clonedDoc);
            }

            return null;
        }
    }
}
