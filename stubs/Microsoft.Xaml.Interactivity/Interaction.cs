// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served): Interaction,
// the Behaviors attached property (its collection is attached to the element it is set on) and ExecuteActions.
using System.Collections.Generic;
using Microsoft.UI.Xaml;

namespace Microsoft.Xaml.Interactivity
{
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "Behaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>The element's behaviors; an empty collection is created and set on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        public static void SetBehaviors(DependencyObject obj, BehaviorCollection value)
        {
            obj.SetValue(BehaviorsProperty, value);
        }

        /// <summary>Runs each action in order and returns what each one returned.</summary>
        public static IEnumerable<object> ExecuteActions(object sender, ActionCollection actions, object parameter)
        {
            var results = new List<object>();
            if (actions == null)
            {
                return results;
            }
            foreach (var item in actions)
            {
                if (item is IAction action)
                {
                    results.Add(action.Execute(sender, parameter));
                }
            }
            return results;
        }

        private static void OnBehaviorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var oldBehaviors = args.OldValue as BehaviorCollection;
            var newBehaviors = args.NewValue as BehaviorCollection;
            if (ReferenceEquals(oldBehaviors, newBehaviors))
            {
                return;
            }
            if (oldBehaviors?.AssociatedObject != null)
            {
                oldBehaviors.Detach();
            }
            newBehaviors?.Attach(sender);
        }
    }
}
