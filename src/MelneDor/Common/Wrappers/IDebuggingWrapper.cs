namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// Reports whether the process runs in debug mode. Callers depend only on this interface.
   /// </summary>
   public interface IDebuggingWrapper
   {
      bool RunningInDebugMode();
   }
}
