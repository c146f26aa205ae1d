/*
 * Updates the uninstall string, copies the uninstaller to the root, and returns the versioned and
 * root folders.
 */
namespace MelneDor.Common.Applications.Interfaces
{
    public interface IUpdateUninstallStringRegistryService
    {
        void UpdateUninstallString();

        bool CopyAppUninstallToRoot();

        string GetVersionedFolder();

        string GetInstalledRootFolder();
    }
}
