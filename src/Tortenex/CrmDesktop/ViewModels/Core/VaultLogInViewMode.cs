/*
 * The three screens the vault log-in view can switch between.
 */
namespace Tortenex.CrmDesktop.ViewModels.Core
{
    public enum VaultLogInViewMode
    {
        LogIn,
        VaultSelection,
        MS365SignIn
    }
}
