// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// ChangePropertyAction, sets the property PropertyName of TargetObject (default: the object the trigger is attached
// to) to Value, converted to the property's type where it is given as text.
using System;
using System.Globalization;
using System.Reflection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace Microsoft.Xaml.Interactivity
{
    public sealed class ChangePropertyAction : DependencyObject, IAction
    {
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
            "PropertyName", typeof(PropertyPath), typeof(ChangePropertyAction), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register(
            "TargetObject", typeof(object), typeof(ChangePropertyAction), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ChangePropertyAction), new PropertyMetadata(null));

        public PropertyPath PropertyName
        {
            get => (PropertyPath)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        public object TargetObject
        {
            get => GetValue(TargetObjectProperty);
            set => SetValue(TargetObjectProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public object Execute(object sender, object parameter)
        {
            object target = ReadLocalValue(TargetObjectProperty) != DependencyProperty.UnsetValue ? TargetObject : sender;
            string name = PropertyName?.Path;
            if (target == null || string.IsNullOrEmpty(name))
            {
                return false;
            }
            var property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
                ?? throw new ArgumentException($"{target.GetType().Name} has no public property {name}.");
            if (!property.CanWrite)
            {
                throw new ArgumentException($"{target.GetType().Name}.{name} is read-only.");
            }
            property.SetValue(target, ConvertValue(Value, property.PropertyType));
            return true;
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            string text = value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            if (target == typeof(string))
            {
                return text;
            }
            if (typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            return XamlBindingHelper.ConvertValue(target, value);
        }
    }
}
