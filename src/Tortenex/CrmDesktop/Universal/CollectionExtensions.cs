using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
///     Enumerable Extensions
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// Filters the nulls.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="items">The items.</param>
    /// <returns></returns>
    public static IEnumerable<T> FilterNulls<T>(
        this IEnumerable<T> items)
        where T : class => items.Where(x => x != null).Cast<T>();

    /// <summary>
    /// Add an item if the item is not found in the enumerable.
    /// </summary>
    /// <param name="list">The list.</param>
    /// <param name="item">The item.</param>
    /// <returns>True if the item needed to be added.</returns>
    public static bool AddIfNotContains<T>(
        this IList<T> list,
        T item)
    {
        // A null list returns false and is not created.
        var retVal = false;

        // Contains uses the list's own equality, so duplicates are judged by Equals and not by
        // reference unless the type keeps the default.
        if (list is not null && !list.Contains(item))
        {
            list.Add(item);
            retVal = true;
        }

        return retVal;
    }

    /// <summary>
    /// Adds the items to the collection in their order (an ObservableCollection reports each add).
    /// </summary>
    public static void AddRange<T>(
        this ICollection<T> collection,
        IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }

    /// <summary>
    /// Remove the first item that matches the predicate.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list">The list.</param>
    /// <param name="predicate">The predicate.</param>
    /// <returns></returns>
    public static bool RemoveFirst<T>(
        this List<T> list,
        Predicate<T> predicate)
    {
        // A null predicate makes FindIndex throw; only the first match is removed, and later
        // matches stay.
        var index = list.FindIndex(predicate);

        if (index >= 0)
        {
            list.RemoveAt(index);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Performs the specified action on each element of the <see cref="IEnumerable{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of the elements in the collection.</typeparam>
    /// <param name="source">The <see cref="IEnumerable{T}"/> to iterate over.</param>
    /// <param name="action">The <see cref="Action{T}"/> to perform on each element of the collection.</param>
    public static void ForEach<T>(
        this IEnumerable<T> source,
        Action<T> action)
    {
        foreach (var item in source)
        {
            // Iteration is eager, unlike LINQ; a lazy source runs once here, and the action sees
            // items in enumeration order.
            action(item);
        }
    }

    /// <summary>
    /// Return distinct elements from a sequence by using the default equality comparer to compare values, but only if keepIf returns true.
    /// </summary>
    /// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
    /// <typeparam name="TKey">The type of the key used to identify distinct elements.</typeparam>
    /// <param name="source">The sequence to remove duplicate elements from.</param>
    /// <param name="keySelector">A function to extract the key for each element. Duplicates are elements with the same key.</param>
    /// <param name="keepIf">A function to determine whether a distinct duplicate should be kept.</param>
    /// <returns></returns>
    public static IEnumerable<T> DistinctByUnless<T, TKey>(
        this IEnumerable<T> source,
        Func<T, TKey> keySelector,
        Func<T, bool> keepIf)
    {
        // The first item for each key is always yielded; later items with the same key are yielded
        // only when keepIf is true, so keepIf is never asked about first occurrences.
        var seen = new HashSet<TKey>();
        foreach (var item in source)
        {
            var key = keySelector(item);
            if (!seen.Contains(key))
            {
                seen.Add(key);
                yield return item;
            }
            else if (keepIf(item))
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Chunk a dictionary by lists not across dictionary keys, so each value in the dictionary is its own list across the dictionaries returned.
    /// </summary>
    /// <typeparam name="T">The key of the dictionary as well as the Type contained in the List.</typeparam>
    /// <param name="originalDictionary">The dictionary to chunk.</param>
    /// <param name="maxChunkSize">The chunk size.</param>
    /// <returns>Always a list of at least one dictionary.</returns>
    public static List<Dictionary<T, List<T>>> Chunk<T>(
        this Dictionary<T, List<T>> originalDictionary,
        int maxChunkSize)
    {
        // The size check comes before the null check, so a null dictionary with size 0 reports the
        // size error.
        if (maxChunkSize < 1)
        {
            throw new ArgumentException("maxChunkSize must be greater than 0");
        }

        if (originalDictionary is null)
        {
            throw new ArgumentException("originalDictionary may not be null");
        }

        var dictionariesToReturn = new List<Dictionary<T, List<T>>>();

        var currentDictionary = new Dictionary<T, List<T>>();

        foreach (var key in originalDictionary.Keys)
        {
            // Keys whose list is null are skipped, and empty lists add nothing, so neither leaves
            // an entry.
            if (originalDictionary[key] != null)
            {
                for (var i = 0; i < originalDictionary[key].Count;)
                {
                    // Size counts items across every key in the current chunk, so one chunk can
                    // hold parts of several keys.
                    var currentDictionarySize = currentDictionary.Values.Sum(v => v.Count);

                    // TryAdd keeps the existing list when a key continues after a chunk break
                    // cannot happen within one dictionary, so each key appears once per chunk.
                    currentDictionary.TryAdd(key, new List<T>());

                    // Take fills only the room left; with a chunk size of 5 and 3 items already
                    // held, at most 2 are taken from this key starting at i.
                    currentDictionary[key].AddRange(
                        originalDictionary[key].Skip(i).Take(maxChunkSize - currentDictionarySize));

                    var sizeOfCurrentDictionary = currentDictionary.Values.Sum(v => v.Count);

                    // i moves by the number actually added, which is always at least 1 because a
                    // full chunk was flushed on the previous pass.
                    i += sizeOfCurrentDictionary - currentDictionarySize;

                    if (sizeOfCurrentDictionary >= maxChunkSize)
                    {
                        // A full chunk is flushed at once, so no returned dictionary exceeds
                        // maxChunkSize items. Example: {a:[1,2,3], b:[4,5,6]} with size 4 gives
                        // {a:[1,2,3], b:[4]} and {b:[5,6]}.
                        dictionariesToReturn.Add(currentDictionary);
                        currentDictionary = new Dictionary<T, List<T>>();
                    }
                }
            }
        }

        // A partial last chunk is kept, but an empty one is not, so an input with no items returns
        // an empty list despite the summary.
        if (currentDictionary.Values.Sum(v => v.Count) > 0)
        {
            dictionariesToReturn.Add(currentDictionary);
        }

        return dictionariesToReturn;
    }

    /// <summary>
    /// Gets the enumerator.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="node">The node.</param>
    /// <param name="advance">The advance.</param>
    /// <returns></returns>
    public static IEnumerable<LinkedListNode<T>> GetEnumerator<T>(
        this LinkedListNode<T> node,
        Func<LinkedListNode<T>, LinkedListNode<T>> advance)
    {
        LinkedListNode<T> current = node;
        // Walking stops at the first null from advance; a cyclic advance never ends.
        while (current is not null)
        {
            yield return current;
            current = advance(current);
        }
    }

    /// <summary>
    /// Enumerates the nodes forward.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list">The list.</param>
    /// <returns></returns>
    public static IEnumerable<LinkedListNode<T>> EnumerateNodesForward<T>(
        this LinkedList<T> list) => list.First?.GetEnumerator(n => n.Next)
            ?? [];

    /// <summary>
    /// extension method for dictionary to add or set values
    /// </summary>
    /// <typeparam name="TKey">The dictionary key type.</typeparam>
    /// <typeparam name="TValue">The dictionary value type.</typeparam>
    /// <param name="dictionary">The dictionary.</param>
    /// <param name="key">The key.</param>
    /// <param name="createValue">The add delegate</param>
    /// <returns>The dictionaries value for the key, and creats the value if it does not exist in the dictionary.</returns>
    public static TValue GetOrAdd<TKey, TValue>(
        this Dictionary<TKey, TValue> dictionary,
        TKey key,
        Func<TKey, TValue> createValue)
    {
        // createValue runs only on a miss, and its result is stored before it is returned.
        if (!dictionary.TryGetValue(key, out var value))
        {
            dictionary[key] = value = createValue(key);
        }

        return value;
    }

    /// <summary>
    /// Copies the value from one dictionary to another for a given key, if the source key exists.
    /// </summary>
    /// <typeparam name="TKey">The dictionary key type.</typeparam>
    /// <typeparam name="TValue">The dictionary value type.</typeparam>
    /// <param name="target">The target dictionary.</param>
    /// <param name="source">The source dictionary.</param>
    /// <param name="key">The key of the value to be copied.</param>
    /// <returns>True if the value is copied.</returns>
    public static bool TryCopyValue<TKey, TValue>(
        this Dictionary<TKey, TValue> target,
        Dictionary<TKey, TValue> source,
        TKey key)
    {
        // A null target or source returns false without throwing; a missing key leaves the target
        // untouched.
        if (target is not null && source is not null && source.TryGetValue(key, out var value))
        {
            target[key] = value;
            return true;
        }

        return false;
    }
}
