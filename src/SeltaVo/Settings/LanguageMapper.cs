/*
 * Maps system language codes to the codes used here, then to picklist values by adding a fixed
 * suffix; null or blank input passes through both steps unchanged.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Settings;

public static class LanguageMapper {
    const string VaultSuffix = "__v";

    static readonly Dictionary<string, string> _sysToVLanguageMap = new(StringComparer.OrdinalIgnoreCase) {
        { "zh", "zh_cn" },
        { "nl", "nl_nl" },
        { "en", "en_us" },
        { "kr", "ko" }
    };

    public static string NormalizeSysLanguage(string sysLanguage) {
        if (string.IsNullOrWhiteSpace(sysLanguage)) {
            return sysLanguage;
        }

        return _sysToVLanguageMap.TryGetValue(sysLanguage, out var normalized)
            ? normalized
            : sysLanguage;
    }

    public static string ConvertLanguageSysToLanguagePicklist(string sysLanguage) {
        if (string.IsNullOrWhiteSpace(sysLanguage)) {
            return sysLanguage;
        }

        var normalizedLanguage = NormalizeSysLanguage(sysLanguage);
        // Example: "KR" matches "kr" case-insensitively and becomes "ko__v", while an unmapped
        // "fr" becomes "fr__v".
        return normalizedLanguage + VaultSuffix;
    }
}
