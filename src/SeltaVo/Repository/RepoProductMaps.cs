/*
 * Looks up product map records, which tie a dependent field on an object to a controlling product
 * and an optional product group. Two static caches sit in front of the data service: one holds all
 * active maps per object name, and the other holds the chosen map per object, field, product and
 * group. Both are filled on first use, including empty or null results, and are emptied only by
 * Clear.
 */
namespace SeltaVo.Repository;

using CommonServiceLocator;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

internal static class RepoProductMaps
{
    private static readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    /// <summary>
    /// Null results are stored too, so a lookup that found nothing is not repeated.
    /// </summary>
    private static readonly Dictionary<(string objectName, string fieldName, string product, string productGroup), MProductMap> _productMapsForFields = new Dictionary<(string objectName, string fieldName, string product, string productGroup), MProductMap>();

    private static readonly Dictionary<string, List<MProductMap>> _objectProductMaps = new Dictionary<string, List<MProductMap>>();

    /// <summary>
    /// Returns the newest matching map, or null when a required input is empty or nothing matches.
    /// </summary>
    public static MProductMap GetProductMapForField(string objectName, string fieldName, string product, string productGroup)
    {
        if (string.IsNullOrEmpty(objectName)
            || string.IsNullOrEmpty(fieldName)
            || string.IsNullOrEmpty(product))
        {
            return null;
        }

        // A null group is keyed as an empty string, so lookups with a null group and an empty
        // group share one cache entry.
        var key = (objectName, fieldName, product, productGroup ?? string.Empty);

        if (_productMapsForFields.TryGetValue(key, out var productMap))
        {
            return productMap;
        }
        
        // When the controlling_detail_group__v field is not available on product_map__v, the group
        // is ignored in matching.
        var hasDetailGroupFls = _metadataProvider.GetObjectField("controlling_detail_group__v", "product_map__v", true) != null;

        // With the group field present, a map matches when both its group and productGroup are
        // empty, or when its group equals productGroup. For example, a map with no group matches
        // productGroup null but not G1. Of several matches, the one created most recently is
        // picked.
        var foundProductMap = GetProductMaps(objectName)
            .Where(i => i.dependent_field__v == fieldName
                        && i.controlling_detail_product__v == product
                        && (!hasDetailGroupFls || string.IsNullOrEmpty(i.controlling_detail_group__v) && string.IsNullOrEmpty(productGroup) || i.controlling_detail_group__v == productGroup))
            .OrderByDescending(i => i.created_date__v)
            .FirstOrDefault();

        _productMapsForFields[key] = foundProductMap;
        return foundProductMap;
    }

    public static bool HasProductMapForField(string objectName, string fieldName)
    {
        if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName))
        {
            return false;
        }
        
        return GetProductMaps(objectName).Any(i => i.dependent_field__v == fieldName);
    }

    /// <summary>
    /// Returns the cached maps for the object, loading only active maps on the first request. If
    /// product_map__v, or its object__v or dependent_field__v field, is unavailable, an empty list
    /// is cached and returned without querying.
    /// </summary>
    public static List<MProductMap> GetProductMaps(string objectName)
    {
        if (_objectProductMaps.TryGetValue(objectName, out var productMaps))
        {
            return productMaps;
        }

        var describeProductMapObjectResult = _metadataProvider.GetDescribeObjectResult("product_map__v");

        if (describeProductMapObjectResult == null
            || _metadataProvider.GetObjectField("object__v", "product_map__v", true) == null
            || _metadataProvider.GetObjectField("dependent_field__v", "product_map__v", true) == null)
        {
            var emptyResult = new List<MProductMap>();
            _objectProductMaps[objectName] = emptyResult;
            return emptyResult;
        }
        
        var dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "product_map__v";
        dataService.SelectFields = new HashSet<string>
        {
            "dependent_field__v",
            "object__v",
            "available_picklist_values__v",
            "controlling_detail_group__v",
            "controlling_detail_product__v",
            "created_date__v"
        };
        dataService.WhereClause = $"object__v = '{objectName}' and status__v = 'active__v'";
        dataService.Execute();

        var result = dataService.GetSObjects()
            .Cast<MProductMap>()
            .OrderBy(i => i.created_by__v)
            .ToList();

        _objectProductMaps[objectName] = result;
        return result;
    }

    /// <summary>
    /// Empties both caches, so later calls query the data service again.
    /// </summary>
    public static void Clear()
    {
        _productMapsForFields.Clear();
        _objectProductMaps.Clear();
    }
}
