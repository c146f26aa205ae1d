/*
 * Named commands, with None for no known command, covering save, submit, sign and similar actions.
 */
namespace SeltaVo.ViewModel;

public enum KnownCommand
{
    None,
    AddAttachment,
    Cancel,
    Complete,
    Delete,
    LaunchMedia,
    Save,
    SaveAsPrimary,
    SendToEmployee,
    Sign,
    Submit
}
