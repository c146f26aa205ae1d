// Stand-in for CommunityToolkit.WinUI.Collections (package CommunityToolkit.WinUI.Collections, not served):
// AdvancedCollectionView, a filtered and sorted live view over a source list (bindable as ItemsSource), with
// SortDescription and SortDirection. With live shaping on, an item whose properties change is filtered and
// sorted again.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;

namespace CommunityToolkit.WinUI.Collections
{
    public enum SortDirection
    {
        Ascending,
        Descending,
    }

    public class SortDescription
    {
        public SortDescription(SortDirection direction, IComparer comparer = null)
            : this(null, direction, comparer)
        {
        }

        public SortDescription(string propertyName, SortDirection direction, IComparer comparer = null)
        {
            PropertyName = propertyName;
            Direction = direction;
            Comparer = comparer ?? Comparer<object>.Default;
        }

        /// <summary>Property to sort by; null sorts by the items themselves.</summary>
        public string PropertyName { get; }

        public SortDirection Direction { get; }

        public IComparer Comparer { get; }
    }

    /// <summary>
    /// Unlike the toolkit's AdvancedCollectionView, this stub has no current-item tracking
    /// (CurrentItem, CurrentPosition, MoveCurrentTo and the like), and it reports changes only
    /// through INotifyCollectionChanged.
    /// </summary>
    public class AdvancedCollectionView : IList<object>, IList, INotifyCollectionChanged, INotifyPropertyChanged, IComparer<object>
    {
        private readonly List<object> _view = new();
        private readonly ObservableCollection<SortDescription> _sortDescriptions = new();
        private readonly Dictionary<string, PropertyInfo> _sortProperties = new();
        private readonly bool _liveShapingEnabled;
        private IList _source;
        private Predicate<object> _filter;
        private int _deferCounter;

        public AdvancedCollectionView()
            : this(new List<object>(0))
        {
        }

        public AdvancedCollectionView(IList source, bool isLiveShaping = false)
        {
            _liveShapingEnabled = isLiveShaping;
            _sortDescriptions.CollectionChanged += (s, e) =>
            {
                _sortProperties.Clear();
                HandleSortChanged();
            };
            Source = source;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The list the view is over; its changes show in the view when it raises INotifyCollectionChanged.</summary>
        public IList Source
        {
            get => _source;
            set
            {
                if (ReferenceEquals(_source, value))
                {
                    return;
                }

                if (_source is not null)
                {
                    DetachPropertyChangedHandler(_source);
                    if (_source is INotifyCollectionChanged oldNotify)
                    {
                        oldNotify.CollectionChanged -= SourceCollectionChanged;
                    }
                }

                _source = value;
                if (_source is not null)
                {
                    AttachPropertyChangedHandler(_source);
                    if (_source is INotifyCollectionChanged notify)
                    {
                        notify.CollectionChanged += SourceCollectionChanged;
                    }
                }

                HandleSourceChanged();
                OnPropertyChanged(nameof(Source));
            }
        }

        /// <summary>Items for which this returns false are left out of the view; null shows every item.</summary>
        public Predicate<object> Filter
        {
            get => _filter;
            set
            {
                if (_filter == value)
                {
                    return;
                }

                _filter = value;
                HandleFilterChanged();
            }
        }

        public IList<SortDescription> SortDescriptions => _sortDescriptions;

        public int Count => _view.Count;

        public bool IsReadOnly => _source is null || _source.IsReadOnly;

        bool IList.IsFixedSize => false;

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => this;

        public object this[int index]
        {
            get => _view[index];
            set => throw new NotSupportedException();
        }

        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = value;
        }

        /// <summary>Stops the view from updating until the returned object is disposed, then rebuilds it once.</summary>
        public IDisposable DeferRefresh() => new NotificationDeferrer(this);

        /// <summary>Rebuilds the view from the source, applying the filter and the sort.</summary>
        public void Refresh() => HandleSourceChanged();

        public void RefreshFilter() => HandleFilterChanged();

        public void RefreshSorting() => HandleSortChanged();

        /// <summary>Adds to the source (the view then shows it if it passes the filter).</summary>
        public void Add(object item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("The collection is read-only.");
            }

            _source.Add(item);
        }

