/*
 * Sends messages to one NLog logger shared by all instances. Most methods swallow any exception
 * from logging, so callers do not fail because of it. The WriteException variants have no such
 * guard and put message and stack trace on one error line. Shutdown flushes and closes NLog
 * through LogManager.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using NLog;
using MelneDor.Common.Wrappers.Interfaces;

namespace MelneDor.Common.Wrappers
{
   public class LogWrapper : ILogWrapper
   {
      /// <summary>
      /// GetCurrentClassLogger names the logger after this class, so every entry carries that name.
      /// </summary>
      private static Logger logger = LogManager.GetCurrentClassLogger();
      private readonly string _appVersion;

      public LogWrapper()
      {
         _appVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
      }

      public void Debug(string message)
      {
         try
         {
            logger.Debug(message);
         }
         catch { }
      }

      public void Warn(string message)
      {
         try
         {
            logger.Warn(message);
         }
         catch { }
      }

      public void Error(string message, bool captureCallStack = false)
      {
         try
         {
            if (captureCallStack)
            {
               // A new StackTrace captures the frames at this point, including this method, and is
               // appended after a newline.
               message += $"\n {new StackTrace()}";
            }
            logger.Error(message);
         }
         catch { }
      }

      public void Error(Exception exception)
      {
         try
         {
            logger.Error(exception);
         }
         catch { }
      }

      public void Info(string message)
      {
         try
         {
            logger.Info(message);
         }
         catch { }
      }

      public void Fatal(Exception exception, string message)
      {
         try
         {
            logger.Fatal(exception, message);
         }
         catch { }
      }

      public void WriteException(Exception ex)
      {
         // Without a try block, a null ex or a logging failure throws to the caller here.
         logger.Error("Exception: " + ex.Message + ". Stack Trace: " + ex.StackTrace);
      }

      public void WriteException(string tag, Exception ex)
      {
         logger.Error($"Tag: {tag}. Exception: {ex.Message}. Stack Trace: {ex.StackTrace}");
      }

      public void Shutdown()
      {
         LogManager.Shutdown();
      }
   }
}
