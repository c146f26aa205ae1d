/*
 * Orders media-library presentation view models for sorting, either by one fixed column or by a
 * metadata-driven dynamic field, depending on which constructor built the comparer. Compare uses
 * the dynamic-field path only when a dynamic field is set and both items carry a dynamic data
 * cache. Otherwise it falls back to the fixed-column switch. The dynamic path picks a date,
 * currency, percent, integer or string comparison from the field's type and reads each value from
 * the item's cache by the field's name. Most paths end in two shared helpers that apply
 * IsSortDescending and keep missing values after present ones.
 */
using System.Collections.Generic;
using System.Globalization;
using MelneDor.HostApp.Applications.Models;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.DisplayFunctions.Converters;
using System;
using MelneDor.HostApp.Applications.Services;
using Tortenex.CrmDesktop.Common;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Views.Converters;

namespace MelneDor.HostApp.Applications.ViewModels.Features;

public class PresentationComparer : IComparer<IMediaLibraryClmPresentationViewModel>
{
    /// <summary>
    /// Defaults to Name, so a comparer built for a dynamic field still sorts by name whenever
    /// either item lacks a dynamic data cache.
    /// </summary>
    public Columns SortColumn { get; } = Columns.Name;

    public bool IsSortDescending { get; }

    public DynamicField SortDynamicColumn { get; }
    
    /// <summary>
    /// Set only by the column constructor, as a new culture built from the current UI culture's
    /// name; date strings from dynamic fields are parsed with it.
    /// </summary>
    private readonly CultureInfo _culture;

    public PresentationComparer (Columns sortColumn, bool isSortDescending = false)
    {
        SortColumn = sortColumn;
        IsSortDescending = isSortDescending;
        _culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
    }

    public PresentationComparer (DynamicField sortDynamicColumn, bool isSortDescending = false)
    {
        SortDynamicColumn = sortDynamicColumn;
        IsSortDescending = isSortDescending;
    }

    /// <summary>
    /// Uses the display-formatted value, not the raw one; a null entry or missing formatted value
    /// gives null, which the string comparison treats as missing.
    /// </summary>
    private string GetValueAsString(DynamicFieldData value)
    {
        return value?.FormattedValue?.ToString();
    }

    /// <summary>
    /// Returns true for anything it can turn into a date and counts a null raw value as a valid
    /// missing date. It returns false only for a non-null value that is neither a DateTime nor a
    /// parsable string, which sends the caller to a text comparison.
    /// </summary>
    private bool TryGetValueAsDateTime(DynamicFieldData value, out DateTime? result)
    {
        var rawValue = value?.Value;

        if (rawValue == null)
        {
            result = null;
            return true;
        }

        if (rawValue is DateTime dateTimeValue)
        {
            result = dateTimeValue;
            return true;
        }

        if (rawValue is string stringValue && DateTime.TryParse(stringValue, _culture, DateTimeStyles.None, out DateTime parsedDateTime))
        {
            result = parsedDateTime;
            return true;
        }

        result = null;
        return false;
    }

    private int? GetValueAsInt32(DynamicFieldData value)
    {
        return value?.Value == null ? null : Convert.ToInt32(value?.Value);
    }

    private long? GetValueAsInt64(DynamicFieldData value)
    {
        return value?.Value == null ? null : Convert.ToInt64(value?.Value);
    }

    private decimal? GetValueAsDecimal(DynamicFieldData value)
    {
        // The cast is an unboxing conversion, so the stored value must already be a decimal.
        return value?.Value == null ? null : (decimal)value?.Value;
    }


    public int Compare(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        if (item1 == null || item2 == null)
        {
            // When only item2 is null the result is -1, so the present item comes first; whenever
            // item1 is null the result is 1.
            return item1 != null ? -1 : 1;
        }

        if (SortDynamicColumn != null && item1.DynamicDataCache != null && item2.DynamicDataCache != null)
        {
            return CompareDynamicColumns(item1, item2);
        }
        else
        {
            return CompareStaticColumns(item1, item2);
        }
    }

    private int CompareDynamicColumns(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        // Time-only fields take the date route too, whatever their declared type.
        if (SortDynamicColumn.Field.Type == FieldType.Date || SortDynamicColumn.Field.Type == FieldType.DateTime || SortDynamicColumn.Field.IsTimeOnly)
        {
            return CompareDateTimeValues(item1, item2);
        }
        else if (SortDynamicColumn.Field.Type == FieldType.Number)
        {
            if (SortDynamicColumn.Field.IsCurrency)
                return CompareCurrencyValues(item1, item2);
            if (SortDynamicColumn.Field.IsPercent)
                return ComparePercentValues(item1, item2);
            return CompareIntegerValues(item1, item2);
        }
        else
        {
            return CompareStringValues(item1, item2);
        }
    }

    private int CompareDateTimeValues(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        var validDate1 = TryGetValueAsDateTime(item1.DynamicDataCache[SortDynamicColumn.Name], out var date1);
        var validDate2 = TryGetValueAsDateTime(item2.DynamicDataCache[SortDynamicColumn.Name], out var date2);

        // Both values must convert for a date comparison; if either fails, the pair is compared by
        // formatted text instead, so one pair can be ordered by date and the next by text.
        if (validDate1 && validDate2)
        {
            return CompareNullableValues(date1, date2);
        }
        else
        {
            var value1 = (GetValueAsString(item1.DynamicDataCache[SortDynamicColumn.Name]));
            var value2 = (GetValueAsString(item2.DynamicDataCache[SortDynamicColumn.Name]));

            return CompareStringValues(value1, value2);
        }
    }

