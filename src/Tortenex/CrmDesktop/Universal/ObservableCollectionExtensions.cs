using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
///     Adds extension methods to ObservableCollection
/// </summary>
public static class ObservableCollectionExtensions
{
    /// <summary>
    /// replaces all items in an observable collection
    /// </summary>
    /// <typeparam name="T">The type of the observable collection</typeparam>
    /// <param name="oc">The observable collection</param>
    /// <param name="newItems">The new items</param>
    public static void Replace<T>(
        this ObservableCollection<T> oc,
        IEnumerable<T> newItems,
        int startIndex)
    {
        if (oc == null)
        {
            return;
        }
        // savin' on allocations from the caller, 
        // get the items we've added or removed this time around

        for (var i = oc.Count - 1;
                 i >= startIndex;
                 i--)
        {
            var itemToCheck = oc[i];
            if (!newItems.Contains(itemToCheck))
            {
                oc.RemoveAt(i);
            }
        }

        // newItems is counted and indexed repeatedly, so a lazy sequence is enumerated many times
        // and should be a materialized list.
        var newItemsCount = newItems.Count();
        for (var i = 0;
                 i < newItemsCount;
                 i++)
        {
            var newItemToCheck = newItems.ElementAt(i);
            if (!oc.Contains(newItemToCheck))
            {
                // Adding at the end when the target is past Count stops Insert from throwing; an
                // index equal to Count still goes through Insert, which appends.
                if ((i + startIndex) > oc.Count)
                {
                    oc.Add(newItemToCheck);
                }
                else
                {
                    oc.Insert(
                        i + startIndex,
                        newItemToCheck);
                }
            }
        }
    }
    /// <summary>
    /// replaces all items in an observable collection
    /// </summary>
    /// <typeparam name="T">The type of the observable collection</typeparam>
    /// <param name="oc">The observable collection</param>
    /// <param name="newItems">The new items</param>
    public static void Replace<T>(
        this ObservableCollection<T> oc,
        IEnumerable<T> newItems)
    {
        if (oc == null)
        {
            return;
        }
        // savin' on allocations from the caller, 
        // get the items we've added or removed this time around

        for (var i = oc.Count - 1;
                 i >= 0;
                 i--)
        {
            var itemToCheck = oc[i];
            if (!newItems.Contains(itemToCheck))
            {
                oc.RemoveAt(i);
            }
        }

        var newItemsCount = newItems.Count();
        for (var i = 0;
                 i < newItemsCount;
                 i++)
        {
            var newItemToCheck = newItems.ElementAt(i);
            if (!oc.Contains(newItemToCheck))
            {
                // Missing items are appended at the end, so this keeps the existing order and does
                // not follow the order of newItems.
                oc.Add(newItemToCheck);
            }
        }
    }

    /// <summary>
    /// replaces all items in an observable collection for sorting - we need to lose the reset on observable collections, this method will allow us to do this
    /// </summary>
    /// <typeparam name="T">The type of the observable collection</typeparam>
    /// <param name="oc">The observable collection</param>
    /// <param name="newItems">The new items</param>
    public static void ReplaceForSorting<T>(
        this ObservableCollection<T> oc,
        IEnumerable<T> newItems)
    {
        // Equal sizes are handled by overwriting in place, raising Replace notifications instead
        // of a Reset.
        if (oc is not null && newItems is not null && oc.Count == newItems.Count())
        {
            for (var i = 0;
                     i < newItems.Count();
                     i++)
            {
                oc[i] = newItems.ElementAt(i);
            }
        }
        else if (oc is not null && newItems is not null && oc.Count == 0 && newItems.Count() > 0)
        {
            for (var i = 0;
                     i < newItems.Count();
                     i++)
            {
                oc.Add(newItems.ElementAt(i));
            }
        }
        else if (oc is not null && newItems is not null && oc.Count > 0 && newItems.Count() == 0)
        {
            oc.Clear();
        }
        else if (oc is not null && newItems is not null)
        {
            // Sizes differ and both are non-empty, so the collection is cleared and rebuilt item
            // by item.
            oc.Clear();
            for (var i = 0;
                     i < newItems.Count();
                     i++)
            {
                oc.Add(newItems.ElementAt(i));
            }
        }
    }

    /// <summary>
    /// Replaces all items in an observable collection.  This is here because we're missing the reset command in a lot of useful cases
    /// </summary>
    /// <typeparam name="T">The type of the observable collection</typeparam>
    /// <param name="oc">The observable collection</param>
    /// <param name="newItems">The new items</param>
    public static void ReplaceDumblogic<T>(
        this ObservableCollection<T> oc,
        IList<T> newItems)
    {
        if (oc != null && newItems != null)
        {
            // A BatchObservableCollection is handed the whole list in one Reset call instead of
            // item-by-item changes.
            if (oc is BatchObservableCollection<T> batchObservableCollection)
            {
                batchObservableCollection.Reset(newItems);
                return;
            }

            int newItemsCount = newItems.Count();
            // Existing slots are overwritten and missing ones added, so each position raises one
            // Replace or Add event.
            for (int i = 0; i < newItemsCount; i++)
            {
                if (oc.Count < i + 1)
                {
                    oc.Add(newItems.ElementAt(i));
                }
                else
                {
                    oc[i] = newItems.ElementAt(i);
                }
            }

            // Surplus items are trimmed from the end so that removals never shift the slots just
            // set.
            while (oc.Count > newItemsCount)
            {
                oc.RemoveAt(oc.Count - 1);
            }
        }
    }

    /// <summary>
    /// Insert items by order based on a clr comparer.
    /// </summary>
    /// <typeparam name="T">The type of the observable collection</typeparam>
    /// <param name="collection">The observable collection/</param>
    /// <param name="newItem">The new item.</param>
    public static void InsertByOrder<T>(
        this ObservableCollection<T> collection,
        T newItem)
        where T : IComparable<T>
    {
        var i = 0;

        if (collection.Count > 0)
        {
            foreach (var item in collection)
            {
                // The insert goes after every item that compares equal, so equal items keep their
                // arrival order; this assumes the collection is already sorted.
                if (newItem.CompareTo(item) < 0)
                {
                    break;
                }

                i++;
            }

            collection.Insert(i, newItem);
        }
        else
        {
            collection.Add(newItem);
        }
    }

    /// <summary>
    /// Remove entries from a observable collection based on condition.
    /// </summary>
    /// <typeparam name="T">Type of entries in observable collection.</typeparam>
    /// <param name="coll">The observable collection.</param>
    /// <param name="condition">The condition.</param>
    /// <returns>Number of removed elements.</returns>
    public static int Remove<T>(
        this ObservableCollection<T> coll,
        Func<T, bool> condition)
    {
        // Matches are copied to a list first because removing while enumerating the collection
        // would throw.
        var itemsToRemove = coll.Where(condition).ToList();

        foreach (var itemToRemove in itemsToRemove)
        {
            // Remove drops the first equal item each time, so with duplicate equal values it can
            // take a different instance than the one matched.
            _ = coll.Remove(itemToRemove);
        }

        return itemsToRemove.Count;
    }
}
