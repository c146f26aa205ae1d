using System;

namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// Desktop Window Manager thumbnails: a live picture of a source window drawn into a
   /// destination window.
   /// </summary>
   public interface IDwmWin32Wrapper
   {
      bool IsEnabled();

      /// <summary>
      /// Returns the thumbnail handle, or -1 when none could be registered.
      /// </summary>
      IntPtr Register(IntPtr destination, IntPtr soutce);

      void UnRegister(IntPtr thumb);

      void Draw(IntPtr thumb, RectItem drawAreaLocationInfo);

      void DrawClm(IntPtr thumb, Rect rcDestination);

      void RegisterSource(bool isRegister, ref IntPtr thumbId, IntPtr targetHwnd, IntPtr sourceHwnd);
   }
}
