using System.Collections.Generic;

public static class Extensions
{
    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer = null)
    {
        // A null comparer falls back to default equality for T, so duplicates in source collapse
        // to one entry.
        return new HashSet<T>(source, comparer);
    }

    /// <summary>
    /// Helper method to merge the items in a source dictionary into another dictionary (destination) via an Add rather than a key overwrite.
    /// Basically it just does an Add of the items into the other dict if the key doesn't already exist.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="toDict"> "Destination" dictionary. </param>
    /// <param name="fromDict"> "Source" dictionary. </param>
    public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> toDict, Dictionary<TKey, TValue> fromDict)
    {
        if (fromDict == null || toDict == null)
        {
            return;
        }

        foreach (KeyValuePair<TKey, TValue> kvp in fromDict)
        {
            // Keys already in toDict keep their existing value; the matching source value is
            // dropped, never overwriting.
            if (!toDict.ContainsKey(kvp.Key))
            {
                toDict.Add(kvp.Key, kvp.Value);
            }
        }
    }
}
