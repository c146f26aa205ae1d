/*
 * Builds the list of media library filters for CLM presentations from a comma-separated setting.
 * InitFilterFields walks the setting's field names in order, takes the product filter from a
 * caller-supplied delegate and builds every other filter with BuildFilterItem, keeping only the
 * first filter per API name. BuildFilterItem resolves the presentation field definition, rejects
 * unsupported field kinds, collects distinct values from the presentations, splits multi-value
 * lookup and picklist values, and turns each value into a display string. Lookup names come from a
 * per-field id-to-record cache loaded from the local database, and currency amounts carry an
 * abbreviation from a lazily built currency map; both caches persist for the life of the instance.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using MelneDor.Common.Parameters;
using SeltaVo.Service;
using System.Collections.Generic;
using System.Globalization;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Model;
using SeltaVo.Settings;
using System.Linq;
using System;
using System.Collections.ObjectModel;
using CommonServiceLocator;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class ClmFilterFieldsViewModel : IClmFilterFieldsViewModel
    {
        /// <summary>
        /// Caller-supplied source of the product filter; InitFilterFields uses it for product__v
        /// only when the CLM document model is off.
        /// </summary>
        public delegate MediaLibraryFilterItem GetProductFilterDelegate();
        /// <summary>
        /// Receives the filter label and a value's display string, or null for the undefined entry,
        /// and reports whether that value was saved as selected.
        /// </summary>
        public delegate bool IsSavedFilterValueSelectedDelegate(string filterName, string filterValueName);

        /// <summary>
        /// Read from the "multichannel_settings__v" group; its comma-separated entries set both
        /// which filters appear and their order.
        /// </summary>
        public const string CLM_FILTER_FIELDS_SETTING = "clm_filter_fields__v";
        private readonly IFeatureFlags _featureFlags;
        private readonly IMetadataProvider _metadata;
        private readonly IDataBaseService _dataBaseService;
        private readonly ISettingsService _settingsService;
        private readonly ILogWrapper _logger;
        private readonly IMessageService _messageService;

        /// <summary>
        /// Replaced on every enabled InitFilterFields call, after the previous items are disposed.
        /// </summary>
        private List<MediaLibraryFilterItem> _filterFieldItems;

        public List<MediaLibraryFilterItem> FilterFieldItems
        {
            get { return _filterFieldItems; }
            set { _filterFieldItems = value; }
        }

        /// <summary>
        /// Get CLM Filter Fields settings value
        /// </summary>
        public bool IsFilterFieldsEnabled
        {
            get
            {
                // Needs both the feature flag and at least one configured field name;
                // ClmFilterFields rereads the setting on every access.
                return _featureFlags.IsClmFilterFieldsEnabled && ClmFilterFields?.Any() == true;

            }
        }

        /// <summary>
        /// Convert the clm_filter_fields__v setting value into a List
        /// </summary>
        public List<string> ClmFilterFields
        {
            get
            {
                // Example: " a__v, ,b__v,," splits into " a__v", " ", "b__v"; the blank entry is
                // dropped and the rest trimmed, giving ["a__v", "b__v"]. A missing setting gives
                // an empty list.
                string filterFields = _settingsService.GetTextSetting(CLM_FILTER_FIELDS_SETTING, "multichannel_settings__v");
                return filterFields?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(x => !string.IsNullOrEmpty(x?.Trim()))
                        .Select(x => x.Trim())
                        .ToList() ?? new List<string>();

            }
        }

        public string BoolTrue
        {
            get
            {
                // Localized boolean labels passed to the value formatter, with "True" and "False"
                // as the fallback text.
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_VIEW_BOOLEAN_TRUE, MessageCatalogConstants.MSG_CAT_VIEW, "True");
            }
        }

        public string BoolFalse
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_VIEW_BOOLEAN_FALSE, MessageCatalogConstants.MSG_CAT_VIEW, "False");
            }
        }
        public bool IsCurrencyFilterSupported
        {
            get
            {
                // Not cached, so the service lookup, field-level security check and table check
                // run on every read.
                return CanDisplayCurrencyFilter();
            }
        }

        /// <summary>
        /// Keyed by lookup field API name, then by record id; entries are added once per field and
        /// never refreshed, so records added later are not seen by this instance.
        /// </summary>
        private Dictionary<string, Dictionary<string, SObject>> _filterFieldReferenceCache;

        /// <summary>
        /// Null until CurrencyDictionary is first read; maps currency record id to formatted
        /// abbreviation.
        /// </summary>
        private Dictionary<string, string> _currencyDictionary;

        public Dictionary<string, string> CurrencyDictionary
        {
            get
            {
                // Built at most once; an empty result, such as when the metadata lacks the
                // abbreviation field, is also kept.
                _currencyDictionary ??= GetCurrency();
                return _currencyDictionary;
            }
        }

        /// <summary>
        /// Pairs a raw field value with a currency abbreviation; only the currency branch of
        /// BuildFilterItem fills the abbreviation.
        /// </summary>
        public class FilterItemInfo
        {
            public object Value { get; set; }
            public string Abbreviation { get; set; }
            public FilterItemInfo() { }
        }

        public DateFilterType SelectedDateFilterOption { get; set; }

        public ClmFilterFieldsViewModel(IMetadataProvider metadata,
            IFeatureFlags featureFlags,
            IDataBaseService dataBaseService,
            ISettingsService settingsService,
            ILogWrapper logger,
            IMessageService messageService)
        {
            _featureFlags = featureFlags;
            _metadata = metadata;
            _dataBaseService = dataBaseService;
            _settingsService = settingsService;
            _logger = logger;
            _messageService = messageService;
        }

        /// <summary>
        /// Init filter fields
        /// </summary>
        public void InitFilterFields(IEnumerable<IMediaLibraryClmPresentationViewModel> presentations,
            MediaLibraryFilterItem.OnFilterValuesUpdatedDelegate filterValueUpdated,
            string undefinedLabel, IsSavedFilterValueSelectedDelegate isSavedFilterValueSelected, GetProductFilterDelegate getProductFilter)
        {
            // When disabled, FilterFieldItems keeps whatever it held before, including null.
            if (IsFilterFieldsEnabled)
            {
                // Old items are disposed before the list is replaced so they do not outlive their
                // replacement.
                FilterFieldItems?.ForEach(item => item?.Dispose());
                FilterFieldItems = new List<MediaLibraryFilterItem>();

                var isClmDocumentModelEnabled = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();

                foreach (string filterFieldName in ClmFilterFields)
                {
                    MediaLibraryFilterItem filter = null;
                    // Ordinal, case-sensitive match; product__v is never built here and yields no
                    // filter when the delegate is absent or the document model is enabled.
                    if ("product__v".Equals(filterFieldName))
                    {
                        if (getProductFilter != null && !isClmDocumentModelEnabled)
                        {
                            filter = getProductFilter();
                        }
                    }
                    else
                    {
                        filter = BuildFilterItem(filterFieldName, presentations, filterValueUpdated, undefinedLabel, isSavedFilterValueSelected);
                    }

                    // Skips failed builds and repeats, so a setting of "a__v,a__v" produces a
                    // single filter.
                    if (filter != null && !FilterFieldItems.Any(f => f.FilterFieldApiName == filter.FilterFieldApiName))
                    {
                        FilterFieldItems.Add(filter);
                    }
                }
            }
        }

        private Dictionary<string, string> GetCurrency()
        {
            Dictionary<string, string> currencyValues = new Dictionary<string, string>();
            // Without an abbreviation field in the currency metadata, no query runs and the map
            // stays empty.
            Field abbField = _metadata.GetDescribeObjectResult("currency__sys", null)?.Fields?.FirstOrDefault(f => f.Name == "abbreviation__sys");
            if (abbField == null)
                return currencyValues;
            SQLiteCommand cmd = new SQLiteCommand(_dataBaseService.MainDbConn)
            {
                CommandText = "SELECT id, abbreviation__sys FROM currency__sys"
            };
            using (var reader = cmd.ExecuteReader(false))
            {
                int idOrdinal = reader.GetOrdinal("id");
                int abbreviationOrdinal = reader.GetOrdinal("abbreviation__sys");
                // For a repeated id the first row wins.
                while (reader.Read())
                {
                    string id = reader.ValString(idOrdinal);
                    if (!currencyValues.ContainsKey(id))
                    {
                        // The abbreviation is formatted under the abbreviation field's rules in
                        // the current UI culture.
                        string currencyValue = ValueFormatter.ValueToDisplayString(
                        reader.ValString(abbreviationOrdinal), abbField, new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name), false);
                        currencyValues.Add(id, currencyValue);
                    }
                }
            }
            return currencyValues;
        }

        private bool CanDisplayCurrencyFilter()
        {
            // All three must hold: the document model is off, the presentation's
            // local_currency__sys field passes the security check, and the currency table exists
            // locally.
            return !ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() && _metadata.CheckFLS("clm_presentation__v", "local_currency__sys", checkUpdateable: false) && _dataBaseService.MainDbConn.DoesTableExist("currency__sys");
        }

        public MediaLibraryFilterItem BuildFilterItem(string filterFieldName, IEnumerable<IMediaLibraryClmPresentationViewModel> presentations, MediaLibraryFilterItem.OnFilterValuesUpdatedDelegate filterValueUpdated, string undefinedLabel, IsSavedFilterValueSelectedDelegate isSavedFilterValueSelected)
        {
            try
            {
                // Any exception below is logged in the catch block and turned into a null result.
                if (string.IsNullOrEmpty(filterFieldName) || presentations == null)
                {
                    return null;
                }

                Field fld = ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationFieldDefn(filterFieldName.Trim());
                if (fld == null || string.IsNullOrEmpty(fld.Label))
                {
                    return null;
                }
                // Attachments, formula and rollup fields, and currency fields that cannot be shown
                // produce no filter.
                if (fld.Type == FieldType.Attachment || fld.FormulaField || fld.Rollup || fld.IsAttachment || (fld.IsCurrency && !CanDisplayCurrencyFilter()))
                {
                    return null;
                }

                var item = new MediaLibraryFilterItem(_messageService);
                // Date and DateTime fields get the date-specific item type, which pairs with the
                // date-time values added below.
                if (fld.Type == FieldType.Date || fld.Type == FieldType.DateTime)
                {
                    item = new MediaLibraryDateFilterItem(_messageService)
                    {
                        FilterName = fld.Label,
                        FilterFieldApiName = fld.Name,
                        OnFilterValuesUpdated = filterValueUpdated,
                        FieldDefn = fld
                    };
                }
                else
                {
                    item = new MediaLibraryFilterItem(_messageService)
                    {
                        FilterName = fld.Label,
                        FilterFieldApiName = fld.Name,
                        OnFilterValuesUpdated = filterValueUpdated,
                        FieldDefn = fld
                    };
                }


                var values = new ObservableCollection<MediaLibraryFilterValue>();

                var valueList = new List<FilterItemInfo>();
                // Each amount is paired with the abbreviation of the presentation's currency, and
                // the pair is deduplicated, so an amount of 10 in two currencies stays as two
                // entries.
                if (fld.IsCurrency && IsCurrencyFilterSupported)
                {
                    valueList = presentations.Select(x => new FilterItemInfo()
                    {
                        Value = x.Presentation.GetValue(fld.Name),
                        Abbreviation = x.Presentation.GetValue("local_currency__sys") is string locale && CurrencyDictionary.TryGetValue(locale, out string abbValue) ? abbValue : null
                    })
                    .DistinctBy(x => (x.Value, x.Abbreviation))
                    .ToList();
                }
                else
                {
                    // Other fields keep one entry per distinct raw value, so null and empty remain
                    // present for the undefined check below.
                    valueList = presentations.Select(x => x.Presentation.GetValue(fld.Name))
                        .Distinct()
                        .Select(value => new FilterItemInfo() { Value = value }).ToList();
                }

                switch (fld.Type)
                {
                    case FieldType.Lookup:
                        string lookupObj = fld.ReferenceTo;
                        if (string.IsNullOrEmpty(lookupObj))
                        {
                            return null;
                        }

                        if (_metadata.GetDescribeObjectResult(lookupObj, null) == null)
                        {
                            return null;
                        }
                        // Reference Field may have muli value and split it.
                        valueList = valueList.SelectMany(x =>
                        {
                            // Non-string or empty values pass through unchanged, which lets the
                            // undefined entry still be detected; a string such as "id1; id2"
                            // becomes "id1" and "id2".
                            if (x.Value is not string idsStr || string.IsNullOrEmpty(idsStr))
                            {
                                return new List<FilterItemInfo> { x };
                            }

                            return idsStr.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                          .Select(id => new FilterItemInfo { Value = id })
                                          .ToList();
                        })
                        .GroupBy(x => x.Value?.ToString()) // Group by each id to avoid duplicates.
                        .Select(g => g.First()) // Select one object of a group
                        .ToList();

                        IEnumerable<string> ids = valueList?.Select(x => x.Value).Cast<string>();
                        // Loads the referenced records' names once per field so fieldValueToString
                        // can map ids to names.
                        updateFilterFieldReferenceCache(fld, ids);
                        break;
                    case FieldType.Picklist:
                        // Multi-select picklist values are split on ';' and trimmed into a set,
                        // e.g. "a;b" and "b; c" give {a, b, c}; a null value stays as one null
                        // entry, while empty and whitespace-only parts are dropped.
                        var list = valueList?.Select(x => x.Value).Cast<string>().ToList();
                        if (list == null || list.Count == 0) break;
                        var set = new HashSet<string>();
                        foreach (var item1 in list)
                        {
                            var values1 = item1?.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            if (values1 == null)
                            {
                                set.Add(item1);
                            }
                            else
                            {
                                foreach (var value in values1.Where(x => !string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(x.Trim())))
                                {
                                    set.Add(value.Trim());
                                }
                            }
                        }

                        // Picklist values carry no abbreviation.
                        valueList = set.Select(s => new FilterItemInfo() { Value = s, Abbreviation = null }).ToList();

                        break;
                }

                // Values whose display string is empty are skipped, including nulls and lookup ids
                // missing from the cache.
                foreach (var value in valueList.Where(x => x != null))
                {
                    var fvalue = fieldValueToString(fld, value);
                    if (string.IsNullOrEmpty(fvalue))
                        continue;

                    if (fld.Type == FieldType.Date || fld.Type == FieldType.DateTime)
                    {
                        // The saved-selection check is keyed by the filter label and the display
                        // string, not the raw value.
                        values.Add(new MediaLibraryDateTimeFilterValue(fvalue, value.Value, isSavedFilterValueSelected(item.FilterName, fvalue), false, fieldType: fld.Type));
                    }
                    else
                    {
                        values.Add(new MediaLibraryFilterValue(fvalue, value.Value, isSavedFilterValueSelected(item.FilterName, fvalue), false));
                    }
                }

                // Sorted by display name before the undefined entry is appended.
                values = new ObservableCollection<MediaLibraryFilterValue>(values.OrderBy(x => x.Name));

                // Added last so it stays after the sorted values; it appears only when some
                // collected value is null or an empty string.
                if (valueList.Any(x => x.Value is null or ""))
                {
                    values.Add(new MediaLibraryFilterValue(undefinedLabel, null, isSavedFilterValueSelected(item.FilterName, null), isUndefined: true));
                }

                item.FilterValues = new ObservableCollection<MediaLibraryFilterValue>(values);

                return item;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return null;
        }

        private void updateFilterFieldReferenceCache(Field fld, IEnumerable<string> ids)
        {
            // Only the null check uses ids; the whole referenced table is loaded, not just these
            // ids.
            if (fld == null || ids == null) return;
            if (_filterFieldReferenceCache == null)
            {
                _filterFieldReferenceCache = new Dictionary<string, Dictionary<string, SObject>>();
            }
            if (!_filterFieldReferenceCache.ContainsKey(fld.Name))
            {
                string refObj = fld.ReferenceTo;
                // A missing table leaves the field uncached, so its lookup values render as empty
                // and are skipped, and the load is retried on the next build.
                if (!_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, refObj))
                {
                    return;
                }
                Dictionary<string, SObject> cacheIdPairs = new Dictionary<string, SObject>();
                // The table name comes from the field's ReferenceTo metadata.
                IEnumerable<SObject> objects = _dataBaseService.Query<SObject>(_dataBaseService.MainDbConn, "SELECT id, name__v FROM " + refObj);
                if (objects != null)
                {
                    foreach (SObject obj in objects)
                    {
                        cacheIdPairs.Add(obj.id, obj);
                    }
                }
                _filterFieldReferenceCache.Add(fld.Name, cacheIdPairs);
            }
        }


        private string fieldValueToString(Field fld, FilterItemInfo val)
        {
            if (fld == null || val == null || val.Value == null)
            {
                return null;
            }
            switch (fld.Type)
            {
                case FieldType.Lookup:
                    // Lookup values show the referenced record's name__v; an id with no cached
                    // record gives null.
                    if (_filterFieldReferenceCache.ContainsKey(fld.Name))
                    {
                        string id = val.Value.ToString();
                        if (string.IsNullOrEmpty(id))
                        {
                            return null;
                        }
                        Dictionary<string, SObject> referenceObjects = _filterFieldReferenceCache[fld.Name];
                        if ((referenceObjects != null) && referenceObjects.ContainsKey(id))
                        {
                            return referenceObjects[id]?.name__v;
                        }
                    }
                    return null;
            }
            // Non-lookup values use the field's display formatting in the current UI culture, with
            // the currency abbreviation and the localized boolean labels.
            return ValueFormatter.ValueToDisplayString(val.Value, fld, new CultureInfo(CultureInfo.CurrentUICulture.Name), false, val.Abbreviation, BoolTrue, BoolFalse);
        }
    }
}
