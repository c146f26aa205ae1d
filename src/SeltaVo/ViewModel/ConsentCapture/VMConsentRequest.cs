/*
 * IMCConsentState exposes one consent entry: its source, type, labels and channel value, a
 * settable subscribe state with change flags, the ids and keys of its line, product, group,
 * sub-channel and content type, and commands to delete a new entry or toggle double opt-in.
 * ConsentTypeFieldType names the field kinds a consent type can show.
 */
using Metadata.SeltaVo.Metadata.ConsentCapture;
using SeltaVo.Model;
using SeltaVo.Repository.Core;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.ConsentCapture;

public interface IMCConsentState
{
    VMConsentSource ConsentSource { get; }
    VMDoubleOptInDetails VMDoubleOptInDetails { get; set; }
    MConsentType ConsentType { get; }
    string PrimaryLabel { get; }
    string SecondaryLabel { get; }
    string ChannelValue { get; }
    
    /// <summary>
    /// SubscribeState is the only settable flag here; the HasNew flags are read-only.
    /// </summary>
    bool SubscribeState { get; set;  }
    bool IsDefault { get; }
    bool HasNewState { get; }
    bool HasNewSubscribe { get; }
    bool HasNewUnsubscribe { get; }
    
    string LineId { get; }
    string ProductId { get; }
    string ProductDetailGroupId { get; }
    string SubChannelKey { get; }
    string ContentTypeId { get; }
    
    CommunityToolkit.Mvvm.Input.RelayCommand DeleteNewMcCommand { get; }
    CommunityToolkit.Mvvm.Input.RelayCommand DoubleOptInToggleCommand { get; }
}

public enum ConsentTypeFieldType
{
    Disclaimer,
    CheckBox,
    Lines,
    OptOutLines,
    OptOutDisclaimer,
    ActivityCheckBox
}
