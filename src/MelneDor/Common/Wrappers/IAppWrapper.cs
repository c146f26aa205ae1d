namespace MelneDor.Common.Wrappers
{
   /// <summary>
   /// The application's own window: ApplicationService forwards Show, Hide and Shutdown here.
   /// </summary>
   public interface IAppWrapper
   {
      void Show();

      void Hide();

      void Shutdown();

      void Shutdown(int exitCode);
   }
}
