// Stand-in for Squirrel (the Squirrel / Clowd.Squirrel updater, not served): SquirrelAwareApp, IAppTools.
namespace Squirrel
{
    /// <summary>What the updater hands to an install or uninstall hook (the app's hooks use none of it).</summary>
    public interface IAppTools
    {
    }

    /// <summary>
    /// The installer starts the app with "--squirrel-install|updated|obsolete|uninstall VERSION"; HandleEvents runs
    /// the matching hook and then ends the process, as the installer waits for it. Without such an argument
    /// (a normal start) it does nothing.
    /// </summary>
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(
            Action<SemanticVersion, IAppTools> onInitialInstall = null,
            Action<SemanticVersion, IAppTools> onAppUpdate = null,
            Action<SemanticVersion, IAppTools> onAppObsoleted = null,
            Action<SemanticVersion, IAppTools> onAppUninstall = null)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 3)
            {
                return;
            }

            Action<SemanticVersion, IAppTools> hook = args[1] switch
            {
                "--squirrel-install" => onInitialInstall,
                "--squirrel-updated" => onAppUpdate,
                "--squirrel-obsolete" => onAppObsoleted,
                "--squirrel-uninstall" => onAppUninstall,
                _ => null
            };
            if (hook == null && !args[1].StartsWith("--squirrel-", StringComparison.Ordinal))
            {
                return;
            }

            hook?.Invoke(new SemanticVersion(args[2]), new AppTools());
            Environment.Exit(0);
        }

        private sealed class AppTools : IAppTools
        {
        }
    }
}
