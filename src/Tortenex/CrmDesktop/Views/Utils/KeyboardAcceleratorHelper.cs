/*
 * Adds keyboard accelerators to the target's element and routes each accelerator's Invoked event
 * to the target's single handler; Clear undoes both the subscriptions and the collection.
 */
using Windows.System;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Tortenex.CrmDesktop.Views.Utils;

public class KeyboardAcceleratorHelper
{
    private IKeyboardAcceleratorTarget _target;

    public KeyboardAcceleratorHelper(IKeyboardAcceleratorTarget target)
    {
        _target = target;
    }

    /// <summary>
    /// With isScopeOwner set, the accelerator's ScopeOwner is the target element itself, so it
    /// applies only while focus is inside that element.
    /// </summary>
    public void AddKeyboardAccelerator(VirtualKey key, VirtualKeyModifiers keyModifiers = VirtualKeyModifiers.None,
        bool isScopeOwner = false)
    {
        var keyboardAccelerator = new KeyboardAccelerator
        {
            Modifiers = keyModifiers, Key = key
        };

        keyboardAccelerator.Invoked += _target.KeyboardAccelerator_Invoked;
        if (isScopeOwner) keyboardAccelerator.ScopeOwner = _target.KeyboardAcceleratorTarget;
        _target.KeyboardAcceleratorTarget.KeyboardAccelerators.Add(keyboardAccelerator);
    }

    public void Clear()
    {
        // Unsubscribes the target's handler from every accelerator in the collection, including
        // ones this helper did not add, before emptying it.
        foreach (var keyboardAccelerator in _target.KeyboardAcceleratorTarget.KeyboardAccelerators) keyboardAccelerator.Invoked -= _target.KeyboardAccelerator_Invoked;
        _target.KeyboardAcceleratorTarget.KeyboardAccelerators.Clear();
    }
}
