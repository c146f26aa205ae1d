/*
 * Lets native Windows Runtime callers use managed collections and one delegate through static
 * entry points, one class per interface instantiation. Each Do_Abi_ method is callable only from
 * native code with the stdcall convention. It zeroes its out-pointers, passes thisPtr and the
 * converted arguments to the matching ABI helper, converts the managed result back to native form,
 * and returns 0 on success or an HRESULT built from a caught exception. Each class's Initialized
 * flag holds the value Init() returned during the type's static initialization.
 */
namespace WinRT.VelreVoGenericHelpers
{
    internal static partial class IEnumerator_System_Collections_IEnumerable
    {
        /// <summary>
        /// Reading this property touches _initialized, so the static initializer, and therefore
        /// Init(), has run before the flag is returned.
        /// </summary>
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        /// <summary>
        /// UnmanagedCallersOnly stops managed code from calling this directly; native code reaches
        /// it through a function pointer. An exception escaping it would end the process, so the
        /// body catches every exception and reports it as an HRESULT instead.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            // Holds the managed bool. The native slot is written as a byte, 1 for true and 0 for
            // false, because the ABI boolean is one byte wide.
            bool ____return_value__ = default;
            *__return_value__ = default;
            // The out slot was zeroed first, so if the helper throws, the native caller reads
            // false next to the failing HRESULT.
            try
            {
                // thisPtr identifies the native object whose managed enumerator the helper
                // advances; the result says whether an element is now current.
                ____return_value__ = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = (byte)(____return_value__ ? 1 : 0);
            }
            catch (global::System.Exception __exception__)
            {
                // Records the exception as error information first, then turns it into the HRESULT
                // that becomes the return value, so nothing propagates into the native frame.
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            // 0 is S_OK, the COM success code.
            return 0;
        }
        /// <summary>
        /// Fills a caller-supplied native buffer of __itemsSize interface pointers from the
        /// enumerator and returns through __return_value__ how many items were written.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            // Stays 0 unless the helper completes, so a failure reports zero items written.
            uint ____return_value__ = default;
            *__return_value__ = default;
            // Builds a managed array the length of the caller's buffer, so the helper can fill it
            // in managed form.
            global::System.Collections.IEnumerable[] __items = global::WinRT.MarshalInterface<global::System.Collections.IEnumerable>.FromAbiArray((__itemsSize, items));

