namespace MelneDor.Common.Wrappers.Interfaces
{
   /// <summary>
   /// Switches read from the application's appSettings; the values are the raw texts (null when a
   /// key is missing).
   /// </summary>
   public interface IConfigurationWrapper
   {
      string EnableZoomLogging { get; }

      string EnableZoomDump { get; }
   }
}
