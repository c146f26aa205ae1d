using System;
using System.Collections.Generic;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
///     IList extensions
/// </summary>
public static class IListExtensions
{
    /// <summary>
    /// Insert an item to a list sorted by some order (useful for ObservableCollection !)
    /// </summary>
    /// <typeparam name="T">A type that implements IComparable</typeparam>
    /// <param name="this">The list to insert the item in</param>
    /// <param name="item">the item to insert</param>
    public static void InsertByOrder<T>(
        this IList<T> @this,
        T item)
        where T : IComparable<T>
    {
        var i = 0;

        foreach (var record in @this)
        {
            // Strictly-less keeps equal items in arrival order and puts the new item after them;
            // an empty list inserts at 0.
            if (item.CompareTo(record) < 0)
            {
                break;
            }

            i++;
        }

        @this.Insert(
            i,
            item);
    }

    /// <summary>
    /// Insert an item only if one does not already exists to a list sorted by some order (useful for ObservableCollection !)
    /// </summary>
    /// <typeparam name="T">A type that implements IComparable</typeparam>
    /// <param name="this">The list to insert the item in</param>
    /// <param name="item">the item to insert</param>
    public static void InsertByOrderNoDuplicate<T>(
        this IList<T> @this,
        T item)
        where T : IComparable<T>
    {
        // Contains uses Equals, not CompareTo, so an item that compares equal but is not Equal is
        // still inserted.
        if (@this.Contains(item))
        {
            return;
        }

        @this.InsertByOrder(item);
    }

    /// <summary>
    /// Insert an item to a list sorted by some order (useful for ObservableCollection !)
    /// </summary>
    /// <typeparam name="T">A type that implements IComparable</typeparam>
    /// <param name="collection">The list to insert the item in</param>
    /// <param name="newItem">the item to insert</param>
    /// <param name="comparer">The method with signature (T param1, T param2) with a result equal to the result of param1.CompareTo(params2)</param>
    public static void InsertByOrder<T>(
        this IList<T> collection,
        T newItem,
        Comparison<T> comparer)
    {
        var i = 0;

        if (collection.Count > 0)
        {
            foreach (var item in collection)
            {
                // The comparison must match the order the list is already in, or the position
                // found is meaningless.
                if (comparer(newItem, item) < 0)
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
}
