/*
 * Styles for DCR buttons, plain or pending, required or not, and None.
 */
namespace Tortenex.CrmDesktop.Common.Features
{
    public enum DCRButtonStyle
    {
        DCRPendingButtonStyle,
        DCRButtonStyle,
        DCRPendingRequiredButtonStyle,
        DCRRequiredButtonStyle,
        None
    }
}
