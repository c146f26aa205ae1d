namespace MelneDor.Common.Wrappers.Interfaces
{
   public interface IClipboardWrapper
   {
      /// <summary>
      /// Puts the text on the clipboard (on the UI thread).
      /// </summary>
      void SetText(string text);
   }
}
