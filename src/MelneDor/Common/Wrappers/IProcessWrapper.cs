using System.Diagnostics;

namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// Starts and looks up operating system processes.
   /// </summary>
   public interface IProcessWrapper
   {
      Process[] GetProcessesByName(string processName);

      ProcessInfoWrapped GetProcessById(int id);

      bool Run(string fileName);

      bool RunWithArgument(string fileName);

      bool Start(ProcessStartInfo startInfo);

      bool RunWithArguments(string fileName, string args);
   }
}
