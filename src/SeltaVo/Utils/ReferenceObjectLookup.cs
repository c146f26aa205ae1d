using System;
using System.Collections;
using System.Collections.Generic;

namespace SeltaVo.Utils
{
    // Used in clone references for object manipulation when cloning data to reference child/parent multiple times without creating duplicate objects in clone.
    public class ReferenceObjectLookup : ICollection, IEnumerable, IList
    {
        /// <summary>
        /// The large initial capacity is allocated up front, on every new instance, so that large
        /// clones avoid repeated regrowth.
        /// </summary>
        private List<object> _internalList = new List<object>(100000);
        private object _syncRoot = new object();

        // Index of reference list.
        public object this[int index]
        {
            get
            {
                return _internalList[index];
            }
            set
            {
                _internalList[index] = value;
            }
        }

        // Number of objects in reference list.
        public int Count
        {
            get
            {
                return _internalList.Count;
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

        public object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        public int Add(object value)
        {
            // Add object to reference list. 
            _internalList.Add(value);
            // Returns the position of the new item, as IList requires. Duplicates are allowed.
            return _internalList.Count - 1;
        }

        public void Clear()
        {
            // Clear reference list. 
            _internalList.Clear();
        }

        public bool Contains(object value)
        {
            // Find value containing in list.
            for (int ii = 0; ii < _internalList.Count; ii++)
            {
                // Exact same reference in list.
                if (_internalList[ii] == value)
                {
                    return true;
                }
            }

            return false;
        }

        public void CopyTo(Array array, int index)
        {
            // Copy back to object array.
            object[] objArray = array as object[];
            if (objArray == null)
            {
                // Only object[] targets are accepted; typed arrays such as string[] are rejected
                // here.
                throw new ArgumentException();
            }

            _internalList.CopyTo(objArray, index);
        }

        public IEnumerator GetEnumerator()
        {
            return _internalList.GetEnumerator();
        }

        public int IndexOf(object value)
        {
            // Find object on internal list.
            for (int ii = 0; ii < _internalList.Count; ii++)
            {
                // Exact same reference is in list.
                if (_internalList[ii] == value)
                {
                    return ii;
                }
            }

            return (-1);
        }

        public void Insert(int index, object value)
        {
            // Insert object into the list at desired position.
            _internalList.Insert(index, value);
        }

        public void Remove(object value)
        {
            // Find value in list.
            int removeIndex = IndexOf(value);

            // Remove the object.
            if (removeIndex >= 0)
            {
                RemoveAt(removeIndex);
            }
        }

        public void RemoveAt(int index)
        {
            // Remove from list index element.
            _internalList.RemoveAt(index);
        }
    }
}
