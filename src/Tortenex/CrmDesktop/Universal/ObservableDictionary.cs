using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Windows.Foundation.Collections;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
/// Observable dictionary class.
/// </summary>
/// <typeparam name="K">The key type.</typeparam>
/// <typeparam name="V">The value type.</typeparam>
public partial class ObservableDictionary<K, V> : IObservableMap<K, V>, INotifyPropertyChanged
{
    /// <summary>
    /// This is the only store; every mutator below goes through it and then raises MapChanged.
    /// </summary>
    private readonly Dictionary<K, V> _dictionary = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ObservableDictionary{K, V}"/> class.
    /// </summary>
    public ObservableDictionary()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObservableDictionary{K, V}"/> class.
    /// </summary>
    /// <param name="otherDict">The other dictionary.</param>
    public ObservableDictionary(
        ObservableDictionary<K, V> otherDict)
    {
        // Copying goes through Add, so each copied pair raises MapChanged; no handlers exist yet,
        // so none are notified.
        foreach (var pair in otherDict)
        {
            this.Add(pair);
        }
    }

    /// <summary>
    /// Occurs when the dictionary has changed.
    /// </summary>
    public event MapChangedEventHandler<K, V> MapChanged;

    private void InvokeMapChanged(
        CollectionChange change,
        K key) => MapChanged?.Invoke(
            this,
            new ObservableDictionaryChangedEventArgs(
                change,
                key));

    /// <summary>
    /// Adds the object with the specified key to the ObservableDictionary.
    /// </summary>
    /// <param name="key">The key of the element to add.</param>
    /// <param name="value">The value of the element to add. The value can be null for reference types.</param>
    public void Add(
        K key,
        V value)
    {
        // A duplicate key makes Dictionary.Add throw before any event, so nothing is raised on
        // failure.
        _dictionary.Add(
            key,
            value);
        InvokeMapChanged(
            CollectionChange.ItemInserted,
            key);
    }

    /// <summary>
    /// Adds an item to the dictionary.
    /// </summary>
    /// <param name="item">The item to add.</param>
    public void Add(
        KeyValuePair<K, V> item) => Add(
            item.Key,
            item.Value);

