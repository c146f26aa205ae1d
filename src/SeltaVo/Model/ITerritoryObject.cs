/*
 * Contract for comparable territory records: a name, an id, a string-keyed group map, an API name,
 * a parent link set and read through methods, and a description that defaults to null.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    public interface ITerritoryObject : IComparable
    {
        string Name { get; set; }
        string id { get; set; }
        Dictionary<string, string> Groups { get; }
        string ApiName { get; }
        string description__v { get { return null; } }

        void SetParentId(string parentId);

        string GetParentId();
    }
}
