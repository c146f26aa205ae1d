/*
 * Three custom tab icon choices for a page; Custom1 is the default.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum XPageTabIcon
{
    Custom1,
    Custom2,
    Custom3
}