    /// <summary>
    /// Removes the value with the specified key from the dictionary.
    /// </summary>
    /// <param name="key">The key of the element to remove.</param>
    /// <returns>True if the element is successfully removed; otherwise, false.</returns>
    public bool Remove(
        K key)
    {
        if (_dictionary.Remove(key))
        {
            InvokeMapChanged(
                CollectionChange.ItemRemoved,
                key);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes the item from the dictionary. If the item is not found, this method returns false.
    /// </summary>
    /// <param name="item">The item to remove.</param>
    /// <returns>True if the item is successfully removed, false otherwise.</returns>
    public bool Remove(
        KeyValuePair<K, V> item)
    {
        // Only a pair whose value is also equal is removed; a matching key with a different value
        // is left and returns false.
        if (_dictionary.TryGetValue(
                item.Key,
                out var currentValue)
            && EqualityComparer<V>.Default.Equals(
                item.Value,
                currentValue)
            && _dictionary.Remove(item.Key))
        {
            InvokeMapChanged(
                CollectionChange.ItemRemoved,
                item.Key);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets or sets the value associated with the specified key.
    /// </summary>
    /// <param name="key">The key of the value to get or set.</param>
    /// <returns>The value of the key/value pair.</returns>
    public V this[
        K key]
    {
        get => _dictionary[key];

        set
        {
            // The indexer both adds and overwrites, yet it always reports ItemChanged, even when
            // the key is new.
            _dictionary[key] = value;
            // PropertyChanged is raised only here, with the name "Item[key]" built from the key's
            // ToString.
            OnPropertyChanged($"Item[{key}]");
            InvokeMapChanged(
                CollectionChange.ItemChanged,
                key);
        }
    }

    /// <summary>
    /// Removes all items from the dictionary.
    /// </summary>
    public void Clear()
    {
        // Keys are copied before clearing so that one ItemRemoved per former key can be raised
        // afterwards; clearing an empty dictionary raises nothing.
        var priorKeys = _dictionary.Keys.ToArray();
        _dictionary.Clear();

        foreach (var key in priorKeys)
        {
            InvokeMapChanged(
                CollectionChange.ItemRemoved,
                key);
        }
    }

    /// <summary>
    /// Gets the keys of the dictionary.
    /// </summary>
    public ICollection<K> Keys => _dictionary.Keys;

    /// <summary>
    /// Determines whether the dictionary contains the specified key.
    /// </summary>
    /// <param name="key">The key to check.</param>
    /// <returns>True if the dictionary contains the key, false otherwise.</returns>
    public bool ContainsKey(
        K key) => _dictionary.ContainsKey(key);

    /// <summary>
    /// Tries to get the value associated with the specified key.
    /// </summary>
    /// <param name="key">The key to look up.</param>
    /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value for the type of the value parameter. This parameter is passed uninitialized.</param>
    /// <returns><c>true</c> if the map contains the key; otherwise, <c>false</c>.</returns>
    public bool TryGetValue(
        K key,
        out V value) => _dictionary.TryGetValue(
            key,
            out value);

    /// <summary>
    /// Gets the values of the dictionary.
    /// </summary>
    public ICollection<V> Values => _dictionary.Values;

    /// <summary>
    /// Determines whether the ObservableDictionary contains a specific key.
    /// </summary>
    /// <param name="item">The key/value pair to locate.</param>
    /// <returns>True if the key/value pair is found, false otherwise.</returns>
    public bool Contains(
        KeyValuePair<K, V> item) => _dictionary.Contains(item);

    /// <summary>
    /// Gets the number of elements in the dictionary.
    /// </summary>
    public int Count => _dictionary.Count;

    /// <summary>
    /// Gets a value indicating whether the dictionary is read-only.
    /// </summary>
    public bool IsReadOnly => false;

    /// <summary>
    /// Gets a value indicating whether the dictionary has a fixed size.
    /// </summary>
    public bool IsFixedSize => false;

    ICollection<K> IDictionary<K, V>.Keys => _dictionary.Keys;

    ICollection<V> IDictionary<K, V>.Values => _dictionary.Values;

    /// <summary>
    /// Gets a value indicating whether the ObservableDictionary is thread-safe.
    /// </summary>
    public bool IsSynchronized => false;

    /// <summary>
    /// Gets an object that can be used to synchronize access to the ObservableDictionary.
    /// </summary>
    /// <remarks>
    /// The SyncRoot property is used to ensure thread-safety when accessing the ObservableDictionary.
    /// This property returns a new object instance each time it is accessed, which means it is never the same object.
    /// This can be problematic if the SyncRoot is being used for locking in a multi-threaded environment,
    /// as multiple threads will be locking on different objects, which is not the intended behavior.
    /// It is recommended to create a dedicated lock object and use that for synchronization instead.
    /// </remarks>
    public object SyncRoot => new object();

    /// <summary>
    /// Indexes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>The value for a key.</returns>
    public object this[
        object key]
    {
        get => _dictionary[(K)key];

        // The setter goes through the typed indexer so casts are checked and the same events are
        // raised; a wrong key or value type throws InvalidCastException.
        set => this[(K)key] = (V)value;
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => _dictionary.GetEnumerator();

    /// <summary>
    /// Gets the enumerator.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
    /// </returns>
    IEnumerator IEnumerable.GetEnumerator() => _dictionary.GetEnumerator();

    /// <summary>
    /// Copies the elements of the ICollection to an Array, starting at a particular Array index.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
    /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
    public void CopyTo(
        KeyValuePair<K, V>[] array,
        int arrayIndex)
    {
        // Copying stops at the end of the array instead of throwing, so a short array gets only
        // the pairs that fit.
        var count = array.Length;
        foreach (var pair in _dictionary)
        {
            if (arrayIndex >= count)
            {
                break;
            }

            array[arrayIndex++] = pair;
        }
    }

    /// <summary>
    /// Determines whether the dictionary contains the specified key.
    /// </summary>
    /// <param name="key">The key to check.</param>
    /// <returns>True if the key is found in the dictionary, otherwise false.</returns>
    public bool Contains(
        object key) => this.ContainsKey((K)key);

    /// <summary>
    /// Removes the element with the specified key from the dictionary.
    /// </summary>
    /// <param name="key">The key of the element to remove.</param>
    public void Remove(
        object key) => Remove((K)key);

    /// <summary>
    /// Copies the elements of the ObservableDictionary to an Array, starting at a particular Array index.
    /// </summary>
    /// <param name="array">The one-dimensional Array that is the destination of the elements copied from ObservableDictionary. The Array must have zero-based indexing.</param>
    /// <param name="index">The zero-based index in array at which copying begins.</param>
    public void CopyTo(
        Array array,
        int index) => CopyTo(
            (KeyValuePair<K, V>[])array,
            index);

    private partial class ObservableDictionaryChangedEventArgs : IMapChangedEventArgs<K>
    {
        public CollectionChange CollectionChange { get; private set; }

        public K Key { get; private set; }
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Called when property changed.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    protected virtual void OnPropertyChanged(
        [CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Sets the field value.
    /// </summary>
    /// <typeparam name="T">Type of field.</typeparam>
    /// <param name="field">The field.</param>
    /// <param name="value">The value.</param>
    /// <param name="propertyName">Name of the property.</param>
    /// <returns>True if field is changed.</returns>
    protected bool SetField<T>(
        ref T field,
        T value,
        [CallerMemberName] string propertyName = null)
    {
        // Equal values return false with no notification, so reassigning the same value raises
        // nothing.
        if (EqualityComparer<T>.Default.Equals(
                field,
                value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
