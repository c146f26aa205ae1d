/*
 * Decides whether photo attachment is offered. The photo_quality__v setting must be nonzero. Then
 * either the Windows Camera app must be registered, or file-based attaching must be enabled by
 * camera_roll__v being 0. The camera lookup reads the registry once and caches the answer in a
 * static field for the rest of the process.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using SeltaVo.Settings;

namespace SeltaVo.Utils
{
    public static class PhotoAttachmentHelpers
    {
        // objects which can be attached with photo
        public static string[] ALLOWED_PHOTO_ATTACHMENT_OBJECTS = new string[] { "call2__v", "order__v", "contract__v", "contract_partner__v", "inventory_monitoring__v", "medical_inquiry__v", "em_event_material__v" };
        
        public static string[] PHOTO_ATTACHMENT_GENERIC_SUPPORT = new string[] { "order__v", "inventory_monitoring__v", "medical_inquiry__v", "em_event_material__v" };
        /// <summary>
        /// Null means the registry has not been checked yet; after the first call it holds the
        /// cached answer.
        /// </summary>
        static bool? _AppInstalled = null;

        public static bool IsWindowsCameraInstalled()
        {
            if (!_AppInstalled.HasValue)
            {
                try
                {
                    // Looks for a package id starting with that prefix under the protocol contract
                    // key; if the key is missing, OpenSubKey returns null, the chained call
                    // throws, and the catch records false.
                    _AppInstalled = Registry.ClassesRoot
                        .OpenSubKey(@"Extensions\ContractId\Windows.Protocol\PackageId", RegistryKeyPermissionCheck.ReadSubTree)
                        .GetSubKeyNames()
                        .Any(x => x.StartsWith("Microsoft.WindowsCamera"));
                }
                catch
                {
                    _AppInstalled = false;
                }
            }

            return _AppInstalled.Value;
        }


        public static bool IsPhotoAttachmentEnabled()
        {
            // check if value is 0
            if (SettingsManager.Instance.GetIntegerWithDefault("photo_quality__v", null, null, 0, "tortenex_settings__v") == 0)
            {
                return false;
            }
            return PhotoAttachmentHelpers.IsWindowsCameraInstalled() || PhotoAttachmentHelpers.IsFilePhotoAttachEnabled();
        }

        public static bool IsFilePhotoAttachEnabled()
        {
            // File attaching is on only when camera_roll__v equals 0, and 0 is also the default
            // passed for an unset setting.
            return SettingsManager.Instance.GetIntegerWithDefault("camera_roll__v", string.Empty, string.Empty, 0, "tortenex_settings__v") == 0;
        }

    }
}
