// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// BehaviorCollection, the value of Interaction.Behaviors; it attaches its behaviors to the element it belongs to,
// and attaches or detaches each one added, replaced or removed later.
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Windows.Foundation.Collections;

namespace Microsoft.Xaml.Interactivity
{
    public sealed class BehaviorCollection : DependencyObjectCollection
    {
        // The items as last seen, so a removed or replaced behavior can still be detached.
        private readonly List<DependencyObject> _items = new List<DependencyObject>();

        public BehaviorCollection()
        {
            VectorChanged += OnVectorChanged;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            if (ReferenceEquals(associatedObject, AssociatedObject))
            {
                return;
            }
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behaviors are already attached to another object.");
            }
            AssociatedObject = associatedObject;
            foreach (var item in this)
            {
                AsBehavior(item).Attach(associatedObject);
            }
        }

        public void Detach()
        {
            foreach (var item in this)
            {
                var behavior = AsBehavior(item);
                if (behavior.AssociatedObject != null)
                {
                    behavior.Detach();
                }
            }
            AssociatedObject = null;
        }

        private void OnVectorChanged(IObservableVector<DependencyObject> sender, IVectorChangedEventArgs e)
        {
            int index = (int)e.Index;
            switch (e.CollectionChange)
            {
                case CollectionChange.Reset:
                    foreach (var old in _items)
                    {
                        DetachIfAttached(old);
                    }
                    _items.Clear();
                    _items.AddRange(this);
                    foreach (var item in _items)
                    {
                        AttachToOwner(item);
                    }
                    break;
                case CollectionChange.ItemInserted:
                    _items.Insert(index, this[index]);
                    AttachToOwner(this[index]);
                    break;
                case CollectionChange.ItemRemoved:
                    DetachIfAttached(_items[index]);
                    _items.RemoveAt(index);
                    break;
                case CollectionChange.ItemChanged:
                    DetachIfAttached(_items[index]);
                    _items[index] = this[index];
                    AttachToOwner(this[index]);
                    break;
            }
        }

        /// <summary>
        /// A behavior already in the collection can be added again here without error, while the
        /// library's BehaviorCollection throws InvalidOperationException when the same behavior is
        /// added twice.
        /// </summary>
        private void AttachToOwner(DependencyObject item)
        {
            var behavior = AsBehavior(item);
            if (AssociatedObject != null)
            {
                behavior.Attach(AssociatedObject);
            }
        }

        private static void DetachIfAttached(DependencyObject item)
        {
            if (item is IBehavior behavior && behavior.AssociatedObject != null)
            {
                behavior.Detach();
            }
        }

        private static IBehavior AsBehavior(DependencyObject item)
        {
            return item as IBehavior ?? throw new InvalidOperationException("Only IBehavior items can be added to a BehaviorCollection.");
        }
    }
}
