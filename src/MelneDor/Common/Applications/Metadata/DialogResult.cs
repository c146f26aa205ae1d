/*
 * Outcome of a prompt as IUserPromptVM reports it: none, yes, no or cancel.
 */
namespace MelneDor.Common.Applications.Metadata;

public enum DialogResult
{
    None,
    Yes,
    No,
    Cancel
}
