/*
 * Same shape as Territory but keeping its parent in ParentTerritory2Id, with a group dictionary
 * created once and never replaced.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Services;

public class Territory2 : ITerritoryObject, IComparable
{
    private readonly Dictionary<string, string> _groups = new();

    public Territory2()
    {
    }

    public string ParentTerritory2Id { get; set; }

    public Dictionary<string, string> Groups => _groups;
    public string Name { get; set; }
    public string id { get; set; }
    public string ApiName { get; set; }

    /// <summary>
    /// Ordinal by Name with a null Name sorting after; other must be a Territory2, so comparing
    /// against a Territory throws.
    /// </summary>
    public int CompareTo(object other)
    {
        return Name == null ? 1 : StringComparer.Ordinal.Compare(Name, ((Territory2)other).Name);
    }
    public void SetParentId(string parentId)
    {
        ParentTerritory2Id = parentId;
    }

    public string GetParentId()
    {
        return ParentTerritory2Id;
    }
}
