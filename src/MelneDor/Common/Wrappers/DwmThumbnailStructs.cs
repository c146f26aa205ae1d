using System.Runtime.InteropServices;

namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// Native DWM_THUMBNAIL_PROPERTIES (dwmapi.h): dwFlags tells which of the other fields
   /// DwmUpdateThumbnailProperties applies.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   internal struct DWM_THUMBNAIL_PROPERTIES
   {
      public int dwFlags;
      public RECT rcDestination;
      public RECT rcSource;
      public byte opacity;
      public bool fVisible;
      public bool fSourceClientAreaOnly;
   }

   /// <summary>
   /// Native SIZE as filled by DwmQueryThumbnailSourceSize.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   internal struct PSIZE
   {
      public int x;
      public int y;
   }
}
