using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
/// An ObservableCollection whose range operations change many items at once and then raise a
/// single Reset notification (plus Count and indexer changes), instead of one event per item.
/// </summary>
/// <typeparam name="T">The item type.</typeparam>
public class BatchObservableCollection<T> : ObservableCollection<T>
{
    public BatchObservableCollection()
    {
    }

    public BatchObservableCollection(IEnumerable<T> items)
        : base(items ?? new List<T>())
    {
    }

    /// <summary>
    /// Appends the items in order. Nothing is raised when there are none.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        InsertRange(Count, items);
    }

    /// <summary>
    /// Inserts the items in order starting at index.
    /// </summary>
    public void InsertRange(int index, IEnumerable<T> items)
    {
        if (items == null)
        {
            return;
        }

        CheckReentrancy();
        int position = index;
        foreach (T item in items)
        {
            Items.Insert(position++, item);
        }

        if (position != index)
        {
            RaiseReset();
        }
    }

    /// <summary>
    /// Removes the first occurrence of each item; items not in the collection are skipped.
    /// </summary>
    public void RemoveRange(IEnumerable<T> items)
    {
        if (items == null)
        {
            return;
        }

        CheckReentrancy();
        bool removed = false;
        foreach (T item in new List<T>(items))
        {
            removed |= Items.Remove(item);
        }

        if (removed)
        {
            RaiseReset();
        }
    }

    /// <summary>
    /// Replaces the whole content with the items (a null list empties the collection).
    /// </summary>
    public void Reset(IEnumerable<T> items)
    {
        CheckReentrancy();
        // Copied first, so passing a query over this very collection still works.
        var newItems = items == null ? new List<T>() : new List<T>(items);
        Items.Clear();
        foreach (T item in newItems)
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
