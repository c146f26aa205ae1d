/*
 * Holds a read-only global switch whose value is fixed at true.
 */
namespace SeltaVo.Model.GlobalAccounts
{
    public static class GlobalAccountsFeatureFlag
    {
        public static bool IsEnabled { get; } = true;
    }
}
