using System;
using System.Collections;
using System.Collections.Generic;

namespace SeltaVo.Utils
{
    // Custom dictionary for use with Clone method in conjunction with ReferenceObjectLookup.
    // We need a custom dictionary because we want to be able to assign or retrieve with equivalent.
    public class CloneReferenceLookup : IDictionary
    {
        /// <summary>
        /// Entries are kept in insertion order and found by linear search, so every lookup, add and
        /// remove costs time in proportion to Count.
        /// </summary>
        private List<CloneRefKeyPair> _items = new List<CloneRefKeyPair>();
        private object _rootObj = new object();

        public object this[object key]
        {
            get
            {
                // Get values for given key.
                CloneRefKeyPair findItem = null;
                for (int ii = 0; ii < _items.Count; ii++)
                {
                    // Keys are matched by reference identity through the object == operator, not
                    // by Equals. Two equal but distinct objects are separate keys, and a null key
                    // can be stored and found.
                    if (_items[ii].Key == key)
                    {
                        findItem = _items[ii];
                        break;
                    }
                }

                // If the key isn't found, throw exception to stay compliant with IDictionary.
                if (findItem == null)
                {
                    // A missing key throws here, so call Contains first when a miss is expected.
                    throw new KeyNotFoundException();
                }

                return findItem.Value;
            }

            set
            {
                // Set values for given indexer position/key.
                CloneRefKeyPair updateItem = null;
                for (int ii = 0; ii < _items.Count; ii++)
                {
                    if (_items[ii].Key == key)
                    {
                        updateItem = _items[ii];
                        break;
                    }
                }

                // If the key is not found, add as new item to follow IDictionary.
                if (updateItem == null)
                {
                    // Assigning through the indexer to a new key appends it, so the indexer and
                    // Add behave the same way.
                    _items.Add(new CloneRefKeyPair(key, value));
                }
                else
                {
                    updateItem.Value = value;
                }
            }
        }

        public int Count
        {
            get
            {
                return this._items.Count;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public ICollection Keys
        {
            get
            {
                // Return keys on list.
                List<object> returnList = new List<object>(_items.Count);

                for (int ii = 0; ii < _items.Count; ii++)
                {
                    returnList.Add(_items[ii].Key);
                }

                return returnList;
            }
        }

        public object SyncRoot
        {
            get
            {
                return _rootObj;
            }
        }

        public ICollection Values
        {
            get
            {
                // Return values on list.
                List<object> returnList = new List<object>(_items.Count);

                for (int ii = 0; ii < _items.Count; ii++)
                {
                    returnList.Add(_items[ii].Value);
                }

                return returnList;
            }
        }

        /// <summary>
        /// Unlike Dictionary, adding an existing key never throws; it replaces the stored value.
        /// </summary>
        public void Add(object key, object value)
        {
            // Find item in dictionary.
            CloneRefKeyPair addItem = null;
            for (int ii = 0; ii < _items.Count; ii++)
            {
                if (_items[ii].Key == key)
                {
                    addItem = _items[ii];
                    break;
                }
            }

            // If the key isn't found, we add it to the dictionary.
            if (addItem == null)
            {
                _items.Add(new CloneRefKeyPair(key, value));
            }
            else
            {
                // Overwrite existing value in dictionary.
                addItem.Value = value;
            }
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(object key)
        {
            // Search items in dictionary.
            for (int ii = 0; ii < _items.Count; ii++)
            {
                if (_items[ii].Key == key)
                {
                    return true;
                }
            }

            // Key not defined in dictionary.
            return false;
        }

        /// <summary>
        /// The target must really be a CloneRefKeyPair[] with room from index onward. An object[]
        /// or DictionaryEntry[] fails the cast with InvalidCastException.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            // Copy to array as requested.
            _items.CopyTo((CloneRefKeyPair[])array, index);
        }

        /// <summary>
        /// The enumerator works on a snapshot taken here, so the lookup can be changed during a
        /// foreach without breaking the loop. Entries added later are not visited.
        /// </summary>
        public IDictionaryEnumerator GetEnumerator()
        {
            // Generate enumerator to support standard C# foreach loop.
            return new CloneReferenceLookupEnumerator(this);
        }

        /// <summary>
        /// Removing an absent key throws KeyNotFoundException rather than being ignored.
        /// </summary>
        public void Remove(object key)
        {
            // Find item in dictionary.
            CloneRefKeyPair removeItem = null;
            for (int ii = 0; ii < _items.Count; ii++)
            {
                if (_items[ii].Key == key)
                {
                    removeItem = _items[ii];
                    break;
                }
            }

            // Key not defined in dictionary.
            if (removeItem == null)
            {
                throw new KeyNotFoundException();
            }

            // Remove the item from the dictionary.
            _items.Remove(removeItem);
        }

        /// <summary>
        /// This walks the live list and yields CloneRefKeyPair items, not DictionaryEntry. Changing
        /// the lookup while it runs throws InvalidOperationException.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // This shouldn't be used and we don't support it publicly.
            return _items.GetEnumerator();
        }

        // Class to act as a key pair value for this dictionary structure..
        public class CloneRefKeyPair
        {
            /// <summary>
            /// The public parameterless constructor leaves Key and Value null.
            /// </summary>
            public CloneRefKeyPair() { }

            // Init with key pairs.
            public CloneRefKeyPair(object key, object value)
            {
                this.Key = key;
                this.Value = value;
            }

            // Key for this key pair.
            public object Key { get; set; }

            // Value for this key pair.
            public object Value { get; set; }
        }

        // This class is assigned to support basic for loop in C# code.
        class CloneReferenceLookupEnumerator : IDictionaryEnumerator
        {
            // Items for the dictionary.
            private CloneRefKeyPair[] items;

            // Index for enumerator.
            private int index = -1;

            /// <summary>
            /// The array is sized from Count and filled through CopyTo, which matches the
            /// CloneRefKeyPair[] that CopyTo requires.
            /// </summary>
            public CloneReferenceLookupEnumerator(CloneReferenceLookup sd)
            {
                // Copy data into array so that we can perform "for each" C# styled work in this enumerator class.
                items = new CloneRefKeyPair[sd.Count];
                sd.CopyTo(items, 0);
            }

            public object Current
            {
                get
                {
                    // Validate the current index.
                    ValidateIndex();

                    // Current yields the CloneRefKeyPair itself, not a DictionaryEntry; use Entry,
                    // Key or Value to get the parts.
                    return items[index];
                }
            }

            public DictionaryEntry Entry
            {
                get
                {
                    // Required for IDictionaryEnumerator.
                    return new DictionaryEntry(Key, Value);
                }
            }

            public object Key
            {
                get
                {
                    // Validate the current index.
                    ValidateIndex();

                    return items[index].Key;
                }
            }

            public object Value
            {
                get
                {
                    // Validate the current index.
                    ValidateIndex();

                    return items[index].Value;
                }
            }

            public bool MoveNext()
            {
                // Move next 
                if (index < (items.Length - 1))
                {
                    // After the last item index stays at Length - 1, so Current stays valid even
                    // once MoveNext has returned false.
                    index++;
                    return true;
                }
                else
                {
                    // Reached end of items.
                    return false;
                }
            }

            private void ValidateIndex()
            {
                // Validate index is in bounds of items array.
                if (index < 0 || index >= items.Length)
                {
                    throw new System.InvalidOperationException("Enumerator is before or after the collection.");
                }
            }

            public void Reset()
            {
                index = -1;
            }
        }
    }
}
