using System.Text.RegularExpressions;
using SeltaVo.Model;
using SeltaVo.Repository.Core;
using SeltaVo.Resources;
using SeltaVo.Utils;
using SeltaVo.Utils.WebClient;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.GPS;
using Size = System.Drawing.Size;


namespace SeltaVo.ViewModel.Call;

/// <summary>
/// One entity on a call, either the main entity or an attendee, together with its attendee call
/// record.
/// </summary>
public interface ICallEntity
{
    MCall AttendeeCallObject { get; }
    /// <summary>
    /// Whether this entity is marked as attending the call.
    /// </summary>
    bool Attending { get; }
    SObject Entity { get; }
    eCallEntityType EntityType { get; }
    bool IsPersonAccount { get; }
}

/// <summary>
/// Types of call signature capture functionality.
/// </summary>
public enum eCallSignatureType
{
    /// <summary>
    /// Sample Signature section, this is the standard signature capture.
    /// </summary>
    SampleSignature,

    /// <summary>
    /// Detail Only Signature section.
    /// </summary>
    DetailOnlySignature,

    /// <summary>
    /// Capture IWB signature within full screen signature page.
    /// </summary>
    CallAcknowlegement,

    /// <summary>
    /// A signature captured the legacy way, stored with the call's samples.
    /// </summary>
    Legacy,

    /// <summary>
    /// The customer signs, on the device or remotely.
    /// </summary>
    Customer,

    /// <summary>
    /// A canvasing call, signed by a selected attendee.
    /// </summary>
    Canvasing,

    /// <summary>
    /// The device user signs, after selecting the signee among the attendees.
    /// </summary>
    DeviceUser
}

/// <summary>
/// Sample Types
/// </summary>
public enum VSampleLimitType
{
    /// <summary>
    /// The scope of a sample limit. PerCall kinds apply to one call, and Template kinds belong to a
    /// template.
    /// </summary>
    None,
    AccountUserProduct,
    AccountProduct,
    AccountProductTemplate,
    UserProduct,
    AccountUserProductPerCall,
    AccountProductPerCallTemplate,
    AccountProductPerCall,
    UserProductPerCall,
    AccountProductGroupTemplate,
    AccountProductGroup,
    AccountProductGroupPerCall,
    AccountProductGroupPerCallTemplate
}
