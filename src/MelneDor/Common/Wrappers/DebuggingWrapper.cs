/*
 * Returns a debug-mode flag that starts false and is set to true only by a DEBUG-conditional
 * method.
 */
using System.Diagnostics;
using System.Windows;
using Application = Microsoft.UI.Xaml.Application;

namespace MelneDor.Common.Wrappers
{
   public class DebuggingWrapper : IDebuggingWrapper
   {
      private bool debugging = false;

      public bool RunningInDebugMode()
      {
         return debugging;
      }
      /// <summary>
      /// Calls to this method are dropped from builds where DEBUG is not defined.
      /// </summary>
      [Conditional("DEBUG")]
      private void WellAreWe()
      {
         debugging = true;
      }
   }
}
