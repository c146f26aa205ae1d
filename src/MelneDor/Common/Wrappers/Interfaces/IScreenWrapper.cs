namespace MelneDor.Common.Wrappers.Interfaces
{
   public interface IScreenWrapper
   {
      /// <summary>
      /// Device name of the primary monitor, or an empty string when none reports itself primary.
      /// </summary>
      string FindPrimaryScreenName();
   }
}
