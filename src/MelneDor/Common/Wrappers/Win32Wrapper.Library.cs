using System;
using System.Runtime.InteropServices;

namespace MelneDor.Common.Wrappers
{
    /// <summary>
    /// Win32Wrapper's module-loading call (the start loads the client's Win32 resource module with it).
    /// </summary>
    public partial class Win32Wrapper
    {
        /// <summary>
        /// kernel32 LoadLibraryW: loads the module (for example a resource-only DLL) into the process and
        /// returns its handle, or IntPtr.Zero on failure (the error is kept for Marshal.GetLastWin32Error).
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string fileName);
    }
}
