using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
/// An observable collection whose range operations change many items and then raise a single
/// Reset notification, instead of one notification per item.
/// </summary>
/// <typeparam name="T">The type of the items</typeparam>
public class BatchObservableCollection<T> : ObservableCollection<T>
{
    public BatchObservableCollection()
    {
    }

    public BatchObservableCollection(IEnumerable<T> collection) : base(collection)
    {
    }

    /// <summary>
    /// Adds the items at the end.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        InsertRange(Count, items);
    }

    /// <summary>
    /// Inserts the items, in their order, starting at index.
    /// </summary>
    public void InsertRange(int index, IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        CheckReentrancy();
        var position = index;
        foreach (var item in items)
        {
            Items.Insert(position++, item);
        }
        if (position != index)
        {
            RaiseReset();
        }
    }

    /// <summary>
    /// Removes the first occurrence of each of the items; items not in the collection are skipped.
    /// </summary>
    public void RemoveRange(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        CheckReentrancy();
        var removed = false;
        foreach (var item in items.ToList())
        {
            removed |= Items.Remove(item);
        }
        if (removed)
        {
            RaiseReset();
        }
    }

    /// <summary>
    /// Replaces all items with the given ones; null leaves the collection empty.
    /// </summary>
    public void Reset(IEnumerable<T> items)
    {
        CheckReentrancy();
        var newItems = items?.ToList() ?? new List<T>();
        Items.Clear();
        foreach (var item in newItems)
        {
            Items.Add(item);
        }
        RaiseReset();
    }

    private void RaiseReset()
    {
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
