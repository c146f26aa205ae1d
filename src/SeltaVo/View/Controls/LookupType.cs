/*
 * Account is 0, so default(LookupType) is Account.
 */
namespace SeltaVo.View.Controls
{
    public enum LookupType
    {
        Account,
        CallCycle,
        AccountLocation
    }
}
