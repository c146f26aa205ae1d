/*
 * Starts and looks up processes through System.Diagnostics.Process. Each Run variant builds a
 * ProcessStartInfo with shell execution on and passes it to Start. GetProcessById copies id, name
 * and start time into a plain object.
 */
using System;
using System.Diagnostics;

namespace MelneDor.Common.Wrappers
{
   public class ProcessWrapper : IProcessWrapper
   {
      public Process[] GetProcessesByName(string processName)
      {
         // An empty array comes back when no process has that name.
         return Process.GetProcessesByName(processName);
      }

      public ProcessInfoWrapped GetProcessById(int id)
      {
         return ProcessInfoWrapped.Wrap(Process.GetProcessById(id));
      }

      public bool Run(string fileName)
      {
         // Shell execution lets FileName be a document or URL opened by its associated program,
         // not only an executable.
         return Start(new ProcessStartInfo() { FileName = fileName, UseShellExecute = true });
      }

      public bool RunWithArgument(string fileName)
      {
          return Start(new ProcessStartInfo() { FileName = fileName, UseShellExecute = true });
      }

      public bool Start(ProcessStartInfo startInfo)
      {
         var p = new Process() { StartInfo = startInfo };
         // Start returns false when no new process is started, for example when the shell reuses
         // an existing one.
         return p.Start();
      }

      public bool RunWithArguments(string fileName, string args)
      {
         return Start(new ProcessStartInfo() { FileName = fileName, Arguments = args, UseShellExecute = true });
      }
   }

   public class ProcessInfoWrapped
   {
      public int Id { get; set; }
      public string ProcessName { get; set; }
      public DateTime StartTime { get; set; }

      /// <summary>
      /// StartTime is read from the live process and throws if it has exited or access is denied.
      /// </summary>
      public static ProcessInfoWrapped Wrap(Process process)
      {
         return new ProcessInfoWrapped()
         {
            Id = process.Id,
            ProcessName = process.ProcessName,
            StartTime = process.StartTime
         };
      }
   }
}
