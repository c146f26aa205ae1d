namespace MelneDor.HostApp.Applications.Views
{
    /// <summary>
    /// The Vault log-in view (VaultLogInView).
    /// </summary>
    public interface ILogInView
    {
    }
}
