/*
 * Wraps the Desktop Window Manager thumbnail API, which shows a live copy of a source window
 * inside a destination window. Register creates the thumbnail, Draw or DrawClm sets its
 * destination rectangle and makes it visible, and UnRegister releases it. A handle of -1 means no
 * thumbnail is held: Register returns it on failure, and RegisterSource tests for it to decide
 * between registering and releasing, writing the new state back through its ref argument.
 */
using System;
using System.Runtime.InteropServices;
using MelneDor.Common.Wrappers.Interfaces;

namespace MelneDor.Common.Wrappers
{
    public class DwmWin32Wrapper : IDwmWin32Wrapper
    {
        // flags
        static readonly int DWM_TNP_RECTDESTINATION = 0x00000001;
        /// <summary>
        /// Each bit tells DwmUpdateThumbnailProperties to apply one field of the properties struct;
        /// fields whose bit is clear are ignored.
        /// </summary>
        static readonly int DWM_TNP_RECTSOURCE = 0x00000002;
        static readonly int DWM_TNP_OPACITY = 0x00000004;
        static readonly int DWM_TNP_VISIBLE = 0x00000008;
        static readonly int DWM_TNP_SOURCECLIENTAREAONLY = 0x00000010;

        [DllImport("dwmapi.dll", EntryPoint = "DwmRegisterThumbnail")]
        static extern int DwmRegisterThumbnail(IntPtr dest, IntPtr src, out IntPtr thumb);
        [DllImport("dwmapi.dll", EntryPoint = "DwmUnregisterThumbnail")]
        static extern int DwmUnregisterThumbnail(IntPtr thumb);
        [DllImport("dwmapi.dll", EntryPoint = "DwmQueryThumbnailSourceSize")]
        static extern int DwmQueryThumbnailSourceSize(IntPtr thumb, out PSIZE size);
        [DllImport("dwmapi.dll", EntryPoint = "DwmUpdateThumbnailProperties")]
        static extern int DwmUpdateThumbnailProperties(IntPtr hThumb, ref DWM_THUMBNAIL_PROPERTIES props);
        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception and the native out
        /// BOOL becomes the return value.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
        static extern bool DwmIsCompositionEnabled();

        public bool IsEnabled()
        {
              return DwmIsCompositionEnabled();
        }

        public IntPtr Register(IntPtr destination, IntPtr soutce)
        {
            IntPtr ret = IntPtr.Zero;
            // Zero is S_OK; any other HRESULT counts as failure.
            if (DwmRegisterThumbnail(destination, soutce, out ret) == 0)
            {
                return ret;
            }
            return new IntPtr(-1);
        }

        public void UnRegister(IntPtr thumb)
        {
            DwmUnregisterThumbnail(thumb);
        }

        public void Draw(IntPtr thumb, RectItem drawAreaLocationInfo)
        {
            PSIZE size;
            DwmQueryThumbnailSourceSize(thumb, out size);
            DWM_THUMBNAIL_PROPERTIES props = new DWM_THUMBNAIL_PROPERTIES();
            // The client-area bit is set with the field false, so the whole source window, frame
            // included, is drawn; DrawClm sets it true to show only the client area.
            props.dwFlags = DWM_TNP_VISIBLE | DWM_TNP_RECTDESTINATION | DWM_TNP_SOURCECLIENTAREAONLY;
            props.fVisible = true;
            props.opacity = 100;
            props.fSourceClientAreaOnly = false;
            // Each double is rounded separately with banker's rounding before the sum, so X 10.5
            // and Width 200.5 give Left 10 and Right 210.
            props.rcDestination = new RECT(Convert.ToInt32(drawAreaLocationInfo.X),
                       Convert.ToInt32(drawAreaLocationInfo.Y),
                       Convert.ToInt32(drawAreaLocationInfo.X) + Convert.ToInt32(drawAreaLocationInfo.Width),
                       Convert.ToInt32(drawAreaLocationInfo.Y) + Convert.ToInt32(drawAreaLocationInfo.Height));
            // Clamping to the source size keeps DWM from stretching a smaller window to fill the
            // area: a 300-pixel-wide source in a 500-wide area at Left 10 gets Right 310.
            if (size.x < drawAreaLocationInfo.Width)
            {
                props.rcDestination.Right = props.rcDestination.Left + size.x;
            }
            if (size.y < drawAreaLocationInfo.Height)
            {
                props.rcDestination.Bottom = props.rcDestination.Top + size.y;
            }
 
            DwmUpdateThumbnailProperties(thumb, ref props);
        }

        public void DrawClm(IntPtr thumb, Rect rcDestination)
        {
            var props = new DWM_THUMBNAIL_PROPERTIES();
            props.dwFlags = DWM_TNP_VISIBLE | DWM_TNP_RECTDESTINATION | DWM_TNP_SOURCECLIENTAREAONLY;
            props.fVisible = true;
            props.opacity = 100;
            props.fSourceClientAreaOnly = true;
            // The int casts truncate toward zero, so 10.7 becomes 10, and the size is not clamped
            // as in Draw.
            props.rcDestination = new RECT((int)rcDestination.Left, (int)rcDestination.Top, (int)rcDestination.Right, (int)rcDestination.Bottom);
            DwmUpdateThumbnailProperties(thumb, ref props);
        }

        public void RegisterSource(bool isRegister, ref IntPtr thumbId, IntPtr targetHwnd, IntPtr sourceHwnd)
        {
            if (isRegister)
            {
                // Registering only when no thumbnail is held and a destination exists keeps
                // repeated calls from creating a second thumbnail.
                if (thumbId == new IntPtr(-1) && targetHwnd != IntPtr.Zero)
                {
                    thumbId = Register(targetHwnd, sourceHwnd);
                }
            }
            else
            {
                // Resetting to -1 after release lets a later register call go through.
                if (thumbId != new IntPtr(-1))
                {
                    UnRegister(thumbId);
                    thumbId = new IntPtr(-1);
                }
            }
        }
    }

    /// <summary>
    /// Sequential layout of four ints in this order matches the Win32 RECT the DWM calls expect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;        // x position of upper-left corner
        public int Top;         // y position of upper-left corner
        public int Right;       // x position of lower-right corner
        public int Bottom;      // y position of lower-right corner

        internal RECT(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
    }
}
