namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// NoArguments is the zero value, so an unset status reads as launched without arguments.
/// </summary>
public enum HostAppExecutionParamsParsingStatus
{
    /// <summary>
    /// Launched with no arguments
    /// </summary>
    NoArguments,

    /// <summary>
    /// Launched with valid arguments
    /// </summary>
    Valid,

    /// <summary>
    /// Launched with invalid arguments
    /// </summary>
    Invalid,

    // The names the parameter sets (MelneDor.Common.Parameters) read and write: not parsed yet,
    // parsed and usable, parsing failed.
    Pending = NoArguments,
    Success = Valid,
    Fail = Invalid,
    // The names the host app's start (AppInitService) reads them under.
    SuccessfullyParsed = Valid,
    NotParsed = NoArguments,
    ParsingFailed = Invalid
}

public enum HostOperationType
{
    ViewMedia,
    Meeting,
    CallCLM,

    // The names MeetingContext.OperationType gives: a meeting id starts a remote meeting, a call
    // id alone a remote call, neither is invalid. External (a meeting of an outside host) is read
    // by RemoteClmService.
    BeginRemoteMeeting = Meeting,
    BeginRemoteCall = CallCLM,
    Invalid,
    External
}

/// <summary>
/// Unknown is the zero value and None is separate, so an unset field name is Unknown.
/// </summary>
public enum VFieldName
{
    Unknown,
    None,
    Any,
    All,
    MobileId,
    ParentDataChangeRequestObject
}

/// <summary>
/// Unknown is the zero value, distinct from None.
/// </summary>
public enum VObjectName
{
    Unknown,
    None,
    Account,
    Address,
    ChildAccount,
    DataChangeRequest,
    DataChangeRequestLine,
    // DataChangeRequestService looks up a healthcare professional's requests through child_account__v.
    Healthcare_Professional
}

/// <summary>
/// Member order differs from VObjectName, so the numbers of the two enums do not line up.
/// </summary>
public enum VObjectTypeName
{
    Unknown,
    None, // unspecified
    Account, // Account
    Address, // Address
    DataChangeRequest, // DCR
    ChildAccount, // Child Account

    // The names the account, address and child account fields and pages and the NAW view model
    // ask CanCreateDCRRecords about (the record types of the DCR above).
    ACCOUNT_MANAGEMENT = Account,
    Accounts = Account,
    NETWORK_ACCOUNT = Account,
    ADDRESS_MANAGEMENT = Address,
    ADD_ADDRESS = Address,
    ADDRESS = Address,
    CHILD_ACCOUNT_MANAGEMENT = ChildAccount,
    CHILD_ACCOUNT = ChildAccount,
}
