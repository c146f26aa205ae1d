/*
 * Keeps a filtered snapshot of an array source for binding. Setting Source or Filter fires the
 * generated change hooks, which rebuild the view array and raise a Reset notification. Enumeration
 * and Count read only that snapshot. Sorting replaces Source with a reordered copy, which
 * re-filters it, and Refresh re-runs the current filter when item state changed without a new
 * Source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SeltaVo.ViewModel.EM
{
    public partial class EMFilteredCollectionView<T> : ObservableObject, IEnumerable<T>, INotifyCollectionChanged
    {
        [ObservableProperty] private T[] _source = [];

        [ObservableProperty] private Func<T, bool> _filter = _ => true;

        private T[] _view = [];
        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_view).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _view.GetEnumerator();
        public int Count => _view.Length;

        public void SortAscending(IComparer<T> comparer) =>
            Source = Source.Order(comparer).ToArray();

        public void SortDescending(IComparer<T> comparer) =>
            Source = Source.OrderDescending(comparer).ToArray();

        public void Refresh() => OnFilterChanged(Filter);

        private void SetView(IEnumerable<T> value)
        {
            _view = value.ToArray();
            // Reset is always raised rather than item-level changes, so bound controls rebuild
            // from the whole view each time.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The two hooks mirror each other: a new Source goes through the current Filter, and a new
        /// Filter is applied to the current Source.
        /// </summary>
        partial void OnSourceChanged(T[] value) => SetView(value.Where(Filter));
        partial void OnFilterChanged(Func<T, bool> value) => SetView(Source.Where(value));
    }
}
