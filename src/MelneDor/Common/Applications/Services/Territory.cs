/*
 * Territory node with a name, ID, API name and parent ID, sortable by name through IComparable;
 * its group dictionary is created once and never replaced.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Services;

public class Territory : ITerritoryObject, IComparable
{
    private readonly Dictionary<string,string> _groups = new();

    public Territory()
    {
    }

    public string ParentTerritoryId { get; set; }
    
    public Dictionary<string,string> Groups => _groups;
    public string Name { get; set; }
    public string id { get; set; }
    public string ApiName { get; set; }
    
    /// <summary>
    /// A null Name makes this compare greater; otherwise names compare ordinally, and other must be
    /// a Territory or the cast throws.
    /// </summary>
    public int CompareTo(object other)
    {
        return Name == null ? 1 : StringComparer.Ordinal.Compare(Name, ((Territory)other).Name);
    }
    public void SetParentId(string parentId)
    {
        ParentTerritoryId = parentId;
    }

    public string GetParentId()
    {
        return ParentTerritoryId;
    }
}
