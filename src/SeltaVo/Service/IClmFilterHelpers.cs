/*
 * Returns an account's CLM restrictions through three out string parameters.
 */
namespace SeltaVo.Service
{
    public interface IClmFilterHelpers
    {
        void GetAccountClmRestrictions(string accountId, out string restrictedProducts, out string allowedTsfProducts, out string segments);
    }
}
