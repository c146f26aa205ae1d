// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// CallMethodAction, calls the public method MethodName of TargetObject (default: the object the trigger is
// attached to): one taking (sender, event arguments) where their types fit, else one taking no argument.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.UI.Xaml;

namespace Microsoft.Xaml.Interactivity
{
    public sealed class CallMethodAction : DependencyObject, IAction
    {
        public static readonly DependencyProperty MethodNameProperty = DependencyProperty.Register(
            "MethodName", typeof(string), typeof(CallMethodAction), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register(
            "TargetObject", typeof(object), typeof(CallMethodAction), new PropertyMetadata(null));

        public string MethodName
        {
            get => (string)GetValue(MethodNameProperty);
            set => SetValue(MethodNameProperty, value);
        }

        public object TargetObject
        {
            get => GetValue(TargetObjectProperty);
            set => SetValue(TargetObjectProperty, value);
        }

        public object Execute(object sender, object parameter)
        {
            object target = ReadLocalValue(TargetObjectProperty) != DependencyProperty.UnsetValue ? TargetObject : sender;
            if (target == null || string.IsNullOrEmpty(MethodName))
            {
                return false;
            }
            var methods = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == MethodName).ToList();
            var withArgs = methods.FirstOrDefault(m =>
            {
                var p = m.GetParameters();
                return p.Length == 2 && !p[0].ParameterType.IsValueType && !p[1].ParameterType.IsValueType
                    && (parameter == null || p[1].ParameterType.IsInstanceOfType(parameter))
                    && (sender == null || p[0].ParameterType.IsInstanceOfType(sender));
            });
            if (withArgs != null)
            {
                withArgs.Invoke(target, new[] { sender, parameter });
                return true;
            }
            var withoutArgs = methods.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? throw new ArgumentException($"{target.GetType().Name} has no public method {MethodName}() or {MethodName}(sender, args) that fits.");
            withoutArgs.Invoke(target, null);
            return true;
        }
    }
}
