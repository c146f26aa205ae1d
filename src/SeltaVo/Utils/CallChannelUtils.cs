/*
 * Reads call channel settings and field metadata, caching each answer in static fields until Clear
 * resets them all. Each property computes its value on first access from the settings store or
 * from the call2__v field metadata, then returns the cached value. GetOptions and
 * GetRestrictedCallChannels call each other. Whichever runs first builds both caches, and the six
 * options end up flagged IsRestricted to match the parsed restriction list. Because every cache is
 * static, results stay process-wide until Clear.
 */
using CommonServiceLocator;
using System.Collections.Generic;
using SeltaVo.Settings;
using SeltaVo.Model;
using System.Linq;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Utils
{
    public class CallChannelUtils
    {
        /// <summary>
        /// Resolved through the service locator on every access rather than stored, so each
        /// metadata lookup uses whatever provider is registered at that moment.
        /// </summary>
        static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        /// <summary>
        /// A null value means the property has not been computed since the last Clear; the getters
        /// fill these fields lazily.
        /// </summary>
        private static bool? _isRequiredCallChannelSettingDisabled;
        private static bool? _hasCallChannelFLS;
        private static bool? _isRequiredCallChannelPickerEnabled;
        private static bool? _isCallChannelFormulaEnabled;

        /// <summary>
        /// Holds the same six values that GetOptions builds. Lookups here are case-sensitive,
        /// unlike the restriction matching.
        /// </summary>
        private static HashSet<string> _standardOptions = new HashSet<string>
        {
            "face_to_face__v",
            "video__v",
            "phone__v",
            "message__v",
            "email__v",
            "other__v"
        };
        /// <summary>
        /// Both lists stay null until first requested. GetRestrictedCallChannels assigns its list
        /// before parsing, so a missing setting still caches an empty list.
        /// </summary>
        private static List<CallChannelOption> _options = null;
        private static List<String> _restrictedCallChannels = null;

        /// <summary>
        /// Clears in memory content so that it would be decided on next app launch
        /// </summary>
        public static void Clear()
        {
            _isRequiredCallChannelSettingDisabled = null;
            _hasCallChannelFLS = null;
            _isRequiredCallChannelPickerEnabled = null;
            _isCallChannelFormulaEnabled = null; 
            _options = null;
            _restrictedCallChannels = null;
        }

        /// <summary>
        /// Result is cached until Clear; the setting value 1 disables the requirement and the
        /// default is 0.
        /// </summary>
        public static bool IsRequiredCallChannelSettingDisabled
        {
            get
            {
                if (!_isRequiredCallChannelSettingDisabled.HasValue)
                {
                    _isRequiredCallChannelSettingDisabled = TortenexSettings.GetIntegerWithDefault("DISABLE_CALL_CHANNEL_REQUIRED_vod__c", string.Empty, string.Empty, 0, "tortenex_settings__v") == 1;
                }
                return _isRequiredCallChannelSettingDisabled.Value;
            }
        }

        /// <summary>
        /// True only when call_channel__v is described and editable.
        /// </summary>
        public static bool HasCallChannelFLS
        {
            get
            {
                if (!_hasCallChannelFLS.HasValue)
                {
                    var call_channel = MetadataProvider.GetFieldDefn("call2__v", "call_channel__v", true);
                    _hasCallChannelFLS = call_channel is not null && call_channel.Editable;
                }
                return _hasCallChannelFLS.Value;
            }
        }

        public static bool IsRequiredCallChannelPickerEnabled
        {
            get
            {
                if(!_isRequiredCallChannelPickerEnabled.HasValue)
                {
                    // Derived from the setting property but cached in its own field, so Clear has
                    // to reset both fields for a changed setting to take effect.
                    _isRequiredCallChannelPickerEnabled = !IsRequiredCallChannelSettingDisabled;
                }
                return _isRequiredCallChannelPickerEnabled.Value;
            }
        }

        /// <summary>
        /// Enabled only when the formula field exists and its formula is neither empty nor the
        /// literal "NULL" in quotes.
        /// </summary>
        public static bool IsCallChannelFormulaEnabled
        {
            get
            {
                if (!_isCallChannelFormulaEnabled.HasValue)
                {
                    var isHiddenCallChannelField = GetCallChannelFormulaField();
                    // For example, a formula of "null" in quotes matches case-insensitively and
                    // disables the feature, and so does a null or empty formula.
                    _isCallChannelFormulaEnabled = isHiddenCallChannelField is not null && !"\"NULL\"".Equals(isHiddenCallChannelField.Formula, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(isHiddenCallChannelField.Formula);
                }
                return _isCallChannelFormulaEnabled.Value;
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "Video__v" returns false, and a null
        /// option returns false too.
        /// </summary>
        public static bool IsStandardCallChannelOption(string option)
        {
            return _standardOptions.Contains(option);
        }

        /// <summary>
        /// Returns the field's metadata definition; IsCallChannelFormulaEnabled treats a null
        /// result as a disabled formula.
        /// </summary>
        public static global::Metadata.SeltaVo.Metadata.VaultObject.Field GetCallChannelFormulaField()
        {
            return MetadataProvider.GetFieldDefn("call2__v", "call_channel_formula__v", true);
        }

        /// <summary>
        /// Builds the six standard options once and caches them until Clear. Options named in the
        /// restriction setting are flagged IsRestricted.
        /// </summary>
        public static List<CallChannelOption> GetOptions()
        {
            if (_options is not null)
            {
                return _options;
            }
            // Labels come from the CALL_PRIVATE message catalog, and the English text is the
            // fallback when no translation exists.
            _options = new List<CallChannelOption>
            {
                new CallChannelOption
                {
                    Label = MessageManager.getMessageCatalogWithDefault("Call_Channel_In_Person", "CALL_PRIVATE", "In-person"),
                    Value = "face_to_face__v",
                    DSIconType = DSIconType.CallChannelInPerson
                },
                new CallChannelOption
                {
                    Label = MessageManager.getMessageCatalogWithDefault("Call_Channel_Video", "CALL_PRIVATE", "Video"),
                    Value = "video__v",
                    DSIconType = DSIconType.CallChannelVideo
                },
                new CallChannelOption
                {
                    Label = MessageManager.getMessageCatalogWithDefault("Call_Channel_Phone", "CALL_PRIVATE", "Phone"),
                    Value = "phone__v",
                    DSIconType = DSIconType.CellPhone
                },
                new CallChannelOption
                {
                    Label = MessageManager.getMessageCatalogWithDefault("Call_Channel_Chat", "CALL_PRIVATE", "Chat or Text"),
                    Value = "message__v",
                    DSIconType = DSIconType.CallChannelChatOrText
                },
                new CallChannelOption
                {
                    Label = MessageManager.getMessageCatalogWithDefault("Call_Channel_Email", "CALL_PRIVATE", "Email"),
                    Value = "email__v",
                    DSIconType = DSIconType.Email
                },
                new CallChannelOption
                {
                    Label = MessageManager.getMessageCatalogWithDefault("Call_Channel_Other", "CALL_PRIVATE", "Other"),
                    Value = "other__v",
                    DSIconType = DSIconType.CallChannelOther
                }
            };
                        
            // GetRestrictedCallChannels calls GetOptions in turn. This does not loop because
            // _options is assigned before this call.
            var restrictedOptions = GetRestrictedCallChannels();
            // This flagging only takes effect when GetOptions runs first. When
            // GetRestrictedCallChannels runs first, the list returned here is still empty and the
            // flags are set there instead.
            if (restrictedOptions is not null && restrictedOptions.Count > 0)
            {
                foreach (var option in _options)
                {
                    if (restrictedOptions.Contains(option.Value))
                    {
                        option.IsRestricted = true;
                    }
                }
            }

            return _options;
        }

        /// <summary>
        /// Parses the ";;"-separated setting once and caches it. Only email, message and other can
        /// be restricted; other names are dropped.
        /// </summary>
        public static List<String> GetRestrictedCallChannels()
        {
            if (_restrictedCallChannels is not null)
            {
                return _restrictedCallChannels;
            }
            _restrictedCallChannels = new List<String>();
            string restrictedCallChannels = TortenexSettings.GetSetting("restricted_call_channels__v", "tortenex_settings__v", null);
            if (string.IsNullOrEmpty(restrictedCallChannels))
            {
                return _restrictedCallChannels;
            }

            // For example, "email__v;;phone__v;;" splits into "email__v" and "phone__v"; the empty
            // trailing entry is removed, and phone__v is then dropped because it is not allowed.
            string[] restrictedStringList = restrictedCallChannels.Split(";;", System.StringSplitOptions.RemoveEmptyEntries);
            var options = GetOptions();
            if (options is not null && options.Count > 0)
            {
                HashSet<string> allowedRestrictedOptions = new(){ "email__v", "message__v", "other__v" };
                foreach (var restricedString in restrictedStringList)
                {
                    // Matching ignores case, so a setting entry of "EMAIL__V" resolves to the
                    // option whose Value is "email__v", and that lowercase value is what gets
                    // stored.
                    var option = options.FirstOrDefault(x => x.Value.Equals(restricedString, StringComparison.OrdinalIgnoreCase) && allowedRestrictedOptions.Contains(restricedString, StringComparer.OrdinalIgnoreCase));
                    var result = option?.Value;
                    if (!string.IsNullOrEmpty(result))
                    {
                        _restrictedCallChannels.Add(result);
                        // Flagging here is needed when this method runs before GetOptions. In that
                        // case GetOptions calls back in, receives the still-empty cached list and
                        // flags nothing, so these options get flagged only here.
                        option.IsRestricted = true;
                    }
                }
            }

            return _restrictedCallChannels;
        }
    }
}
