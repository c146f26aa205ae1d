/*
 * Registers this class's vtable-entry lookup and runtime-class-name lookup with
 * WinRT.ComWrappersSupport when the module loads, so that later COM wrapper creation can consult
 * them.
 */
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices.Marshalling;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
using Windows.UI.Xaml.Interop;
using Windows.UI.Xaml;
using Windows.Graphics.DirectX;
using Microsoft.Graphics.Canvas.Effects;
using Windows.System;
using Windows.UI.Xaml.Data;
namespace WinRT.VelreVoGenericHelpers
{
    [global::System.Runtime.CompilerServices.SkipLocalsInit]
    internal static partial class GlobalVtableLookup
    {
        /// <summary>
        /// The runtime calls this once, before other code in this module runs, so both lookups are
        /// registered before this module can ask for any wrapper.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            global::WinRT.ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            // This callback supplies class names, while the one above supplies COM interface
            // entries.
            global::WinRT.ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }
    }
}
#pragma warning restore CA2252
