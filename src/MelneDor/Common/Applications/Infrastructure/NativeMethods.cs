/*
 * Splits a command-line string into arguments with the Windows shell's CommandLineToArgvW and
 * copies each one into a managed string. The native array is then released with LocalFree.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace MelneDor.Common.Applications.Infrastructure
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string? cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string? cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                // On success argv points to an array of numArgs pointers to UTF-16 strings, all
                // held in one block that LocalFree releases.
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                var result = new string[numArgs];
                for (int i = 0; i < numArgs; i++)
                {
                    // Each entry is pointer-sized, so entry i sits at byte i times IntPtr size: in
                    // a 64-bit process entry 2 is at byte 16.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg)!;
                }

                return result;
            }
            finally
            {
                // Runs on both success and exception, after all strings have been copied out of
                // the native block.
                _ = _LocalFree(argv);
            }
        }
    }
}
