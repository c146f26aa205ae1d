/*
 * Chooses between standard and advanced text search, with Standard as the default value.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum TextSearchMode
{
    Standard,
    Advanced
}
