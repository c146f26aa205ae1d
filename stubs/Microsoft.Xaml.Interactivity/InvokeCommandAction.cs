// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// InvokeCommandAction, executes Command with CommandParameter (when set) or else the trigger's parameter passed
// through InputConverter; returns whether the command ran.
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Microsoft.Xaml.Interactivity
{
    public sealed class InvokeCommandAction : DependencyObject, IAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty InputConverterProperty = DependencyProperty.Register(
            "InputConverter", typeof(IValueConverter), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty InputConverterParameterProperty = DependencyProperty.Register(
            "InputConverterParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty InputConverterLanguageProperty = DependencyProperty.Register(
            "InputConverterLanguage", typeof(string), typeof(InvokeCommandAction), new PropertyMetadata(string.Empty));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IValueConverter InputConverter
        {
            get => (IValueConverter)GetValue(InputConverterProperty);
            set => SetValue(InputConverterProperty, value);
        }

        public object InputConverterParameter
        {
            get => GetValue(InputConverterParameterProperty);
            set => SetValue(InputConverterParameterProperty, value);
        }

        public string InputConverterLanguage
        {
            get => (string)GetValue(InputConverterLanguageProperty);
            set => SetValue(InputConverterLanguageProperty, value);
        }

        public object Execute(object sender, object parameter)
        {
            var command = Command;
            if (command == null)
            {
                return false;
            }
            object commandParameter;
            // The library uses CommandParameter whenever it is not null; this stub uses it
            // whenever it is set locally, so an explicit null is passed instead of the converted
            // parameter.
            if (ReadLocalValue(CommandParameterProperty) != DependencyProperty.UnsetValue)
            {
                commandParameter = CommandParameter;
            }
            else if (InputConverter != null)
            {
                commandParameter = InputConverter.Convert(parameter, typeof(object), InputConverterParameter, InputConverterLanguage);
            }
            else
            {
                commandParameter = parameter;
            }
            if (!command.CanExecute(commandParameter))
            {
                return false;
            }
            command.Execute(commandParameter);
            return true;
        }
    }
}
