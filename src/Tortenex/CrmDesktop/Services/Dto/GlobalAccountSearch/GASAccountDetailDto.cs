/*
 * Holds one global account search hit: identifiers, a territory flag, and flat maps of account,
 * address and parent-account values keyed as object.field. The getters build that key and convert
 * the stored value, so GetAccountFieldValue<string>("name__v") reads key account__v.name__v.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

[DebuggerDisplay("GASAccountDetailDto: Id: {Id}, InsideTerritory: {InsideTerritory}")]
public class GASAccountDetailDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("objectTypeId")]
    public string ObjectTypeId { get; set; }

    [JsonProperty("insideTerritory")]
    public bool InsideTerritory { get; set; }

    [JsonProperty("accountFieldValueMap")]
    public Dictionary<string, object> AccountFields { get; set; }

    [JsonProperty("addressFieldValueMap")]
    public Dictionary<string, object> AddressFields { get; set; }

    [JsonProperty("parentAccountRecords")]
    public List<Dictionary<string, object>> ParentAccounts { get; set; }

    public T GetAccountFieldValue<T>(string fieldName)
    {
        return GetFieldValue<T>(fieldName, "account__v", AccountFields);
    }

    public T GetAddressFieldValue<T>(string fieldName)
    {
        return GetFieldValue<T>(fieldName, "address__v", AddressFields);
    }

    public string GetParentAccountFieldValue(int parentIndex, string fieldName)
    {
        // A missing list or an out-of-range index gives string.Empty, whereas a missing field in a
        // valid parent gives null from GetFieldValue.
        if (ParentAccounts != null && parentIndex >= 0 && parentIndex < ParentAccounts.Count)
        {
            var parent = ParentAccounts[parentIndex];
            return GetFieldValue<string>(fieldName, "account__v", parent);
        }
        return string.Empty;
    }

    public static T GetFieldValue<T>(string fieldName, string objectName, Dictionary<string, object> fields)
    {
        string key = $"{objectName}.{fieldName}";

        if (fields != null && fields.TryGetValue(key, out var value))
        {
            // Values deserialized into object may arrive as JToken, which converts itself. Other
            // values go through Convert.ChangeType against the underlying type of a Nullable, so a
            // long 5 read as int? yields 5. A missing key or a failed conversion gives default(T).
            if (value is JToken jToken)
                return jToken.ToObject<T>();

            try
            {
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch
            {
            }
        }

        return default;
    }
}
