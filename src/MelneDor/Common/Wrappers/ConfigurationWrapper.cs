/*
 * Exposes two settings from the appSettings section through ConfigurationManager, returning the
 * raw strings; the constructor rejects a null logger with ArgumentNullException.
 */
using System;
using System.Configuration;
using MelneDor.Common.Wrappers.Interfaces;


namespace MelneDor.Common.Wrappers
{
   public class ConfigurationWrapper : IConfigurationWrapper
   {

      private readonly ILogWrapper _Logger;

      private const string ENABLEZOOMLOGGING = "EnableZoomLogging";
      private const string ENABLEZOOMDUMP = "EnableZoomDump";

      /// <summary>
      /// Both properties look the key up on every access, and a missing key yields null rather than
      /// an exception.
      /// </summary>
      public string EnableZoomLogging => ConfigurationManager.AppSettings[ENABLEZOOMLOGGING];
      public string EnableZoomDump => ConfigurationManager.AppSettings[ENABLEZOOMDUMP];


      public ConfigurationWrapper(ILogWrapper logger)
      {
         if (logger == null)
         {
            throw new ArgumentNullException("logger");
         }

         _Logger = logger;
      }

   }
}
