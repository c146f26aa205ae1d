// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// DataTriggerBehavior, runs its actions whenever Binding, ComparisonCondition or Value change and Binding compared
// with Value (by ComparisonCondition) holds.
using System;
using System.Globalization;
using Microsoft.UI.Xaml;

namespace Microsoft.Xaml.Interactivity
{
    public sealed class DataTriggerBehavior : Trigger
    {
        public static readonly DependencyProperty BindingProperty = DependencyProperty.Register(
            "Binding", typeof(object), typeof(DataTriggerBehavior), new PropertyMetadata(null, OnValueChanged));

        public static readonly DependencyProperty ComparisonConditionProperty = DependencyProperty.Register(
            "ComparisonCondition", typeof(ComparisonConditionType), typeof(DataTriggerBehavior), new PropertyMetadata(ComparisonConditionType.Equal, OnValueChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(DataTriggerBehavior), new PropertyMetadata(null, OnValueChanged));

        public object Binding
        {
            get => GetValue(BindingProperty);
            set => SetValue(BindingProperty, value);
        }

        public ComparisonConditionType ComparisonCondition
        {
            get => (ComparisonConditionType)GetValue(ComparisonConditionProperty);
            set => SetValue(ComparisonConditionProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttached()
        {
            Evaluate(new object());
        }

        private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ((DataTriggerBehavior)dependencyObject).Evaluate(args);
        }

        /// <summary>
        /// Unlike the library's DataTriggerBehavior, this stub does not refresh the data bindings
        /// on its actions before comparing and running them, so an action's bound values can be
        /// stale when it runs.
        /// </summary>
        private void Evaluate(object args)
        {
            if (AssociatedObject == null)
            {
                return;
            }
            if (Compare(Binding, ComparisonCondition, Value))
            {
                Interaction.ExecuteActions(AssociatedObject, Actions, args);
            }
        }

        /// <summary>Compares left with right: right is first converted to left's type (an enum by name); values that
        /// are not IComparable can only be Equal or NotEqual.</summary>
        internal static bool Compare(object left, ComparisonConditionType condition, object right)
        {
            if (left != null && right != null && left.GetType() != right.GetType())
            {
                right = ConvertTo(right, left.GetType()) ?? right;
            }
            if (left is IComparable comparable && right != null && left.GetType() == right.GetType())
            {
                int result = comparable.CompareTo(right);
                switch (condition)
                {
                    case ComparisonConditionType.Equal: return result == 0;
                    case ComparisonConditionType.NotEqual: return result != 0;
                    case ComparisonConditionType.LessThan: return result < 0;
                    case ComparisonConditionType.LessThanOrEqual: return result <= 0;
                    case ComparisonConditionType.GreaterThan: return result > 0;
                    case ComparisonConditionType.GreaterThanOrEqual: return result >= 0;
                }
            }
            switch (condition)
            {
                case ComparisonConditionType.Equal: return Equals(left, right);
                case ComparisonConditionType.NotEqual: return !Equals(left, right);
                default:
                    throw new ArgumentException($"{condition} needs operands that can be ordered; got {left?.GetType().Name ?? "null"} and {right?.GetType().Name ?? "null"}.");
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            try
            {
                if (type.IsEnum)
                {
                    return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
                }
                return value is IConvertible ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture) : null;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
            {
                return null;
            }
        }
    }
}
