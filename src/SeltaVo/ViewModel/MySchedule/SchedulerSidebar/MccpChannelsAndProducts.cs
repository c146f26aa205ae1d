/*
 * Holds the sidebar display choice, which is an object/field pair with an optional MCCP plan,
 * channel and product selection, and builds the pick lists used to make that choice.
 * MccpConfiguration stores the three ids as strings that default to empty, and its CopyFrom turns
 * null into empty. SidebarDisplayConfiguration copies its MccpConfiguration in Update, CopyFrom
 * and ResetToDefault, so those calls never alias the caller's instance. In bookmarks a
 * configuration round-trips as plain Object::Field text, or as full JSON when MCCP ids are set; in
 * the stored option it is always JSON. The static builders regroup repository products or plan
 * fields under entries flagged as section headers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SeltaVo.Repository;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar
{
    [DebuggerDisplay("MccpConfiguration Plan '{PlanId}' Channel '{ChannelId}' Product '{ProductId}'")]
    public class MccpConfiguration
    {
        // iPad only
        private const string AllProductsValueForiPad = "<null>";
        [JsonIgnore]
        public string ProductIdForiPad
        {
            // Example: ProductId "" reads as "<null>", and "abc" reads as "abc".
            get => !string.IsNullOrEmpty(ProductId) ? ProductId : AllProductsValueForiPad;
            // "<null>", null or whitespace are stored as an empty product id, so "" → "<null>" →
            // "" round-trips.
            set => ProductId = (string.IsNullOrWhiteSpace(value) || value == AllProductsValueForiPad) ? String.Empty : value;
        }
        [JsonIgnore]
        public bool HasData => !string.IsNullOrWhiteSpace(PlanId) || !string.IsNullOrWhiteSpace(ChannelId) || !string.IsNullOrWhiteSpace(ProductId);
        public string PlanId { get; set; } = string.Empty;
        public string ChannelId { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;

        /// <summary>
        /// Json.NET matches these parameters to the properties by name, and any id missing from the
        /// JSON defaults to "".
        /// </summary>
        [JsonConstructor]
        public MccpConfiguration(string planId = "", string channelId = "", string productId = "")
        {
            PlanId = planId;
            ChannelId = channelId;
            ProductId = productId;
        }

        /// <summary>
        /// A null source yields an all-empty configuration through CopyFrom.
        /// </summary>
        public MccpConfiguration(MccpConfiguration mccpConfiguration)
        {
            CopyFrom(mccpConfiguration);
        }

        /// <summary>
        /// Compares the three ids ordinally, so a null id and an empty id count as different.
        /// </summary>
        public bool ConfigEquals(MccpConfiguration mccp)
        {
            if (mccp == null)
                return false;
            return PlanId == mccp.PlanId && ChannelId == mccp.ChannelId && ProductId == mccp.ProductId;
        }

        public void CopyFrom(MccpConfiguration mccpConfiguration)
        {
            PlanId = mccpConfiguration?.PlanId ?? string.Empty;
            ChannelId = mccpConfiguration?.ChannelId ?? string.Empty;
            ProductId = mccpConfiguration?.ProductId ?? string.Empty;
        }

        public void Clear()
        {
            PlanId = String.Empty;
            ChannelId = String.Empty;
            ProductId = String.Empty;
        }

        /// <summary>
        /// Products are looked up per channel, so both the channel id and the product id are
        /// required; otherwise, or when no picklist exists or no product matches, the result is
        /// null.
        /// </summary>
        public MCCPProductPickListItem GetProduct()
        {
            if (string.IsNullOrEmpty(ProductId) || string.IsNullOrEmpty(ChannelId))
            {
                return null;
            }
            var products = RepoMCCP.GetProductPicklist(ChannelId);
            if (products == null)
                return null;
            return products.FirstOrDefault(p => p.ProductId == ProductId);
        }

        public McCycleChannel GetChannel()
        {
            // An empty channel returns null without consulting the sidebar singleton.
            if (string.IsNullOrEmpty(ChannelId))
            {
                return null;
            }

            return VMSchedulerSidebarMCCP.Instance.GetMcCycleChannel(ChannelId);
        }
    }

    [DebuggerDisplay("SidebarDisplayConfiguration: {Label} : {ObjectApiName} -> {FieldApiName}")]
    public class SidebarDisplayConfiguration
    {
        /// <summary>
        /// Used as the ObjectApiName of the synthetic "All Products" entry; GetAvailableMCCPFields
        /// checks for it to treat the selection as channel level.
        /// </summary>
        public const string ALL_PRODUCTS_KEY = "mc_cycle_product_all";
        public const string FormattedAddressFieldName = "PreferredAddrNameAndLine2";
        public const string POINTER_SYMBOL = "→";
        /// <summary>
        /// Resolved from the service locator on every access rather than being cached.
        /// </summary>
        protected static IMetadataProvider _metadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public string Label { get; set; }
        public string ObjectApiName { get; protected set; }
        public string FieldApiName { get; protected set; }
        public MccpConfiguration MCCPConfiguration { get; set; }
        [JsonIgnore]
        public bool HasMCCP => MCCPConfiguration.HasData;
        public static string FormattedAddressLabel => MessageManager.getMessageCatalogWithDefault("FORMATTED_ADDRESS", "COMMON", "Formatted Address");

        [JsonIgnore]
        public bool IsDefault => ObjectApiName == "address__v" && FieldApiName == FormattedAddressFieldName;

        [JsonIgnore]
        public bool IsCategorySectionHeader { get; set; }

        [JsonIgnore]
        public string GroupAndLabel { get; set; }

        /// <summary>
        /// Takes a SidebarDisplayConfiguration parameter, so it is an overload and leaves
        /// object.Equals and hashing unchanged; Label and GroupAndLabel are ignored.
        /// </summary>
        public bool Equals(SidebarDisplayConfiguration c)
        {
            if (c == null)
                return false;
            return ObjectApiName == c.ObjectApiName && FieldApiName == c.FieldApiName && MCCPConfiguration.ConfigEquals(c.MCCPConfiguration);
        }

        [JsonIgnore]
        public string FormattedName => GetFormattedName(ObjectApiName, FieldApiName);

        /// <summary>
        /// With both metadata entries found the result is "object label → field label", for example
        /// labels "Account" and "Name" give "Account → Name". When no field definition is returned
        /// for the formatted-address pair, the localized formatted-address label is used instead.
        /// In all other cases the result is an empty string.
        /// </summary>
        public static string GetFormattedName(string objectApiName, string fieldApiName)
        {
            var objectMetadata = _metadataProvider.GetDescribeObjectResult(objectApiName);
            var fieldMetadata = _metadataProvider.GetFieldDefn(objectApiName, fieldApiName);
            if (objectMetadata != null && fieldMetadata != null)
                return $"{objectMetadata.Label} {POINTER_SYMBOL} {fieldMetadata.Label}";
            else if (objectMetadata != null && objectApiName == "address__v" && fieldApiName == FormattedAddressFieldName)
                return $"{objectMetadata.Label} {POINTER_SYMBOL} {FormattedAddressLabel}";
            else
                return "";
        }

        [JsonIgnore]
        public string display_configuration__v
        {
            // The getter and setter go through SerializeForBookmark and ParseDisplayConfiguration,
            // so the two string forms stay interchangeable; JsonIgnore keeps the property out of
            // the JSON itself.
            get => SerializeForBookmark();
            set => CopyFrom(ParseDisplayConfiguration(value));
        }

        /// <summary>
        /// With MCCP ids set, the whole object is written as JSON without its JsonIgnore members;
        /// otherwise only "object::field" is written, such as
        /// "address__v::PreferredAddrNameAndLine2". ParseDisplayConfiguration accepts both forms.
        /// </summary>
        public string SerializeForBookmark()
        {
            if (MCCPConfiguration.HasData)
                return JsonConvert.SerializeObject(this);
            return ObjectApiName + "::" + FieldApiName;
        }

        /// <summary>
        /// Display Configuration used when displaying resources icons in the scheduler.
        /// If empty, the default configuration (the formatted address) gets applied.
        /// </summary>
        public SidebarDisplayConfiguration(string objectApiName = "", string fieldApiName = "", MccpConfiguration mccpConfiguration = null)
        {
            Update(objectApiName, fieldApiName, mccpConfiguration);
        }

        public void Update(string objectApiName = "", string fieldApiName = "", MccpConfiguration mccpConfiguration = null)
        {
            // The default applies only when both names are blank; if just one is blank, the pair
            // is kept as given.
            if (string.IsNullOrWhiteSpace(objectApiName) && string.IsNullOrWhiteSpace(fieldApiName))
            {
                ResetToDefault();
                return;
            }

            ObjectApiName = objectApiName;
            FieldApiName = fieldApiName;
            // Copying means later edits to the caller's MccpConfiguration do not reach this
            // instance, and a null argument becomes all-empty ids.
            MCCPConfiguration = new MccpConfiguration(mccpConfiguration);
        }

        /// <summary>
        /// A null source leaves this instance unchanged; unlike Clone, this also copies Label.
        /// </summary>
        public void CopyFrom(SidebarDisplayConfiguration sidebarDisplayConfiguration)
        {
            if (sidebarDisplayConfiguration != null)
            {
                Label = sidebarDisplayConfiguration.Label;
                ObjectApiName = sidebarDisplayConfiguration.ObjectApiName;
                FieldApiName = sidebarDisplayConfiguration.FieldApiName;
                MCCPConfiguration = new MccpConfiguration(sidebarDisplayConfiguration.MCCPConfiguration);
            }
        }

        public void ResetToDefault()
        {
            ObjectApiName = "address__v";
            FieldApiName = FormattedAddressFieldName;
            MCCPConfiguration = new MccpConfiguration(string.Empty, string.Empty, string.Empty);
        }

        public static SidebarDisplayConfiguration GetDefaultDisplayConfiguration()
        {
            return new SidebarDisplayConfiguration("address__v", FormattedAddressFieldName);
        }

        public global::Metadata.SeltaVo.Metadata.VaultObject.Field GetField()
        {
            return _metadataProvider.GetFieldDefn(ObjectApiName, FieldApiName);
        }

        public SidebarDisplayConfiguration Clone()
        {
            // Label, GroupAndLabel and IsCategorySectionHeader are not carried over to the clone.
            return new SidebarDisplayConfiguration(ObjectApiName, FieldApiName, MCCPConfiguration);
        }

        public static SidebarDisplayConfiguration GetFromVodOptionsOrDefault()
        {
            // Blank option text, or JSON that deserializes to null, falls back to the
            // formatted-address default.
            var jsonStringConfig = TortenexOptions.getVodOption(TortenexOptions.SIDEBAR_DISPLAY_CONFIG);
            if (!string.IsNullOrWhiteSpace(jsonStringConfig))
            {
                var item = JsonConvert.DeserializeObject<SidebarDisplayConfiguration>(jsonStringConfig);
                if (item != null)
                {
                    return item;
                }
            }
            return new SidebarDisplayConfiguration();
        }

        public static void SaveInVodOptions(SidebarDisplayConfiguration item)
        {
            // Writes the JSON form that GetFromVodOptionsOrDefault reads back.
            var jsonString = JsonConvert.SerializeObject(item);
            TortenexOptions.updateVodOption(TortenexOptions.SIDEBAR_DISPLAY_CONFIG, jsonString);
        }

        public static SidebarDisplayConfiguration ParseDisplayConfiguration(string display_configuration__v)
        {
            // Blank input gives the formatted-address default. Brace-wrapped text is tried as JSON
            // first, and a JsonException falls through to the Object::Field split.
            if (String.IsNullOrWhiteSpace(display_configuration__v))
            {
                return GetDefaultDisplayConfiguration();
            }
            else if (display_configuration__v.StartsWith("{") && display_configuration__v.EndsWith("}"))
            {
                try
                {
                    return JsonConvert.DeserializeObject<SidebarDisplayConfiguration>(display_configuration__v);
                }
                catch (JsonException)
                {
                    // This isn't a JSON string, so try parsing it as the object::field format below
                }
            }
            // The split is limited to 2 pieces, so "a::b::c" becomes "a" and "b::c"; text with no
            // "::" throws FormatException. Both pieces are trimmed, and "::" alone resets to the
            // default through Update.
            string[] pieces = display_configuration__v.Split(new string[] { "::" }, 2, StringSplitOptions.None);
            if (pieces.Length != 2)
                throw new FormatException("Display segment '" + display_configuration__v + "' must have exactly 2 parts (Object::Field).");
            return new SidebarDisplayConfiguration(pieces[0].Trim(), pieces[1].Trim());
        }

        public static List<SidebarDisplayConfiguration> GetProductList(SidebarDisplayConfiguration selectedChannel, string planId)
        {
            // A channel with no picklist is treated as having no products.
            List<MCCPProductPickListItem> products = RepoMCCP.GetProductPicklist(selectedChannel.MCCPConfiguration.ChannelId)?.ToList() ?? new List<MCCPProductPickListItem>();
            var categorizedProductsToDisplay = CategorizeAndSort(selectedChannel, planId, products);
            // The "All Products" entry is put first only when at least one product survives
            // filtering. It carries the plan and channel but an empty product id.
            if (categorizedProductsToDisplay.Count > 0)
            {
                categorizedProductsToDisplay.Insert(0, new SidebarDisplayConfiguration(ALL_PRODUCTS_KEY, String.Empty, new MccpConfiguration(planId, selectedChannel.MCCPConfiguration.ChannelId))
                {
                    Label = ALL_PRODUCTS_LABEL,
                    GroupAndLabel = $"{ALL_PRODUCTS_LABEL} @ {selectedChannel?.Label}",
                });
                
            }
            return categorizedProductsToDisplay;
        }

        private static List<SidebarDisplayConfiguration> CategorizeAndSort(SidebarDisplayConfiguration selectedChannel, string planId, List<MCCPProductPickListItem> products)
        {
            var displayCollection = new List<SidebarDisplayConfiguration>();
            // Drops entries with no id and the repository's none entry. This mutates the list
            // passed in, which GetProductList creates fresh with ToList.
            products.RemoveAll(x => string.IsNullOrEmpty(x.ProductId) || x.ProductId == RepoMCCP.noneText);
            if (products.Count == 0)
            {
                return displayCollection;
            }

            // Groups products by GroupName, and each group then yields one header entry followed
            // by its products.
            Dictionary<string, List<MCCPProductPickListItem>> group = new Dictionary<string, List<MCCPProductPickListItem>>();

            foreach (var item in products)
            {
                if (!group.ContainsKey(item.GroupName))
                    group[item.GroupName] = new List<MCCPProductPickListItem>();

                group[item.GroupName].Add(item);
            }

            foreach (var kvp in group)
            {
                // The header entry has no product id, and IsCategorySectionHeader marks it as a
                // section title rather than a selectable product.
                displayCollection.Add(new SidebarDisplayConfiguration("mc_cycle_product__v", String.Empty, new MccpConfiguration(planId, selectedChannel.MCCPConfiguration.ChannelId))
                {
                    Label = kvp.Key,
                    GroupAndLabel = kvp.Key,
                    IsCategorySectionHeader = true
                });

                // Products are sorted by name within their group using a case-insensitive ordinal
                // comparison.
                kvp.Value.Sort((x, y) => string.Compare(x.ProductName, y.ProductName, StringComparison.OrdinalIgnoreCase));
                // Each product entry carries the plan, channel and its own product id. Its
                // GroupAndLabel reads "Product @ Channel".
                displayCollection.AddRange(kvp.Value.Select(p => new SidebarDisplayConfiguration("mc_cycle_product__v", String.Empty, new MccpConfiguration(planId, selectedChannel.MCCPConfiguration.ChannelId, p.ProductId))
                {
                    Label = p.ProductName,
                    GroupAndLabel = $"{p.ProductName} @ {selectedChannel?.Label}",
                }));
            }
            return displayCollection;
        }


        /// <summary>
        /// With no product or "All Products" selected, product-level plan fields are removed; with
        /// a specific product, channel-level fields are removed instead. A null plan gives an empty
        /// list. The remaining fields are then regrouped under headers.
        /// </summary>
        public static List<SidebarDisplayConfiguration> GetAvailableMCCPFields(VMSchedulerConfigureDisplayItem selectedPlan, SidebarDisplayConfiguration selectedChannel, SidebarDisplayConfiguration selectedProduct)
        {
            List<SidebarDisplayConfiguration> availableFields = new List<SidebarDisplayConfiguration>();
            if (selectedPlan != null)
            {
                if (selectedProduct == null || selectedProduct.ObjectApiName == ALL_PRODUCTS_KEY)
                {
                    availableFields.AddRange(selectedPlan.Fields.Where(x => x.ObjectApiName != "mc_cycle_plan_product__v"));
                }
                else
                {
                    availableFields.AddRange(selectedPlan.Fields.Where(x => x.ObjectApiName != "mc_cycle_plan_channel__v"));
                }

                CreateSectionHeaders(availableFields, selectedPlan, selectedChannel, selectedProduct);
            }
            return availableFields;
        }

        // This is done to properly group the fields under their section names after selecting target, channel, product.
        // Otherwise, one section can be printed in many non-continuous parts of the list as selecting other values 
        // pushes the section items below other section items
        private static void CreateSectionHeaders(List<SidebarDisplayConfiguration> availableFields, VMSchedulerConfigureDisplayItem selectedPlan, SidebarDisplayConfiguration selectedChannel, SidebarDisplayConfiguration selectedProduct)
        {
            var targetName = MessageManager.getMessageCatalogWithDefault("TARGET", "Multichannel", "Target");
            var channelName = selectedChannel?.Label ?? MessageManager.getMessageCatalogWithDefault("MCCP_CHANNEL", "Multichannel", "Channel");
            // Example: product label "Alpha" under channel "Email" gives "Alpha @ Email"; with no
            // product selected it is empty.
            var productName = selectedProduct != null ? $"{selectedProduct.Label} @ {selectedChannel.Label}" : string.Empty;

            List<SidebarDisplayConfiguration> targetFields = new List<SidebarDisplayConfiguration>();
            List<SidebarDisplayConfiguration> channelFields = new List<SidebarDisplayConfiguration>();
            List<SidebarDisplayConfiguration> productFields = new List<SidebarDisplayConfiguration>();

            // Each field's GroupAndLabel is prefixed with its section name, such as "Target -
            // Label", and the field is bucketed by its owning plan object.
            foreach (var field in availableFields)
            {
                if (field.ObjectApiName == "mc_cycle_plan_target__v")
                {
                    field.GroupAndLabel = $"{targetName} - {field.Label}";
                    targetFields.Add(field);
                }
                else if (field.ObjectApiName == "mc_cycle_plan_channel__v")
                {
                    field.GroupAndLabel = $"{channelName} - {field.Label}";
                    channelFields.Add(field);
                }
                else if (field.ObjectApiName == "mc_cycle_plan_product__v")
                {
                    field.GroupAndLabel = $"{productName} - {field.Label}";
                    productFields.Add(field);
                }
            }

            // The list is cleared and only the three buckets are re-added, so fields belonging to
            // any other object are dropped. Targets come first, then channel, then product.
            availableFields.Clear();

            AppendGroupWithHeader(availableFields, targetFields, targetName);
            AppendGroupWithHeader(availableFields, channelFields, channelName);
            AppendGroupWithHeader(availableFields, productFields, productName);
        }

        private static void AppendGroupWithHeader(List<SidebarDisplayConfiguration> destination, List<SidebarDisplayConfiguration> groupFields, string headerLabel)
        {
            // Empty groups add nothing, so no header is ever left without items.
            if (groupFields.Count == 0) return;
            // Built with the parameterless constructor, the header's object/field is the
            // formatted-address default; only IsCategorySectionHeader tells it apart.
            destination.Add(new SidebarDisplayConfiguration() { IsCategorySectionHeader = true, Label = headerLabel, GroupAndLabel = headerLabel });
            destination.AddRange(groupFields);
        }

        /// <summary>
        /// Resolved once, when the class's static fields are initialized.
        /// </summary>
        public static string ALL_PRODUCTS_LABEL = MessageManager.getMessageCatalogWithDefault("MCCP_ALL_PRODUCTS_FILTER", "Multichannel", "All Products");
    }
}
