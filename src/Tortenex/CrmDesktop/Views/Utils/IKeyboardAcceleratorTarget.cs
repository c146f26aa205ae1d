using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Tortenex.CrmDesktop.Views.Utils;

/// <summary>
/// A view that <see cref="KeyboardAcceleratorHelper"/> puts keyboard accelerators on: the element that holds them and
/// the one handler that every invocation goes to.
/// </summary>
public interface IKeyboardAcceleratorTarget
{
    UIElement KeyboardAcceleratorTarget { get; }

    void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args);
}
