namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// Log calls made in a form ILogWrapper does not declare.
   /// </summary>
   public static class LogWrapperExtensions
   {
      /// <summary>
      /// An error whose text is debugging detail (a raw server reply, say): with isDebugMode it is
      /// written at debug level, otherwise as an error.
      /// </summary>
      public static void Error(this ILogWrapper logWrapper, string message, bool isDebugMode)
      {
         if (isDebugMode)
         {
            logWrapper.Debug(message);
         }
         else
         {
            logWrapper.Error(message, false);
         }
      }
   }
}