    private int CompareCurrencyValues(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        var value1 = GetValueAsInt64(item1.DynamicDataCache[SortDynamicColumn.Name]);
        var value2 = GetValueAsInt64(item2.DynamicDataCache[SortDynamicColumn.Name]);

        return CompareNullableValues(value1, value2);

    }
    private int ComparePercentValues(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        var value1 = GetValueAsDecimal(item1.DynamicDataCache[SortDynamicColumn.Name]);
        var value2 = GetValueAsDecimal(item2.DynamicDataCache[SortDynamicColumn.Name]);

        return CompareNullableValues(value1, value2);

    }

    private int CompareIntegerValues(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        var value1 = item1.DynamicDataCache[SortDynamicColumn.Name];
        var value2 = item2.DynamicDataCache[SortDynamicColumn.Name];

        // An empty string is written back as null into the cached entry itself, so the change
        // outlasts this comparison and the value sorts as missing.
        if(value1 != null && value1.Value is string stringValue1 && string.IsNullOrEmpty(stringValue1))
        {
            value1.Value = null;
        }
        if (value2 != null && value2.Value is string stringValue2 && string.IsNullOrEmpty(stringValue2))
        {
            value2.Value = null;
        }

        var val1 = GetValueAsInt32(value1);
        var val2 = GetValueAsInt32(value2);

        return CompareNullableValues(val1, val2);

    }

    private int CompareStringValues(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        var value1 = (GetValueAsString(item1.DynamicDataCache[SortDynamicColumn.Name]));
        var value2 = (GetValueAsString(item2.DynamicDataCache[SortDynamicColumn.Name]));

        return CompareStringValues(value1, value2);
    }

    /// <summary>
    /// Only present values follow the sort direction; a missing value always follows a present one.
    /// Example: 5 vs null gives -1 and null vs 5 gives 1 in both directions, while 3 vs 5 gives -1
    /// ascending and 1 descending.
    /// </summary>
    private int CompareNullableValues<T>(T? value1, T? value2) where T : struct, IComparable<T>
    {
        if (value1.HasValue && value2.HasValue)
        {
            return !IsSortDescending ? value1.Value.CompareTo(value2.Value) : value2.Value.CompareTo(value1.Value);
        }

        return value1.HasValue ? -1 : (value2.HasValue ? 1 : 0);

    }

    /// <summary>
    /// Null and empty strings count as missing and go last in both directions; present strings use
    /// string.CompareTo, a culture-sensitive comparison. Example: descending, "Apple" vs "Pear"
    /// returns "Pear".CompareTo("Apple"), a positive number, so Pear comes first.
    /// </summary>
    private int CompareStringValues(string value1, string value2)
    {
        if (!string.IsNullOrEmpty(value1) && !string.IsNullOrEmpty(value2))
        {
            return !IsSortDescending ? value1.CompareTo(value2) : value2.CompareTo(value1);
        }

        return !string.IsNullOrEmpty(value1) ? -1 : (!string.IsNullOrEmpty(value2) ? 1 : 0);

    }

    private int CompareStaticColumns(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        // Favorites and MediaType return their plain ascending comparison whatever
        // IsSortDescending holds, and Score applies the direction inside CompareScores.
        switch (SortColumn)
        {
            case Columns.Score:
                return CompareScores(item1, item2);
            case Columns.Name:
                return (CompareStringValues(item1.Name, item2.Name));
            case Columns.Product:
                return (CompareStringValues(item1.Product, item2.Product));
            case Columns.DownloadStatus:
                return (CompareStringValues(item1.Status.ToString(), item2.Status.ToString()));
            case Columns.LastOpened:
                return CompareLastOpened(item1, item2);
            case Columns.Favorites:
                // bool.CompareTo puts false before true.
                return (item1.IsFavorite.CompareTo(item2.IsFavorite));
            case Columns.Status:
                return (CompareStringValues(item1.ApprovedStatusLabel, item2.ApprovedStatusLabel));
            case Columns.MediaType:
                return CompareMediaType(item1, item2);
            case Columns.DateUpdated:
                return CompareNullableValues<DateTime>(item1.PresLastModifiedDate, item2.PresLastModifiedDate);
            default:
                // Any other column treats every pair as equal.
                return default(int);
        }
    }

    /// <summary>
    /// A tie on match points falls back to the last-modified date, and only then is the combined
    /// result flipped for descending order. A tie that remains is broken by name, always ascending.
    /// Example: descending with points 3 and 5 gives -1, flipped to 1, so the item with 5 points
    /// comes first.
    /// </summary>
    private int CompareScores(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        var result = item1.MatchPoints.CompareTo(item2.MatchPoints);
        if (result == 0)
        {
            result = (item1.PresLastModifiedDate.CompareTo(item2.PresLastModifiedDate));
        }
        result = IsSortDescending ? -1 * result : result;
        if (result == 0)
        {
            result = item1.Name.CompareTo(item2.Name);
        }

        return result;
    }
    private int CompareMediaType(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        var typeValue = PresentationMediaTypeDisplayConverter.Convert(item1.MediaType);
        var compareToTypeValue = PresentationMediaTypeDisplayConverter.Convert(item2.MediaType);

        return typeValue.CompareTo(compareToTypeValue);
    }


    private int CompareLastOpened(IMediaLibraryClmPresentationViewModel item1, IMediaLibraryClmPresentationViewModel item2)
    {
        // Items with no last-opened date sort after opened ones in either direction.
        DateTime? value1 = item1.LastOpened;
        DateTime? value2 = item2.LastOpened;

        return CompareNullableValues(value1, value2);
    }
}
