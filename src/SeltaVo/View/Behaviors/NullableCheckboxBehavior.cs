/*
 * Carries a three-state CheckBox value through the behavior's IsChecked property so it can be
 * bound as an object. Attach binds the CheckBox's own IsChecked two-way to InternalStateProperty
 * set on the CheckBox. Clicks reach InternalStateChanged, which copies the value to IsChecked of
 * the first NullableCheckboxBehavior on that CheckBox. Outside changes to IsChecked go the other
 * way through IsCheckedChanged, which converts the value and writes the CheckBox only when it
 * differs, so the two paths do not echo each other.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.Xaml.Interactivity;
using System.Linq;

namespace SeltaVo.View.Behaviors
{
    /// <summary>
    /// For Sunrise CheckBox, only the following events are fired:
    /// When a checking is clicked eithe through mouse or finger:
    /// 1. Checked
    /// When a checked is clicked to become unchecked:
    /// 1. Unchecked
    /// When a unchecked checkbox is clicked to enter nullable state:
    /// 1. Indeterminate
    /// When a indeterminate checkbox is clicked:
    /// 1. Indeterminate
    /// </summary>
    class NullableCheckboxBehavior : DependencyObject, IBehavior
    {
        #region private
        /// <summary>
        /// Registered on this type but set on the CheckBox itself, so its change callback receives
        /// the CheckBox as d.
        /// </summary>
        public static readonly DependencyProperty InternalStateProperty = DependencyProperty.Register(
            nameof(InternalState),
            typeof(object),
            typeof(NullableCheckboxBehavior),
            new PropertyMetadata(null, InternalStateChanged));

        private object InternalState
        {
            get { return GetValue(InternalStateProperty); }
            set { SetValue(InternalStateProperty, value); }
        }

        /// <summary>
        /// Uses First(), so the CheckBox's behavior collection must hold a
        /// NullableCheckboxBehavior; when it holds several, only the first receives the value.
        /// </summary>
        private static void InternalStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as CheckBox).GetValue(Microsoft.Xaml.Interactivity.Interaction.BehaviorsProperty) as BehaviorCollection)
                .OfType<NullableCheckboxBehavior>().First().IsChecked = (bool?)e.NewValue;
        }
        #endregion

        #region public
        public DependencyObject AssociatedObject { get; set; }

        public object IsChecked
        {
            get { return GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
           nameof(IsChecked),
           typeof(object),
           typeof(NullableCheckboxBehavior),
           new PropertyMetadata(null, IsCheckedChanged));

        private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CheckBox checkBox = (d as NullableCheckboxBehavior).AssociatedObject as CheckBox;

            bool? nullableFlag = null;
            // A boxed bool is used as it is; null stays null and means the indeterminate state.
            if (e.NewValue is bool?)
            {
                nullableFlag = (bool?)e.NewValue;
            }
            else if (e.NewValue != null)
            {
                // e.NewValue is not nullable bool
                if (!bool.TryParse(e.NewValue.ToString(), out bool flag))
                {
                    // Text such as "True" becomes checked, but text that does not parse as a bool,
                    // such as "yes", leaves the CheckBox unchanged.
                    return;
                }
                nullableFlag = flag;
            }

            // Writing only on a real difference keeps the echo through InternalState from
            // repeating.
            if (!checkBox.IsChecked.Equals(nullableFlag))
            {
                checkBox.IsChecked = nullableFlag;
            }
        }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            CheckBox nullableCheckbox = AssociatedObject as CheckBox;
            var binding = new Binding
            {
                Path = new PropertyPath("IsChecked"),
                Mode = BindingMode.TwoWay,
                Source = nullableCheckbox
            };
            nullableCheckbox.SetBinding(InternalStateProperty, binding);
            nullableCheckbox.IsChecked = (bool?)nullableCheckbox.GetValue(InternalStateProperty);
        }

        /// <summary>
        /// Detach leaves the binding and AssociatedObject as they are.
        /// </summary>
        public void Detach() { }
        #endregion
    }
}
