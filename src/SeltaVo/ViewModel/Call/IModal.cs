using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call;

/// <summary>
/// Gives a page access to its shared modal and progress modal controls.
/// </summary>
public interface IModal
{
    VmTortenexModalControl VmTortenexModalControl { get; set; }
    VMTortenexProgressModalControl VmTortenexProgressModalControl { get; set; }
}

/// <summary>
/// Indicates the type of entity on the call.
/// </summary>
public enum eCallEntityType
{
    /// <summary>
    /// Group Account.
    /// </summary>
    Group_Account,

    /// <summary>
    /// Person Account
    /// </summary>
    Person_Account,

    /// <summary>
    /// Internal Contact.
    /// </summary>
    Contact,

    /// <summary>
    /// External Contact
    /// </summary>
    User,

    /// <summary>
    /// Event.
    /// </summary>
    Event
}
