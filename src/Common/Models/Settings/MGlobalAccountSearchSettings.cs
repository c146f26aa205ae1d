using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models.Settings
{
    /// <summary>
    /// Raw settings record; the two derived properties below convert its string fields on every
    /// read.
    /// </summary>
    public class MGlobalAccountSearchSettings
    {
        public string name__v { set; get; }
        public string application_profile__v { set; get; }
        /// <summary>
        /// Semicolon list, e.g. "name; city;" yields ["name", "city", ""], because empty entries
        /// are kept. Null yields an empty list.
        /// </summary>
        public string gas_preview_fields__v { set; get; }
        /// <summary>
        /// Any text other than "true" or "false" (case ignored), including null, reads as false.
        /// </summary>
        public string my_accounts_redirect__v { set; get; }
        public bool enable_global_account_search__v { set; get; }

        // Derived property — splits the semicolon-separated field list into trimmed field names
        public List<string> GasPreviewFields =>
            this.gas_preview_fields__v?
                .Split(';')
                .Select(f => f.Trim())
                .ToList()
            ?? new List<string>();

        // Derived property — converts string "true"/"false" to bool
        public bool MyAccountRedirect =>
            bool.TryParse(my_accounts_redirect__v, out var result) && result;
    }
}
