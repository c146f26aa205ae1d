using System;
using System.Security.Cryptography;
using System.Text;

namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Helper class that uses DPAPI to encrypt and decrypt settings.
/// </summary>
public static class SettingCryptHelper
{
    // Additional entropy used by the encryption
    private static readonly byte[] _Salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
      
    public static string EncryptSetting(string setting)
    {
        // The encryption takes the setting that was set in the configuration as input
        // and encrypts it for the current user. This works because the setting is supposed to not be shared between computers. 
        var settingBytes = Encoding.UTF8.GetBytes(setting);
        // CurrentUser scope means only the same Windows user can decrypt. Values do not carry over
        // to other accounts or machines.
        var encryptedSetting = ProtectedData.Protect(settingBytes, _Salt, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(encryptedSetting);
    }

    /// <summary>
    /// Throws FormatException on bad base64 and CryptographicException on data protected for
    /// another user.
    /// </summary>
    public static string DecryptSetting(string base64String)
    {
        // This base64 should match the value that was generated during the encryption.
        var setting = Convert.FromBase64String(base64String);
        // Needs the same entropy as Protect, so changing _Salt makes stored settings unreadable.
        setting = ProtectedData.Unprotect(setting, _Salt, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(setting);
    }
}
