// Stand-in for WinUIEx.Messaging (package WinUIEx, not served): WindowMessageMonitor, which subclasses a
// window (comctl32 SetWindowSubclass) and raises WindowMessageReceived for each message it gets, and
// WindowMessageEventArgs / Message that carry it.
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;

namespace WinUIEx.Messaging
{
    public struct Message
    {
        internal Message(nint hwnd, uint messageId, nuint wParam, nint lParam)
        {
            Hwnd = hwnd;
            MessageId = messageId;
            WParam = wParam;
            LParam = lParam;
        }

        public nint Hwnd { get; }

        public uint MessageId { get; }

        public nuint WParam { get; }

        public nint LParam { get; }

        public override string ToString() => $"Message {MessageId:X4} (WParam {WParam}, LParam {LParam})";
    }

    public sealed class WindowMessageEventArgs : EventArgs
    {
        internal WindowMessageEventArgs(nint hwnd, uint messageId, nuint wParam, nint lParam)
        {
            Message = new Message(hwnd, messageId, wParam, lParam);
        }

        public Message Message { get; }

        /// <summary>Set to true to stop the message from going on to the window's own procedure; Result is returned instead.</summary>
        public bool Handled { get; set; }

        public nint Result { get; set; }
    }

    public sealed class WindowMessageMonitor : IDisposable
    {
        private readonly nint _hwnd;
        private readonly object _lock = new();
        private SUBCLASSPROC _callback;
        private GCHandle _selfHandle;
        private EventHandler<WindowMessageEventArgs> _windowMessageReceived;

        public WindowMessageMonitor(Window window)
            : this(WinRT.Interop.WindowNative.GetWindowHandle(window))
        {
        }

        public WindowMessageMonitor(nint hwnd)
        {
            _hwnd = hwnd;
        }

        ~WindowMessageMonitor()
        {
            Dispose(false);
        }

        /// <summary>Raised for every message the window receives, while at least one handler is attached.</summary>
        public event EventHandler<WindowMessageEventArgs> WindowMessageReceived
        {
            add
            {
                lock (_lock)
                {
                    if (_windowMessageReceived is null)
                    {
                        Subclass();
                    }

                    _windowMessageReceived += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    _windowMessageReceived -= value;
                    if (_windowMessageReceived is null)
                    {
                        RemoveSubclass();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            lock (_lock)
            {
                _windowMessageReceived = null;
                RemoveSubclass();
            }
        }

        private nint OnWindowMessage(nint hWnd, uint uMsg, nuint wParam, nint lParam, nuint uIdSubclass, nint dwRefData)
        {
            EventHandler<WindowMessageEventArgs> handler = _windowMessageReceived;
            if (handler is not null)
            {
                var args = new WindowMessageEventArgs(hWnd, uMsg, wParam, lParam);
                handler.Invoke(this, args);
                if (args.Handled)
                {
                    return args.Result;
                }
            }

            return DefSubclassProc(hWnd, uMsg, wParam, lParam);
        }

        private void Subclass()
        {
            if (_callback is not null)
            {
                return;
            }

            _callback = OnWindowMessage;
            _selfHandle = GCHandle.Alloc(this);
            if (!SetWindowSubclass(_hwnd, _callback, 101, GCHandle.ToIntPtr(_selfHandle)))
            {
                _selfHandle.Free();
                _callback = null;
                throw new InvalidOperationException("Failed to set the window subclass.");
            }
        }

        private void RemoveSubclass()
        {
            if (_callback is null)
            {
                return;
            }

            RemoveWindowSubclass(_hwnd, _callback, 101);
            if (_selfHandle.IsAllocated)
            {
                _selfHandle.Free();
            }

            _callback = null;
        }

        private delegate nint SUBCLASSPROC(nint hWnd, uint uMsg, nuint wParam, nint lParam, nuint uIdSubclass, nint dwRefData);

        [DllImport("comctl32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowSubclass(nint hWnd, SUBCLASSPROC pfnSubclass, nuint uIdSubclass, nint dwRefData);

        [DllImport("comctl32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RemoveWindowSubclass(nint hWnd, SUBCLASSPROC pfnSubclass, nuint uIdSubclass);

        [DllImport("comctl32.dll")]
        private static extern nint DefSubclassProc(nint hWnd, uint uMsg, nuint wParam, nint lParam);
    }
}
