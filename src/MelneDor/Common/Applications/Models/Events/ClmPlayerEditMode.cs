/*
 * Edit mode of the CLM player: none, edit or new.
 */
namespace MelneDor.Common.Applications.Models.Events;

public enum ClmPlayerEditMode
{
    None,
    Edit,
    New
}
