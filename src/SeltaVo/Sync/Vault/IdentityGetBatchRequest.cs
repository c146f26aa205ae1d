using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SeltaVo.Sync.Vault;

/// <summary>
/// Body of the POST that queues a batch download of records by identity: the record ids to fetch,
/// keyed by object name.
/// </summary>
public class IdentityGetBatchRequest<T> where T : IDictionary<string, List<string>>, new()
{
    public IdentityGetBatchRequest(IEnumerable<KeyValuePair<string, List<string>>> identities)
    {
        foreach (var (objectName, ids) in identities)
        {
            Identities[objectName] = ids;
        }
    }

    [JsonPropertyName("identities")]
    public T Identities { get; } = new T();
}
