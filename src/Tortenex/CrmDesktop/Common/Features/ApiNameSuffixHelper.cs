/*
 * Rewrites the trailing suffix of API names, the text after the last "__" separator.
 * RemoveFieldSuffix strips that segment, and ConvertToCustomSuffix strips it and appends a new
 * suffix. The other methods pass fixed suffixes to ConvertToCustomSuffix, which swaps a field
 * suffix for its relationship counterpart, such as "__c" and "__cr", in either direction.
 */
namespace Tortenex.CrmDesktop.Common.Features;

using System;

/// <summary>
/// Suffixes at the end of API Names indicate additional data regarding the named item.
/// </summary>
public static class ApiNameSuffixHelper
{
    /// <summary>
    /// Split and join token; every suffix constant begins with it, so a suffix added by
    /// ConvertToCustomSuffix is cut again by RemoveFieldSuffix.
    /// </summary>
    const string SeparatorString = "__";
    const string StandardVaultSuffix = "__v";
    const string CustomVaultSuffix = "__c";
    const string SystemVaultSuffix = "__sys";
    const string StandardRelationshipSuffix = "__vr";
    const string CustomRelationshipSuffix = "__cr";
    const string SystemRelationshipSuffix = "__sysr";

    public static string RemoveFieldSuffix (string fieldName)
    {
        if (string.IsNullOrEmpty(fieldName) || !fieldName.Contains(SeparatorString))
        {
            return fieldName;
        }

        // Every "__" splits, so only the last segment is dropped: "a__b__c" gives "a__b", and
        // "__v" gives an empty string.
        string[] lstRemove = fieldName.Split(SeparatorString);
        return string.Join(SeparatorString, lstRemove[..^1]);
    }

    public static string ConvertToCustomSuffix (string fieldName, string suffix)
    {
        if (!string.IsNullOrEmpty(fieldName))
        {
            // A name with no "__" keeps all its text, so "Name" with "__c" becomes "Name__c".
            return RemoveFieldSuffix (fieldName) + suffix;
        }

        return string.Empty;
    }

    public static string ConvertToStandardVaultSuffix (string fieldName)
    {
        return ConvertToCustomSuffix (fieldName, StandardVaultSuffix);
    }

    public static string ConvertToCustomVaultSuffix (string fieldName)
    {
        return ConvertToCustomSuffix (fieldName, CustomVaultSuffix);
    }

    public static string ConvertToSystemVaultSuffix (string fieldName)
    {
        return ConvertToCustomSuffix (fieldName, SystemVaultSuffix);
    }


    public static string ConvertToStandardRelationshipSuffix (string fieldName)
    {
        return ConvertToCustomSuffix (fieldName, StandardRelationshipSuffix);
    }

    public static string ConvertFieldToRelationshipSuffix (string fieldName)
    {
        if (fieldName.IsNothing())
        {
            return string.Empty;
        }

        // Field suffixes map one to one onto relationship suffixes, so "Product__v" becomes
        // "Product__vr"; names ending in none of the three come back unchanged.
        if (fieldName.EndsWith(StandardVaultSuffix))
        {
            return ConvertToCustomSuffix(fieldName, StandardRelationshipSuffix);
        }

        if (fieldName.EndsWith(CustomVaultSuffix))
        {
            return ConvertToCustomSuffix(fieldName, CustomRelationshipSuffix);
        }

        if (fieldName.EndsWith(SystemVaultSuffix))
        {
            return ConvertToCustomSuffix(fieldName, SystemRelationshipSuffix);
        }

        return fieldName;
    }

    public static string ConvertRelationshipToFieldSuffix (string relationshipName)
    {
        if (relationshipName.IsNothing())
        {
            return string.Empty;
        }

        // The reverse mapping, so "Owner__cr" becomes "Owner__c"; IsNothing input gives an empty
        // string.
        if (relationshipName.EndsWith (StandardRelationshipSuffix))
        {
            return ConvertToStandardVaultSuffix(relationshipName);
        }

        if (relationshipName.EndsWith (CustomRelationshipSuffix))
        {
            return ConvertToCustomVaultSuffix(relationshipName);
        }

        if (relationshipName.EndsWith (SystemRelationshipSuffix))
        {
            return ConvertToSystemVaultSuffix(relationshipName);
        }

        return relationshipName;
    }
}
