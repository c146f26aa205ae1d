/*
 * Sets a UIElement's cursor from outside the element by invoking the ProtectedCursor setter
 * through reflection; that property is protected, and the binding flags include non-public
 * members.
 */
using System.Reflection;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;

namespace Tortenex.CrmDesktop.Views.Features;

public static class UIElementExtensions
{
    /// <summary>
    /// Set the cursor of a UIElement.
    /// </summary>
    public static void ChangeCursor(this UIElement uiElement, InputCursor cursor)
    {
        // Work around
        typeof(UIElement).InvokeMember(
            "ProtectedCursor",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty,
            null,
            uiElement,
            new object[] { cursor });
    }
}
