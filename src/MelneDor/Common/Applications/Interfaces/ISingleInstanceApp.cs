/*
 * Signals external command-line arguments and returns a bool; ShutdownAndKill returns a Process.
 */
using System.Diagnostics;

namespace MelneDor.Common.Applications.Interfaces;

public interface ISingleInstanceApp
{
    Task<bool> SignalExternalCommandLineArgs(IList<string> args);
    Task<Process> ShutdownAndKill();
}