        public void Clear()
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("The collection is read-only.");
            }

            _source.Clear();
        }

        public bool Contains(object item) => _view.Contains(item);

        public void CopyTo(object[] array, int arrayIndex) => _view.CopyTo(array, arrayIndex);

        public IEnumerator<object> GetEnumerator() => _view.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _view.GetEnumerator();

        public int IndexOf(object item) => _view.IndexOf(item);

        public void Insert(int index, object item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("The collection is read-only.");
            }

            _source.Insert(index, item);
        }

        /// <summary>Removes from the source (and so from the view).</summary>
        public bool Remove(object item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("The collection is read-only.");
            }

            if (!_source.Contains(item))
            {
                return false;
            }

            _source.Remove(item);
            return true;
        }

        public void RemoveAt(int index) => Remove(_view[index]);

        int IList.Add(object value)
        {
            Add(value);
            return IndexOf(value);
        }

        void IList.Remove(object value) => Remove(value);

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_view).CopyTo(array, index);

        int IComparer<object>.Compare(object x, object y)
        {
            foreach (SortDescription sd in _sortDescriptions)
            {
                object cx = x, cy = y;
                if (!string.IsNullOrEmpty(sd.PropertyName))
                {
                    if (!_sortProperties.TryGetValue(sd.PropertyName, out PropertyInfo pi))
                    {
                        pi = x?.GetType().GetProperty(sd.PropertyName) ?? y?.GetType().GetProperty(sd.PropertyName);
                        _sortProperties[sd.PropertyName] = pi;
                    }

                    cx = x is null ? null : pi?.GetValue(x);
                    cy = y is null ? null : pi?.GetValue(y);
                }

                int result = sd.Comparer.Compare(cx, cy);
                if (result != 0)
                {
                    return sd.Direction == SortDirection.Ascending ? result : -result;
                }
            }

            return 0;
        }

        private bool PassesFilter(object item) => _filter is null || _filter(item);

        private void HandleSourceChanged()
        {
            if (_deferCounter > 0)
            {
                return;
            }

            _view.Clear();
            if (_source is not null)
            {
                foreach (object item in _source)
                {
                    if (PassesFilter(item))
                    {
                        _view.Add(item);
                    }
                }
            }

            if (_sortDescriptions.Count > 0)
            {
                // Stable sort, so equal items keep their source order.
                List<object> sorted = _view.OrderBy(x => x, this).ToList();
                _view.Clear();
                _view.AddRange(sorted);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged(nameof(Count));
        }

        private void HandleFilterChanged() => HandleSourceChanged();

        private void HandleSortChanged() => HandleSourceChanged();

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_liveShapingEnabled)
            {
                if (e.OldItems is not null)
                {
                    DetachPropertyChangedHandler(e.OldItems);
                }

                if (e.NewItems is not null)
                {
                    AttachPropertyChangedHandler(e.NewItems);
                }
            }

            if (_deferCounter > 0)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewItems?.Count == 1:
                    HandleItemAdded(e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldItems?.Count == 1:
                    HandleItemRemoved(e.OldItems[0]);
                    break;
                default:
                    HandleSourceChanged();
                    break;
            }
        }

        private void HandleItemAdded(object item)
        {
            if (!PassesFilter(item))
            {
                return;
            }

            int index = FindInsertIndex(item);
            _view.Insert(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            OnPropertyChanged(nameof(Count));
        }

        private void HandleItemRemoved(object item)
        {
            int index = _view.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            _view.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            OnPropertyChanged(nameof(Count));
        }

        /// <summary>Where an item goes: after the last item that sorts before or equal to it, or (unsorted) after the visible items that precede it in the source.</summary>
        private int FindInsertIndex(object item)
        {
            if (_sortDescriptions.Count > 0)
            {
                int i = 0;
                IComparer<object> comparer = this;
                while (i < _view.Count && comparer.Compare(_view[i], item) <= 0)
                {
                    i++;
                }

                return i;
            }

            int viewIndex = 0;
            foreach (object sourceItem in _source)
            {
                if (ReferenceEquals(sourceItem, item) || Equals(sourceItem, item))
                {
                    break;
                }

                if (viewIndex < _view.Count && Equals(_view[viewIndex], sourceItem))
                {
                    viewIndex++;
                }
            }

            return viewIndex;
        }

        /// <summary>
        /// With live shaping on, this stub filters and sorts the item again on every property
        /// change. The toolkit's view does so only for properties registered with
        /// ObserveFilterProperty or used by a sort description, and this stub has no
        /// ObserveFilterProperty.
        /// </summary>
        private void ItemOnPropertyChanged(object item, PropertyChangedEventArgs e)
        {
            if (!_liveShapingEnabled || _deferCounter > 0)
            {
                return;
            }

            bool shouldBeIn = PassesFilter(item);
            int index = _view.IndexOf(item);
            if (index >= 0)
            {
                HandleItemRemoved(item);
            }

            if (shouldBeIn)
            {
                HandleItemAdded(item);
            }
        }

        private void AttachPropertyChangedHandler(IEnumerable items)
        {
            if (!_liveShapingEnabled || items is null)
            {
                return;
            }

            foreach (object item in items)
            {
                if (item is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += ItemOnPropertyChanged;
                }
            }
        }

        private void DetachPropertyChangedHandler(IEnumerable items)
        {
            if (!_liveShapingEnabled || items is null)
            {
                return;
            }

            foreach (object item in items)
            {
                if (item is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged -= ItemOnPropertyChanged;
                }
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e) => CollectionChanged?.Invoke(this, e);

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private sealed class NotificationDeferrer : IDisposable
        {
            private readonly AdvancedCollectionView _view;
            private bool _disposed;

            public NotificationDeferrer(AdvancedCollectionView view)
            {
                _view = view;
                _view._deferCounter++;
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (--_view._deferCounter == 0)
                {
                    _view.Refresh();
                }
            }
        }
    }
}
