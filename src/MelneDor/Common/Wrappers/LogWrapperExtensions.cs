using System;

namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// What kind of information a log entry carries.
   /// </summary>
   public enum LoggingClassification
   {
      SystemInformation,
      UiInformation
   }

   /// <summary>
   /// The feature area a log entry belongs to.
   /// </summary>
   public enum LoggingGroup
   {
      General,
      Ai,
      AiScoring,
      ClmPlayer
   }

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

      /// <summary>
      /// A classified error: the group and classification lead the message, so the entries of one
      /// area can be found in the log.
      /// </summary>
      public static void LogError(this ILogWrapper logWrapper, Exception exception, string message,
         LoggingClassification classification, LoggingGroup group = LoggingGroup.General)
      {
         logWrapper.Error($"[{group}/{classification}] {message}: {exception}");
      }

      public static void LogInformation(this ILogWrapper logWrapper, string message,
         LoggingClassification classification, LoggingGroup group = LoggingGroup.General)
      {
         logWrapper.Info($"[{group}/{classification}] {message}");
      }
   }
}
