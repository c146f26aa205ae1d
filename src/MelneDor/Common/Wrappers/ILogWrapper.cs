using System;

namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// The application log: LogWrapper writes it through NLog.
   /// </summary>
   public interface ILogWrapper
   {
      void Debug(string message);

      void Warn(string message);

      /// <summary>
      /// Error and WriteException each come in two overloads: one takes the exception alone, the
      /// other adds a message or tag.
      /// </summary>
      void Error(string message, bool captureCallStack = false);

      void Error(Exception exception);

      void Info(string message);

      void Fatal(Exception exception, string message);

      void WriteException(Exception ex);

      void WriteException(string tag, Exception ex);

      void Shutdown();
   }
}
