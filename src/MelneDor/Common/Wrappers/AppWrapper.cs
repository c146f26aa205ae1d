/*
 * Implements the application wrapper interface with show, hide and shutdown members whose bodies
 * are empty, so calling any of them has no effect.
 */
using MelneDor.Common.Wrappers.Interfaces;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppNotifications.Builder;
using Microsoft.Windows.AppNotifications;
using Tortenex.CrmDesktop.WinHandles;

namespace MelneDor.Common.Wrappers
{
   public class AppWrapper : IAppWrapper
   {
      public void Show()
      {
         
      }

      public void Hide()
      {
        
      }
      public void Shutdown()
      {
      }

      public void Shutdown(int exitCode)
      {
      }
   }
}
