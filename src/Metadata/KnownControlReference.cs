/*
 * Names known page controls such as save and delete; None is the zero default.
 */
namespace Metadata;

public enum KnownControlReference
{
    None,
    Save,
    SaveAndNew,
    Submit,
    Delete,
    MoreActions,
    SampleOptIn

}
