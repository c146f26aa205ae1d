/*
 * Builds and serves extra columns for the presentation list from an admin setting, and caches
 * their values from the local SQLite database. Init must run first: it loads the localized
 * true/false labels, builds the column list, then fills a lookup-name cache and a per-presentation
 * value cache, and both caches read that list. GetDynamicData then reads a raw value from the
 * per-id cache through GetValue and formats it, turning lookup ids into names or adding a currency
 * abbreviation. ClearCache sets all three collections to null, so Init must run again before any
 * value is read.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Universal;
using MelneDor.Common.Applications.Infrastructure.Reactive;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.ViewModels;
using SeltaVo.Service;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.Services;

public class AdminDefinedColumnsService : IAdminDefinedColumnsService
{
   private IDataBaseService _dataBaseService;
   private readonly IMessageService _messageService;
   private readonly IMetadataProvider _metadata;

   /// <summary>
   /// Null until InitAdminDefinedColumns runs and again after ClearCache; it also stays null when
   /// no presentation describe is available.
   /// </summary>
   private List<DynamicField> _adminDefinedColumns;

   private readonly ISettingsService _settingsService;

   // Cache for detail object field references, keyed by field name
   // Maps field name -> (object id -> object record)
   private Dictionary<string, Dictionary<string, SObject>> _fieldReferenceCache;

   // Cache for presentation object fields, keyed by object id
   private Dictionary<string, Dictionary<string, object>> _dynamicFieldCache;

   /// <summary>
   /// Localized labels set by Init and passed to ValueFormatter when it formats boolean columns.
   /// </summary>
   private string _boolTrue;
   private string _boolFalse;
   
    // Must be ordered as they will be displayed
    private static readonly List<string> _staticColumns = new List<string>
    {
      "name__v",
      "product__v",
      // 18.2 Formulated static columns
      "Product_Name_vod__x",
      "clm_presentation_status__v"
    };

    /// <summary>
    /// Only stores dependencies; nothing is read or cached until Init is called.
    /// </summary>
    public AdminDefinedColumnsService(IDataBaseService dataBaseService,
      IMessageService messageService,
      IMetadataProvider metadata,
      ISettingsService settingsService)
    {
      _dataBaseService = dataBaseService;
      _messageService = messageService;
      _metadata = metadata;
      _settingsService = settingsService;
    }

    /// <summary>
    /// Returned as is, so callers get null before Init or after ClearCache.
    /// </summary>
    public List<DynamicField> AdminDefinedColumns => _adminDefinedColumns;

    /// <summary>
    /// The labels and the column list must be ready before the two cache builders run, because both
    /// builders iterate _adminDefinedColumns.
    /// </summary>
    public void Init()
    {
      _boolTrue = _messageService.GetMessageText(MessageCatalogConstants.MSG_VIEW_BOOLEAN_TRUE, MessageCatalogConstants.MSG_CAT_VIEW, "True");
      _boolFalse = _messageService.GetMessageText(MessageCatalogConstants.MSG_VIEW_BOOLEAN_FALSE, MessageCatalogConstants.MSG_CAT_VIEW, "False");

      InitAdminDefinedColumns();
      InitFieldReferenceCache();
      InitDynamicFieldCache();
    }

    public void InitAdminDefinedColumns()
    {
      // An existing list is reused, so repeated Init calls only rebuild the two caches until
      // ClearCache resets it.
      if (_adminDefinedColumns != null)
        return;
      _adminDefinedColumns = GetAdminDefinedColumns();
    }

    private bool CanDisplayCurrencyField()
    {
      // Currency columns are allowed only when the document model is off, the FLS check passes for
      // local_currency__sys on clm_presentation__v, and a currency__sys table exists locally.
      return !CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() && _metadata.CheckFLS("clm_presentation__v", "local_currency__sys", false) &&
             _dataBaseService.MainDbConn.DoesTableExist("currency__sys");
    }

    private List<DynamicField> GetAdminDefinedColumns()
    {
      var dynamicFieldsColumns = new List<DynamicField>();

      // Get list of admin-defined columns from settings
      var settingsValue = _settingsService.GetTextSetting("clm_presentation_grouping__v", "tortenex_settings__v");

      // If nothing set, return empty list
      if (string.IsNullOrEmpty(settingsValue))
        return dynamicFieldsColumns;
      
      // For example "a__v, b__v,,c__v" becomes ["a__v", "b__v", "c__v"]. The setting order is
      // kept, and it becomes the column order.
      var fieldNames = settingsValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(s => s.Trim())
        .ToList();

      var presDescribe = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationDescribe();
      // Null rather than an empty list leaves _adminDefinedColumns null, so the next
      // InitAdminDefinedColumns call tries again.
      if (presDescribe == null)
        return null;// We found zero object describes

      var matchingFields = new List<Field>();

      // Names with no matching field, or whose field is of an excluded kind, are dropped without
      // error. CanDisplayCurrencyField is evaluated again for each currency candidate.
      foreach (var item in fieldNames)
      {
        // Skip rich text, formula, rollup and attachment fields, and currency fields that cannot be displayed
        var field = presDescribe.Fields.FirstOrDefault(field => field.Name == item && field.Type != FieldType.RichText &&
          !field.FormulaField &&
          !field.Rollup &&
          !field.IsAttachment &&
          (!field.IsCurrency || CanDisplayCurrencyField()));

        // Only include fields that we found in the presentation object
        if (field != null)
          matchingFields.Add(field);
      }

      // Remove staticColumns
      var excludedColumns = new HashSet<string>(_staticColumns);
      // Exclude Product field for documentModel as it is not stored directly on Presentation
      if (CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
        excludedColumns.Add("detail_product__v");

      // Static columns are removed even when the admin lists them. Under the document model,
      // detail_product__v is removed too.
      matchingFields = matchingFields.Where(field => !excludedColumns.Contains(field.Name)).ToList();

      // Build DynamicField columns from the admin-defined fields
      foreach (var field in matchingFields)
      {
        // If it is already in the admin-defined columns, skip it
        if (dynamicFieldsColumns.Any(df => df.Name == field.Name))
          continue;

        // Create and add dynamic field column
        var dynamicField = new DynamicField(field,
          CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationType());
        // A name repeated in the setting, such as "a__v,a__v", yields one column at its first
        // position.
        dynamicFieldsColumns.Add(dynamicField);
      }

      return dynamicFieldsColumns;
    }

    /// <summary>
    /// Initializes a cache for normal reference fields.
    /// Creates a nested dictionary:
    ///   - Outer key: field name
    ///   - Inner dictionary: maps object ids to their record
    /// Only fields with type Reference are cached.
    /// </summary>
    private void InitFieldReferenceCache()
    {
      // With no columns the cache stays null, and GetFormattedValue checks for that before using
      // it.
      if (_adminDefinedColumns == null || !_adminDefinedColumns.Any())
        return;

      _fieldReferenceCache = new Dictionary<string, Dictionary<string, SObject>>();

      // Only Lookup columns get a name cache; the other columns are formatted from their raw
      // value.
      foreach (var column in _adminDefinedColumns.Where(c => c.Field.Type == FieldType.Lookup))
      {
        var key = column.Name;

        if (!_fieldReferenceCache.ContainsKey(key))
        {
          var fieldName = key;
          var referenceObject = column.Field.ReferenceTo;

          // A lookup with no target object, or whose table is missing locally, gets no entry, so
          // its value is formatted by ValueFormatter as a plain id.
          if (string.IsNullOrEmpty(referenceObject) || !_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, referenceObject))
            continue;

          var dict = new Dictionary<string, SObject>();
          // Loads every row's id and name from the referenced table. A repeated id overwrites the
          // earlier record in dict.
          var records = _dataBaseService.Query<SObject>(_dataBaseService.MainDbConn, $"SELECT id, name__v FROM {referenceObject}");
          if (records != null)
          {
            foreach (var record in records)
            {
              dict[record.id] = record;
            }
          }
          _fieldReferenceCache.Add(fieldName, dict); // Add to cache
        }
      }
    }

    /// <summary>
    /// Initializes a cache for fields on the presentation object.
    /// </summary>
    private void InitDynamicFieldCache()
    {
      if (_adminDefinedColumns == null || !_adminDefinedColumns.Any())
        return;

      // The local currency id is queried only when currency display is allowed and at least one
      // admin column is a currency field.
      var setAsLocalCurrency = CanDisplayCurrencyField() && _adminDefinedColumns.Any(x => x.Field.IsCurrency);

      var currPresFields = new Dictionary<string, string>();
      if (setAsLocalCurrency)
      {
        currPresFields = GetCurrency();
      }

      _dynamicFieldCache = new Dictionary<string, Dictionary<string, object>>();

      // Every admin column is selected, each name escaped with DBUtils.Esc, but only columns with
      // IsDynamicField are read into the cache below.
      string fieldList = string.Join(", ", _adminDefinedColumns.Select(f => DBUtils.Esc(f.Name)));
      fieldList = setAsLocalCurrency ? (fieldList + ", local_currency__sys") : fieldList;
      var cmd = new SQLiteCommand(_dataBaseService.MainDbConn);
      // Reads one row per presentation from the configured presentation table, so the cache is
      // keyed by presentation id.
      cmd.CommandText = $"SELECT id, {fieldList} FROM {CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationObjectName()}";
      using (var reader = cmd.ExecuteReader())
      {
        int idOrdinal = reader.GetOrdinal("id");

        while (reader.Read())
        {
          var id = reader.ValString(idOrdinal);
          // When an id repeats, its first row wins.
          if (!_dynamicFieldCache.ContainsKey(id))
          {
            var fieldValues = new Dictionary<string, object>();
            foreach (var column in _adminDefinedColumns.Where(c => c.IsDynamicField))
            {
              var ordinalIndex = reader.GetOrdinal(column.Name);

              // Any exception while reading one column is swallowed. That column is then absent
              // for this id, and GetValue falls back to the presentation's own value.
              try
              {
                switch (column.Field.Type)
                {
                  case FieldType.Boolean:
                    fieldValues.Add(column.Name, reader.ValStringAsBool(ordinalIndex));
                    break;
                  case FieldType.Number:
                    if (column.Field.IsCurrency || column.Field.IsPercent)
                    {
                      // Whole-number currency or percent fields are read as Int64. If that gives
                      // no value, the decimal read is cast to long, which drops any fraction.
                      if (column.Field.Scale == 0)
                      {
                        long? val = reader.VGetInt64(ordinalIndex);
                        if (!val.HasValue)
                        {
                          decimal? val2 = reader.VGetDecimal(ordinalIndex, column.Field.Scale);
                          if (val2.HasValue)
                            val = (long)val2.Value;
                        }

                        // Precision 9 allows at most 999,999,999, which fits in an int, so the
                        // value is stored as int. Larger precisions keep the nullable long.
                        if (column.Field.Precision <= 9 && val.HasValue)
                          fieldValues.Add(column.Name, (int)val.Value);
                        else
                          fieldValues.Add(column.Name, val);
                      }
                      else
                      {
                        // Below 15 digits the decimal reader is used. Wider values are read as
                        // text and parsed with the invariant culture, so "1234.56" gives 1234.56
                        // whatever the user's culture; empty text is stored as null.
                        if (column.Field.Precision < 15)
                          fieldValues.Add(column.Name, reader.VGetDecimal(ordinalIndex, column.Field.Scale));
                        else
                        {
                          var val = reader.ValString(ordinalIndex);
                          if (!string.IsNullOrEmpty(val))
                            fieldValues.Add(column.Name, decimal.Parse(val, NumberStyles.Any, CultureInfo.InvariantCulture));
                          else
                            fieldValues.Add(column.Name, null);
                        }
                      }
                    }
                    else
                    {
                      // Plain numbers: whole with precision 9 or less become a nullable int,
                      // everything else a decimal at the field's scale.
                      if (column.Field.Scale == 0 && column.Field.Precision <= 9)
                        fieldValues.Add(column.Name, reader.VGetInt32(ordinalIndex));
                      else
                        fieldValues.Add(column.Name, reader.VGetDecimal(ordinalIndex, column.Field.Scale));
                    }

                    break;
                  case FieldType.DateTime:
                    fieldValues.Add(column.Name, reader.VGetDateTime(ordinalIndex));
                    break;
                  case FieldType.Date:
                    fieldValues.Add(column.Name, reader.VGetDate(ordinalIndex));
                    break;
                  case FieldType.String:
                    // Text fields flagged as time-only are read as a time value instead of a
                    // string.
                    if (column.Field.IsTimeOnly)
                      fieldValues.Add(column.Name, reader.VGetTime(ordinalIndex));
                    else
                      fieldValues.Add(column.Name, reader.ValString(ordinalIndex));
                    break;
                  default:
                    // Other field types keep the reader's raw object, with null replaced by an
                    // empty string.
                    object value = reader.Val(ordinalIndex);
                    if (value == null)
                      value = string.Empty;
                    fieldValues.Add(column.Name, value);
                    break;
                }
              }
              catch
              {
              }
            }
            if (setAsLocalCurrency)
            {
              // The currency id and its formatted abbreviation are stored beside the columns.
              // GetFormattedValue reads abbreviation__sys from here. The abbreviation is null when
              // the id is null or not in currPresFields.
              var val = reader.ValString(reader.GetOrdinal("local_currency__sys"));
              string currencySymbol = null;
              if (val != null)
                currPresFields.TryGetValue(val, out currencySymbol);
              fieldValues.Add("local_currency__sys", val);
              fieldValues.Add("abbreviation__sys", currencySymbol);
            }
            _dynamicFieldCache.Add(id, fieldValues);
          }
        }
      }
    }

    private Dictionary<string, string> GetCurrency()
    {
      // Maps currency id to formatted abbreviation. It stays empty when the currency__sys describe
      // has no abbreviation__sys field.
      var currPresFields = new Dictionary<string, string>();

      // get describecurrency
        var currencyPresField = _metadata.GetDescribeObjectResult("currency__sys")?.Fields?.FirstOrDefault(f => f.Name == "abbreviation__sys");
      if (currencyPresField == null)
        return currPresFields;

      var cmd3 = new SQLiteCommand(_dataBaseService.MainDbConn);
      cmd3.CommandText = "SELECT id, abbreviation__sys FROM currency__sys";
      using (var reader = cmd3.ExecuteReader())
      {
        int idOrdinal = reader.GetOrdinal("id");
        int abbrvOrdinal = reader.GetOrdinal("abbreviation__sys");

        while (reader.Read())
        {
          var id = reader.ValString(idOrdinal);
          // The first row for each currency id wins.
          if (!currPresFields.ContainsKey(id))
          {
            // The abbreviation is formatted with the abbreviation__sys field metadata in the
            // current UI culture before it is cached.
            var currencySymbol = ValueFormatter.ValueToDisplayString(reader.ValString(abbrvOrdinal),
              currencyPresField,
              new CultureInfo(CultureInfo.CurrentUICulture.Name),
              false,
              null,
              null,
              null);
            currPresFields.Add(id, currencySymbol);
          }
        }
      }

      return currPresFields;
    }

    public void ClearCache()
    {
      // After this, Init must run before GetValue, which reads _dynamicFieldCache without a null
      // check.
      _adminDefinedColumns = null;
      _fieldReferenceCache = null;
      _dynamicFieldCache = null;
    }

    /// <summary>
    /// Retrieves the raw value for a given presentation and field name.
    /// Falls back to the presentation's own value if the field is not cached.
    /// </summary>
    public object GetValue(string id, string fieldName, IMediaLibraryClmPresentationViewModel pres)
    {
      // There are three outcomes. A cached field returns its value, which may be null. A cached id
      // without that field returns the presentation's own value, or an empty string. An id that is
      // not cached returns an empty string.
      if (_dynamicFieldCache.TryGetValue(id, out var fieldValues))
      {
        if (fieldValues.TryGetValue(fieldName, out var value))
          return value;
        return pres.Presentation.GetValue(fieldName) ?? string.Empty;
      }

      return string.Empty;
    }

    /// <summary>
    /// Formats the raw value based on the field type and metadata.
    /// If the field is a cached Reference, it resolves the human-readable name from the cache.
    /// If the field is Currency, it formats it with the currency symbol.
    /// Otherwise, it uses the standard ValueFormatter.
    /// </summary>
    private object GetFormattedValue(object value, Field field, IMediaLibraryClmPresentationViewModel pres)
    {
      // Null values format as an empty string before any field-type handling.
      if (value == null)
        return string.Empty;
      var strValue = value.ToString();

      // Resolve Reference fields
      if (field.Type == FieldType.Lookup && _fieldReferenceCache != null)
      {
        var key = field.Name;
        if (_fieldReferenceCache.TryGetValue(key, out var refCache))
        {
          // Lookup values hold ids separated by semicolons. For "A;B;C", where A maps to "X" and C
          // to "Z" and B is unknown, the result is "X, Z". If nothing matches, the result is an
          // empty string, and ValueFormatter is skipped.
          var ids = strValue.Split(";");
          var names = new List<string>();
          foreach (var refId in ids)
          {
            if (refCache.TryGetValue(refId, out var record))
            {
              var name1 = record?.name__v;
              if (name1.IsSomething())
                names.Add(name1);
            }
          }
          strValue = string.Join(", ", names);

          return strValue;
        }
      }

      // Handle currency symbols
      string abbreviation = field.IsCurrency ? GetValue(pres.PresId, "abbreviation__sys", pres)?.ToString() : null;

      // For currency fields, the abbreviation cached for this presentation is passed to the
      // formatter. Lookups without a cache entry also land here and are formatted as plain values.
      return ValueFormatter.ValueToDisplayString(
        value, field, new CultureInfo(CultureInfo.CurrentUICulture.Name), 
        false, abbreviation, _boolTrue, _boolFalse);
    }

    /// <summary>
    /// Creates and returns a DynamicFieldData object for a given presentation row and dynamic field.
    /// This object contains the raw value, formatted value, and relevant field.
    /// </summary>
    public DynamicFieldData GetDynamicData(IMediaLibraryClmPresentationViewModel pres, DynamicField dynamicField)
    {
      // The raw value is kept beside the formatted text, so callers have both.
      var data = new DynamicFieldData(dynamicField);
      var value = GetValue(pres.PresId, dynamicField.Name, pres);
      data.Value = value;
      data.FormattedValue = GetFormattedValue(value, dynamicField.Field, pres);
      return data;
    }
}