            try
            {
                // __items is passed by ref, so the helper may hand back a different array. The
                // copy below uses whichever array it ends with.
                ____return_value__ = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_GetMany_3(thisPtr, ref __items);
                // Without this copy the native buffer would never see the items. The count is
                // written only after the copy succeeds.
                global::WinRT.MarshalInterface<global::System.Collections.IEnumerable>.CopyManagedArray(__items, items);
                *__return_value__ = ____return_value__;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        /// <summary>
        /// Returns the enumerator's current element as a native interface pointer.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(global::System.IntPtr thisPtr, global::System.IntPtr* __return_value__)
        {
            // Keeps the managed element so it can be converted separately. A throw in either the
            // fetch or the conversion leaves the out pointer at its zeroed default.
            global::System.Collections.IEnumerable ____return_value__ = default;
            *__return_value__ = default;
            try
            {
                // The element is fetched as a managed IEnumerable and converted with FromManaged
                // into the pointer handed back to the caller.
                ____return_value__ = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_get_Current_0(thisPtr);
                *__return_value__ = global::WinRT.MarshalInterface<global::System.Collections.IEnumerable>.FromManaged(____return_value__);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        /// <summary>
        /// Reports whether the enumerator is positioned on an element, using the same one-byte
        /// boolean encoding as MoveNext.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            bool ____return_value__ = default;
            *__return_value__ = default;
            try
            {
                // The helper's answer is converted to 1 or 0 only after it returns normally.
                ____return_value__ = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = (byte)(____return_value__ ? 1 : 0);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }
    internal static partial class MapChangedEventHandler_string_object
    {
        /// <summary>
        /// Same pattern as the enumerator class: the first read of Initialized guarantees Init()
        /// has already run.
        /// </summary>
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        /// <summary>
        /// Invokes a managed map-changed handler on behalf of native code. There is no out
        /// parameter, so nothing needs zeroing and the HRESULT is the only result.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_Invoke(global::System.IntPtr thisPtr, global::System.IntPtr sender, global::System.IntPtr @event)
        {
            try
            {
                // Both native pointers are converted before the call: sender into an
                // IObservableMap<string, object> and @event into IMapChangedEventArgs<string>. The
                // helper then runs the handler that thisPtr refers to.
                global::ABI.Windows.Foundation.Collections.MapChangedEventHandlerMethods<string, global::System.IntPtr, object, global::System.IntPtr>.Abi_Invoke(thisPtr, global::WinRT.MarshalInterface<global::Windows.Foundation.Collections.IObservableMap<string, object>>.FromAbi(sender), global::WinRT.MarshalInterface<global::Windows.Foundation.Collections.IMapChangedEventArgs<string>>.FromAbi(@event));
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            // The handler returned without throwing, so the native caller gets S_OK.
            return 0;
        }
    }
    internal static partial class IEnumerable_System_ComponentModel_INotifyPropertyChanged
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        /// <summary>
        /// Starts an iteration: the helper produces a managed
        /// IEnumerator&lt;INotifyPropertyChanged&gt; for the collection behind thisPtr, and the
        /// caller receives it as a native pointer.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_First_0(global::System.IntPtr thisPtr, global::System.IntPtr* __return_value__)
        {
            *__return_value__ = default;
            // The fetch and the conversion share one expression with no local, so a throw at
            // either step leaves the zeroed slot untouched.
            try
            {
                *__return_value__ = global::WinRT.MarshalInterface<global::System.Collections.Generic.IEnumerator<global::System.ComponentModel.INotifyPropertyChanged>>.FromManaged(global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.Abi_First_0(thisPtr));
            }
            catch (global::System.Exception __exception__)
            {
                // Any failure from the helper or the conversion comes back as an error HRESULT
                // instead of an exception.
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }
    internal static partial class IEnumerable_System_Collections_Generic_KeyValuePair_string__string_
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        /// <summary>
        /// Same entry point for a collection of string-to-string pairs. The caller receives a
        /// native pointer to an IEnumerator&lt;KeyValuePair&lt;string, string&gt;&gt;.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_First_0(global::System.IntPtr thisPtr, global::System.IntPtr* __return_value__)
        {
            *__return_value__ = default;
            // As in the INotifyPropertyChanged version, the pointer is written only once the
            // helper and FromManaged have both succeeded.
            try
            {
                *__return_value__ = global::WinRT.MarshalInterface<global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, string>>>.FromManaged(global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<string, string>>.Abi_First_0(thisPtr));
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }
    internal static partial class IReadOnlyList_Microsoft_UI_Composition_IAnimationObject
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        /// <summary>
        /// Returns the element at index as a native interface pointer. Any exception the helper
        /// raises for that index becomes the returned HRESULT, with the slot left zeroed.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(global::System.IntPtr thisPtr, uint index, global::System.IntPtr* __return_value__)
        {
            global::Microsoft.UI.Composition.IAnimationObject ____return_value__ = default;
            *__return_value__ = default;
            try
            {
                // IAnimationObject is an interface, so results go through
                // MarshalInterface<IAnimationObject> in both directions.
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = global::WinRT.MarshalInterface<global::Microsoft.UI.Composition.IAnimationObject>.FromManaged(____return_value__);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        /// <summary>
        /// Searches the list for value and reports two results: whether it was found, and its
        /// position in *index.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(global::System.IntPtr thisPtr, global::System.IntPtr value, uint* index, byte* __return_value__)
        {
            // Both out slots are zeroed before any work, so a failure reports not-found at
            // position 0.
            bool ____return_value__ = default;
            *index = default;
            *__return_value__ = default;
            // The helper writes into this local, which is copied to *index only after the call
            // returns. Native memory is touched only on success.
            uint __index = default;
            try
            {
                // value arrives as a native pointer and is converted to a managed IAnimationObject
                // before the comparison runs.
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.Abi_IndexOf_2(thisPtr, global::WinRT.MarshalInterface<global::Microsoft.UI.Composition.IAnimationObject>.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = (byte)(____return_value__ ? 1 : 0);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        /// <summary>
        /// Like the enumerator's GetMany, but reads from the list starting at startIndex. Under the
        /// Windows Runtime GetMany contract, a 5-slot buffer with startIndex 2 over a 4-item list
        /// receives items 2 and 3, and 2 is returned.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, uint startIndex, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint ____return_value__ = default;
            *__return_value__ = default;
            // The caller's buffer is mirrored as a managed array of __itemsSize entries before the
            // helper fills it.
            global::Microsoft.UI.Composition.IAnimationObject[] __items = global::WinRT.MarshalInterface<global::Microsoft.UI.Composition.IAnimationObject>.FromAbiArray((__itemsSize, items));

            try
            {
                // startIndex is passed through unchanged; any range handling belongs to the
                // helper.
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                // Copies the filled managed array into the native buffer before the count is
                // published.
                global::WinRT.MarshalInterface<global::Microsoft.UI.Composition.IAnimationObject>.CopyManagedArray(__items, items);
                *__return_value__ = ____return_value__;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        /// <summary>
        /// Returns the list's element count as an unsigned 32-bit value.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(global::System.IntPtr thisPtr, uint* __return_value__)
        {
            uint ____return_value__ = default;
            *__return_value__ = default;
            try
            {
                // The count goes straight to the caller with no conversion, since uint is the same
                // on both sides.
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.Abi_get_Size_1(thisPtr);
                *__return_value__ = ____return_value__;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }
    internal static partial class IReadOnlyList_Microsoft_UI_Xaml_UIElement
    {
        /// <summary>
        /// Same layout as the IAnimationObject list, but for UIElement elements.
        /// </summary>
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(global::System.IntPtr thisPtr, uint index, global::System.IntPtr* __return_value__)
        {
            // UIElement is a runtime class rather than an interface, so conversions here use the
            // ABI.Microsoft.UI.Xaml.UIElement marshaler instead of MarshalInterface.
            global::Microsoft.UI.Xaml.UIElement ____return_value__ = default;
            *__return_value__ = default;
            try
            {
                // The element at index is converted to a native pointer with the class's own
                // FromManaged.
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = global::ABI.Microsoft.UI.Xaml.UIElement.FromManaged(____return_value__);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(global::System.IntPtr thisPtr, global::System.IntPtr value, uint* index, byte* __return_value__)
        {
            bool ____return_value__ = default;
            *index = default;
            *__return_value__ = default;
            uint __index = default;
            try
            {
                // value is converted with the class marshaler's FromAbi. The found flag and index
                // are published only after the search returns.
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.Abi_IndexOf_2(thisPtr, global::ABI.Microsoft.UI.Xaml.UIElement.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = (byte)(____return_value__ ? 1 : 0);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        /// <summary>
        /// Fills the native buffer from the list starting at startIndex and reports how many
        /// elements were written.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, uint startIndex, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint ____return_value__ = default;
            *__return_value__ = default;
            // The native buffer is read into a managed UIElement array through the class
            // marshaler.
            global::Microsoft.UI.Xaml.UIElement[] __items = global::ABI.Microsoft.UI.Xaml.UIElement.FromAbiArray((__itemsSize, items));

            try
            {
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                // Copy-back goes through the generic Marshaler<UIElement> rather than
                // MarshalInterface, matching the class-type marshaling used above.
                Marshaler<global::Microsoft.UI.Xaml.UIElement>.CopyManagedArray(__items, items);
                *__return_value__ = ____return_value__;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(global::System.IntPtr thisPtr, uint* __return_value__)
        {
            uint ____return_value__ = default;
            *__return_value__ = default;
            try
            {
                // Reads the UIElement list's size. A throw leaves the zeroed count and returns the
                // exception's HRESULT.
                ____return_value__ = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.Abi_get_Size_1(thisPtr);
                *__return_value__ = ____return_value__;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            // Success is signalled by S_OK, and the size is already in *__return_value__.
            return 0;
        }
    }
}
