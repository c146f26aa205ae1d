/*
 * Forwards the primary screen name request to Display.FindPrimaryScreenName and returns its result
 * unchanged.
 */
using DisplayFunctions;
using MelneDor.Common.Wrappers.Interfaces;

namespace MelneDor.Common.Wrappers
{
   public class ScreenWrapper: IScreenWrapper
   {
      public string FindPrimaryScreenName()
      {
         return Display.FindPrimaryScreenName();
      }
   }
}
