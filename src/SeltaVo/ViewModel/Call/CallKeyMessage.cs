/*
 * Wraps one call-to-key-message record together with its logical key message so a call screen can
 * show and edit the reaction, vehicle, share channel, description and thumbnail. The constructor
 * stores both objects and then loads the active share channels from picklist metadata.
 * InitCustomReactions and InitVehicles must run before the Reaction and Vehicle setters do
 * anything, because they decide whether writes go to the custom or the standard field and whether
 * the picklists get filled. Description visibility and the two fallback thumbnails are static
 * caches shared by every instance, and Clear resets only the description flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using HtmlAgilityPack;
using Metadata.SeltaVo.Metadata.VaultObject;
using ReactiveUI.Fody.Helpers;
using MelneDor.Common;
using MelneDor.Common.Applications.Models;
using MelneDor.VelreVoEngage.Models;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utility;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using SQLitePCL;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Views.Services;
using SeltaVo.Metadata;
using SeltaVo.Utility.Database;
using SeltaVo.ViewModel.Messages;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Instances sort by the call record first and then by the key message, so lists of them can be
    /// ordered with CompareTo.
    /// </summary>
    public class CallKeyMessage : TortenexObservableObject, IComparable<CallKeyMessage>
    {
        /// <summary>
        /// The underlying record that every reaction, vehicle and share channel property reads and
        /// writes; the parameterless constructor leaves it unset, so those properties need CallKey
        /// assigned before use.
        /// </summary>
        private MCallKeyMessage _callKey;
        private bool _reactionReadOnly;
        /// <summary>
        /// Stays null until InitCustomReactions runs with a non-null key message and list; while
        /// null the Reaction setter drops every write, and true routes writes to custom_reaction__v
        /// instead of reaction__v.
        /// </summary>
        private bool? _initializedCustomReactions;
        private bool _vehicleReadOnly;
        private bool? _initializedCustomVehicles;
        /// <summary>
        /// Cached for all instances on first read of DescriptionVisible and reset to null by Clear
        /// so the metadata is checked again.
        /// </summary>
        private static bool? _descriptionVisible;
        private BitmapImage? _mediafileThumbImage;
        /// <summary>
        /// Created once on the first thumbnail fallback and then reused by every instance.
        /// </summary>
        private static BitmapImage? _defaultThumbImage;
        private static BitmapImage? _websiteThumbImage;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public List<PicklistEntry> Reactions { get; } = [];
        private string _errorReaction = string.Empty;
        public List<PicklistEntry> Vehicles { get; } = [];
        private string _errorVehicle = string.Empty;
        /// <summary>
        /// Holds only the active entries passed to InitShareChannels.
        /// </summary>
        public List<PicklistEntry> ShareChannels { get; set; } = [];

        public CallKeyMessage()
        {
            // Empty constructor used by ExcelReader
        }

        /// <summary>
        /// KeyMessage is assigned before InitShareChannels runs because that method returns with an
        /// empty list when KeyMessage is null.
        /// </summary>
        public CallKeyMessage(MCallKeyMessage callKey, LogicalKeyMessage keyMsg)
        {
            _callKey = callKey;
            KeyMessage = keyMsg;
            InitShareChannels(_metadataProvider.GetPicklistEntries(
                "call2_key_message__v",
                nameof(MCallKeyMessage.share_channel__v),
                _callKey.object_type__v));
            
        }

        #region Properties

        public LogicalKeyMessage? KeyMessage { get; set; }

        public MCallKeyMessage CallKey
        {
            get => _callKey;
            set => SetProperty(ref _callKey, value);
        }

        public bool CanDelete
        {
            get
            {
                // Asked of the metadata provider on every read rather than cached.
                return _metadataProvider.CanDelete("call2_key_message__v");
            }
        }

        public string Category => KeyMessage?.Category ?? string.Empty;

        // Expose Key Message hiearchy product type label (e.g. Product, Disease)
        public string TitleProduct => ServiceLocator.Current.GetInstance<IClmConfigService>().ProductLabel;

        public string TitleMessage => KeyMessage?.NameLabel ?? string.Empty;

        public string TitleReaction => _metadataProvider.GetObjectField(ConstantsAPI.FLD_REACTION, "call2_key_message__v", true)?.Label ?? string.Empty;

        public bool ReactionReadOnly
        {
            get => _reactionReadOnly;
            set => SetProperty(ref _reactionReadOnly, value);
        }

        public string Reaction
        {
            // Reads the custom field whenever the record reports a custom reaction, regardless of
            // which mode the setter is in.
            get => CallKey.HasCustomReaction ? CallKey.custom_reaction__v : CallKey.reaction__v;
            set
            {
                if (value == null || !_initializedCustomReactions.HasValue) return;

                // No need to populate both custom and OOTB reaction fields
                if (_initializedCustomReactions.Value)
                {
                    // Example: in custom mode, setting a new value writes it to the custom field,
                    // nulls the standard field, clears the error and raises a change; setting the
                    // same value returns early and leaves any error in place.
                    if (value == CallKey.custom_reaction__v) return;
                    CallKey.custom_reaction__v = value;
                    CallKey.reaction__v = null;
                }
                else
                {
                    if (value == CallKey.reaction__v) return;
                    CallKey.reaction__v = value;
                    CallKey.custom_reaction__v = null;
                }
                ErrorReaction = string.Empty;
                RaisePropertyChanged(); 
            }
        }

        public string ReactionText
        {
            get
            {
                // The custom value is shown as-is, while the standard value is a picklist name
                // that gets translated to its label through the metadata.
                if (Reaction.IsNothing())
                    return MessageManager.StringNone;

                return CallKey.HasCustomReaction
                    ? CallKey.custom_reaction__v
                    : _metadataProvider.GetPicklistLabel(CallKey.reaction__v, "call2_key_message__v", nameof(CallKey.reaction__v));
            }
        }

        public string ErrorReaction
        {
            get => _errorReaction;
            set => SetProperty(ref _errorReaction, value);
        }

        public string TitleVehicle => _metadataProvider.GetObjectField(ConstantsAPI.FLD_VEHICLE, "call2_key_message__v", true)?.Label ?? string.Empty;
        public bool VehicleReadOnly
        {
            get => _vehicleReadOnly;
            set => SetProperty(ref _vehicleReadOnly, value);
        }

        public string Vehicle
        {
            // Same pattern as Reaction, with _initializedCustomVehicles choosing the target field.
            get => CallKey.HasCustomVehicle ? CallKey.custom_vehicle__v : CallKey.vehicle__v;
            set
            {
                // Writes are ignored until InitVehicles has set the mode flag.
                if (value == null || !_initializedCustomVehicles.HasValue) return;

                // No need to populate both custom and OOTB vehicle fields
                if (_initializedCustomVehicles.Value)
                {
                    if (value == CallKey.custom_vehicle__v) return;
                    CallKey.custom_vehicle__v = value;
                    CallKey.vehicle__v = null;
                }
                else
                {
                    if (value == CallKey.vehicle__v) return;
                    CallKey.vehicle__v = value;
                    CallKey.custom_vehicle__v = null;
                }
                ErrorVehicle = string.Empty;
                RaisePropertyChanged(); 
            }
        }

        public string VehicleText
        {
            get
            {
                if (Vehicle.IsNothing())
                    return MessageManager.StringNone;

                return CallKey.HasCustomVehicle
                    ? CallKey.custom_vehicle__v
                    : _metadataProvider.GetPicklistLabel(CallKey.vehicle__v, "call2_key_message__v", nameof(CallKey.vehicle__v));
            }
        }

        public string ErrorVehicle
        {
            get => _errorVehicle;
            set => SetProperty(ref _errorVehicle, value);
        }

        // An empty string will be returned if Share Channel metadata is missing
        public string ShareChannelText
        {
            get
            {
                if (!string.IsNullOrEmpty(CallKey.share_channel__v))
                {
                    // Falls back to an empty string when the stored channel name matches no active
                    // entry, which includes an inactive channel.
                    return ShareChannels.FirstOrDefault(x => CallKey.share_channel__v.Equals(x.Name))?.Label ?? string.Empty; // In business scenarios where the metadata is missing, just don't show share channel
                }

                return string.Empty;
            }
        }

        // Expose this for the EU signature dialog to use
        public string SelectedShareChannelLabel
        {
            get
            {
                // Unlike ShareChannelText, this compares with == and has no empty check, but it
                // also yields an empty string when nothing matches.
                return ShareChannels.FirstOrDefault(sc => sc.Name == CallKey.share_channel__v)?.Label
                    ?? string.Empty;
            }
        }

        #region Key Message Description

        public string TitleDescription => _metadataProvider.GetObjectField("description__v", "key_message__v", true)?.Label ?? string.Empty;

        /// <summary>
        /// Three outcomes are possible: the description text, a "not available" catalog message
        /// when the text is empty, or a "slide information not available" message when the
        /// description field is absent from metadata.
        /// </summary>
        public string SlideDescription => DescriptionVisible
            ? !string.IsNullOrEmpty(KeyMessage.Description)
                ? KeyMessage.Description
                : MessageManager.getMessageCatalogWithDefault("SLIDE_NO_DESCRIPTION", // Fallback: Not available
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "Not available")
            : MessageManager.getMessageCatalogWithDefault("SLIDE_INFO_NOT_AVAILABLE", // Fallback: Slide Information not available
                MessageCatalogConstants.MSG_CAT_CLM,
                "Slide Information not available");

        /// <summary>
        /// True when key_message__v exposes a description__v field; the answer is computed once and
        /// shared until Clear.
        /// </summary>
        public static bool DescriptionVisible => _descriptionVisible ??= ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectField("description__v", "key_message__v", true) != null;
        #endregion Key Message Description

        public BitmapImage? MediaFileThumbImage
        {
            get => _mediafileThumbImage;
            set => SetProperty(ref _mediafileThumbImage, value);
        }

        public string? MediaThumbFilePath { get; set; }

        #endregion Properties


        /// <summary>
        /// Ties on the call record fall back to the key messages; when either key message is null
        /// the result is the tie, zero.
        /// </summary>
        public int CompareTo(CallKeyMessage other)
        {
            var compare = CallKey.CompareTo(other.CallKey);
            if (compare != 0)
                return compare;

            if (KeyMessage == null || other.KeyMessage == null)
                return compare;

            return KeyMessage.CompareTo(other.KeyMessage);
        }

        /// <summary>
        /// Fills Reactions and sets ReactionReadOnly, and it also fixes the mode the Reaction
        /// setter uses, so it must run again whenever editability or the key message's custom list
        /// changes.
        /// </summary>
        public void InitCustomReactions(List<PicklistEntry>? reactions, bool reactionEditable, bool customReactionEditable)
        {
            Reactions.Clear(); // Clear any reactions in case we've switched fromt custom to default channels

            if (KeyMessage is null || reactions is null)
                return;

            // True when the key message defines any custom reactions; below it may be forced to
            // false.
            _initializedCustomReactions = KeyMessage.CustomReactions.Any(); // If the key message has available custom reactions, custom will be the main reaction and not OOTB

            if (CallKey.HasCustomReaction)
                ReactionReadOnly = _initializedCustomReactions.Value ? !customReactionEditable : !(reactionEditable && customReactionEditable); // Don't let MSL change the reaction picklist type.
            else
            {
                // Example: custom options exist but customReactionEditable is false, so the mode
                // becomes false (standard); ReactionReadOnly is then true only if reactionEditable
                // is false.
                _initializedCustomReactions = customReactionEditable ? _initializedCustomReactions : false;
                ReactionReadOnly = (!_initializedCustomReactions.Value || CallKey.reaction__v.IsSomething()) && !reactionEditable;
            }
            // A read-only field leaves Reactions empty after the Clear above.
            if (ReactionReadOnly) return;

            // The leading entry has an empty name, so choosing "none" writes an empty string,
            // which the setter accepts because it only ignores null.
            Reactions.Add(new PicklistEntry { Name = string.Empty, Label = MessageManager.StringNone });
            // Custom reactions become active entries whose name and label are the same text.
            if (_initializedCustomReactions.Value)
                Reactions.AddRange(KeyMessage.CustomReactions.Select(customReaction =>
                    new PicklistEntry { Name = customReaction, Label = customReaction, Active = true }));
            else
                Reactions.AddRange(reactions);
        }

        // Same as InitCustomReactions
        public void InitVehicles(List<PicklistEntry>? defaultVehicles, bool vehicleEditable, bool customVehicleEditable)
        {
            Vehicles.Clear(); // Clear any vehicles in case we've switched from custom to default channels

            if (KeyMessage is null || defaultVehicles is null)
                return;

            _initializedCustomVehicles = KeyMessage.CustomVehicles.Any(); // If the key message has available custom vehicles, custom will be the vehicle and not OOTB

            // This logic implements toggling of read-only behavior between OOTB and Custom vehicles using the custom_vehicles__v field on key_message__v.
            if (CallKey.HasCustomVehicle)
                VehicleReadOnly = _initializedCustomVehicles.Value ? !customVehicleEditable : !(vehicleEditable && customVehicleEditable); // Don't let MSL change the vehicle picklist type.
            else                                                                                                                         
            {
                _initializedCustomVehicles = customVehicleEditable ? _initializedCustomVehicles : false;
                VehicleReadOnly = (!_initializedCustomVehicles.Value || CallKey.vehicle__v.IsSomething()) && !vehicleEditable;
            }

            if (VehicleReadOnly) return;

            // The empty-named "none" entry lets the user clear the vehicle through the setter.
            Vehicles.Add(new PicklistEntry { Name = string.Empty, Label = MessageManager.StringNone});
            if (_initializedCustomVehicles.Value)
                Vehicles.AddRange(KeyMessage.CustomVehicles.Select(customVehicle =>
                     new PicklistEntry { Name = customVehicle, Label = customVehicle, Active = true }));
            else
                Vehicles.AddRange(defaultVehicles);
        }

        /// <summary>
        /// Loads the thumbnail once per instance, resolving the path through the key message when
        /// it is not already known, and falls back to a shared placeholder when there is no path,
        /// no file or any exception.
        /// </summary>
        public async Task SetThumbImage()
        {
            if (MediaFileThumbImage is not null) return; // already set

            try
            {
                if (string.IsNullOrEmpty(MediaThumbFilePath))
                {
                    KeyMessage!.SetMediaThumbFilePath();
                    MediaThumbFilePath = KeyMessage.MediaThumbFilePath;
                }

                if (!string.IsNullOrEmpty(MediaThumbFilePath))
                {
                    // Throws when the file does not exist, which lands in the catch and so in the
                    // fallback.
                    var thumbFile = await StorageFile.GetFileFromPathAsync(MediaThumbFilePath);

                    if (thumbFile is not null)
                    {
                        // Decoding at 210 pixels high keeps memory and load time low while the
                        // width scales to keep the aspect ratio.
                        var mediafileThumbImageTemp = new BitmapImage
                        {
                            //Set DecodePixelHeight to improve load speed. Images will retain aspect ratio as proportional.
                            DecodePixelHeight = 210,
                        };

                        mediafileThumbImageTemp.SetSource(await thumbFile.OpenAsync(FileAccessMode.Read));
                        MediaFileThumbImage = mediafileThumbImageTemp;

                        return;
                    }
                }
            }
            catch (Exception)
            {
                // Swallow any exception, continue to fallback below
            }

            // Both placeholders are built lazily and shared, and the website one is chosen when
            // the key message supports website presentation.
            _defaultThumbImage ??= new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Presentation/media_disabled4096x3072.png"));
            _websiteThumbImage ??= new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Presentation/website-fallback.png"));

            // Local MediaFile_vod missing the thumbnail
            MediaFileThumbImage = KeyMessage!.IsWebsitePresentationSupported
                ? _websiteThumbImage
                : _defaultThumbImage;
        }

        /// <summary>
        /// Only the description flag is reset, and the cached placeholder thumbnails are kept.
        /// </summary>
        public static void Clear()
        {
            // Reset the static properties
            _descriptionVisible = null;
        }

        /// <summary>
        /// Keeps only the active entries, in their original order.
        /// </summary>
        private void InitShareChannels(IEnumerable<PicklistEntry>? shareChannels)
        {
            ShareChannels.Clear();
            if (KeyMessage is null || shareChannels is null)
                return;

            foreach (var channel in shareChannels)
                if (channel.Active)
                    ShareChannels.Add(channel);
        }
    }
}
