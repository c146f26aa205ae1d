using System.Runtime.InteropServices;
using System.Text;

namespace MelneDor.Common.Wrappers
{
    /// <summary>
    /// Win32 calls the program makes directly. Partial: each piece holds the calls of one area.
    /// </summary>
    public partial class Win32Wrapper
    {
        /// <summary>
        /// kernel32 GetShortPathNameW: writes the 8.3 form of an existing path into shortPath and returns
        /// its length, or 0 on failure (the error is kept for Marshal.GetLastWin32Error).
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetShortPathNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetShortPathName(string longPath, StringBuilder shortPath, uint bufferLength);
    }
}
