// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served): Behavior and
// Behavior<T>, the base of behaviors that hook OnAttached/OnDetaching.
using System;
using Microsoft.UI.Xaml;

namespace Microsoft.Xaml.Interactivity
{
    public abstract class Behavior : DependencyObject, IBehavior
    {
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>The type the behavior can be attached to.</summary>
        protected virtual Type AssociatedType => typeof(DependencyObject);

        public void Attach(DependencyObject associatedObject)
        {
            if (ReferenceEquals(associatedObject, AssociatedObject))
            {
                return;
            }
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another object.");
            }
            if (associatedObject != null && !AssociatedType.IsInstanceOfType(associatedObject))
            {
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {AssociatedType.Name}.");
            }
            AssociatedObject = associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>Called after the behavior is attached; AssociatedObject is set.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the behavior is detached; AssociatedObject is still set.</summary>
        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;

        protected override Type AssociatedType => typeof(T);
    }
}
