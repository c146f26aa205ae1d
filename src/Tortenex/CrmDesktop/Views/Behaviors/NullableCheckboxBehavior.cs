using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.Xaml.Interactivity;
using System.ComponentModel.Design;
using System.Linq;
using System;
using Microsoft.UI.Xaml.Input;
using WinRT;
using WinRT.Interop;

namespace Tortenex.CrmDesktop.Views.Behaviors
{
    /// <summary>
    /// Provides a behavior for a nullable checkbox
    /// </summary>
    public class NullableCheckboxBehavior : DependencyObject, IBehavior
    {
        /// <summary>
        /// Dependency property for the internal state of the checkbox
        /// </summary>
        public static readonly DependencyProperty InternalStateProperty = DependencyProperty.Register(
            "InternalState", typeof(object), typeof(NullableCheckboxBehavior),
            new PropertyMetadata(null, InternalStateChanged));

        /// <summary>
        /// Dependency property for determining the checked state
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(object), typeof(NullableCheckboxBehavior),
            new PropertyMetadata(null, IsCheckedChanged));

        /// <summary>
        /// Gets or sets the object that the behavior is attacked to
        /// </summary>
        public DependencyObject AssociatedObject { get; set; }

        /// <summary>
        /// Binds the behavior's private InternalState two-way to the checkbox's own IsChecked, so
        /// user clicks flow into IsChecked through InternalStateChanged. The initial push copies
        /// InternalState, which is null before any change, leaving the checkbox unset.
        /// </summary>
        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            var checkbox = AssociatedObject as CheckBox;
            var binding = new Binding { Path = new PropertyPath("IsChecked"), Mode = BindingMode.TwoWay, Source = checkbox };
            checkbox.SetBinding(InternalStateProperty, binding);
            checkbox.IsChecked = (bool?)InternalState;
        }

        public void Detach()
        {
        }

        /// <summary>
        /// Gets or sets the internal value of the behavior
        /// </summary>
        private object InternalState
        {
            get { return GetValue(InternalStateProperty); }
            set { SetValue(InternalStateProperty, value); }
        }

        /// <summary>
        /// Invoked when the internal state changes
        /// </summary>
        private static void InternalStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var checkbox = d as CheckBox;
            // The behavior is found through the checkbox's Behaviors collection because this
            // callback receives the checkbox, not the behavior. Only the first
            // NullableCheckboxBehavior attached is updated.
            var behaviorModel = checkbox.GetValue(Interaction.BehaviorsProperty) as BehaviorCollection;
            var behavior = behaviorModel.OfType<NullableCheckboxBehavior>().First();
            // Feeding the click into IsChecked re-enters IsCheckedChanged, which then sees an
            // equal value and skips writing back, ending the loop.
            behavior.IsChecked = (bool?)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the current value of the checkbox
        /// </summary>
        public object IsChecked
        {
            get { return GetValue(IsCheckedProperty); }
            set { this.SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Invoked when the checked state of the checkbox changes
        /// </summary>
        private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as NullableCheckboxBehavior;
            var checkbox = behavior.AssociatedObject as CheckBox;
            bool? newValue = null;
            // Accepts a bool or null directly, and any other value whose text parses as
            // true/false, for example "True" or "false".
            if (e.NewValue is bool?)
            {
                newValue = (bool?)e.NewValue;
            }
            else if (e.NewValue is not null)
            {
                if (bool.TryParse(e.NewValue.ToString(), out var isChecked))
                {
                    newValue = isChecked;
                }
                else
                {
                    // Text that is not true/false leaves the checkbox unchanged rather than
                    // clearing it.
                    return;
                }
            }

            // Skipping an equal value avoids a redundant set that would fire the binding again.
            if (!checkbox.IsChecked.Equals(newValue))
            {
                checkbox.IsChecked = newValue;
            }
        }
    }
}
