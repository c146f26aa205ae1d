using System;
using System.Collections.Generic;
using System.IO;

namespace Tortenex.CrmDesktop.Common.Models.Attachments
{
    /// <summary>
    /// Attachment BO
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Enum for supported file extension types
        /// </summary>
        public enum ExtensionType
        {
            Unknown,
            Excel
        }

        /// <summary>
        /// The Vault ID of the attachment.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Vault-specified identifier for the attachment (ex. zqxx000000000AAE)
        /// </summary>
        public string attachment_id__sys { get; set; }

        /// <summary>
        /// API name for the object the attachment is attached to
        /// </summary>
        public string object_name__sys { get; set; }

        /// <summary>
        /// Object record ID that the attachment is attached to
        /// </summary>
        public string object_record_id__sys { get; set; }

        /// <summary>
        /// Deserializers set this property directly, so the extension fields are worked out only in
        /// its setter.
        /// </summary>
        private string _file_name__sys;
        /// <summary>
        /// The file name of the attachment including the extension
        /// </summary>
        public string file_name__sys 
        { 
            get => _file_name__sys;
            set
            {
                // Setting the same name again skips the work. A new name with no known extension
                // keeps the previous FileExtensionType, because it is only assigned on a lookup
                // hit.
                if (_file_name__sys != value)
                {
                    _file_name__sys = value;
                    FileExtension = Path.GetExtension(_file_name__sys);
                    // Path.GetExtension gives null for a null name, and looking up a null key
                    // throws. A name with no dot gives "", which misses the lookup.
                    if (ExtensionLookup.TryGetValue(FileExtension, out var extTypeValue))
                    {
                        FileExtensionType = extTypeValue;
                    }
                }
            }
        }

        /// <summary>
        /// The lookup ignores case, so ".XLSX" also maps to Excel.
        /// </summary>
        private readonly Dictionary<string, ExtensionType> ExtensionLookup = new Dictionary<string, ExtensionType>(StringComparer.OrdinalIgnoreCase)
        {
            { ".xls", ExtensionType.Excel },
            { ".xlsx", ExtensionType.Excel }
        };

        /// <summary>
        /// Full file extension extracted from the File Name of the Attachment
        /// </summary>
        public string FileExtension { get; private set; }

        /// <summary>
        /// Enum for supported file extension types, extracted from the File Name of the Attachment.  (See ExtensionType)
        /// </summary>
        public ExtensionType FileExtensionType { get; private set; }

        /// <summary>
        /// If included, the description of the Attachment.
        /// </summary>
        public string description__sys { get; set; }

        /// <summary>
        /// The property only has a setter, so the raw string cannot be read back; use CreatedDate
        /// instead.
        /// </summary>
        private string _created_date__sys;
        /// <summary>
        /// The original date of creation, provided in ISO-8601 format. For example: 2021-04-16T13:56:50.000Z
        /// </summary>
        public string created_date__sys
        {
            set
            {
                if (_created_date__sys != value)
                {
                    _created_date__sys = value;
                    // TryParse uses the current culture and, for a trailing "Z", converts to local
                    // time. Text that does not parse leaves CreatedDate as it was, which is null
                    // by default.
                    if (DateTime.TryParse(value, out var date))
                    {
                        CreatedDate = date;
                    }
                }
            }
        }

        private string _modified_date__sys;
        /// <summary>
        /// The date the Attachment was last modified, provided in ISO-8601 format. For example: 2021-04-16T13:56:50.000Z
        /// </summary>
        public string modified_date__sys
        {
            set
            {
                if (_modified_date__sys != value)
                {
                    _modified_date__sys = value;
                    // As with the created date, text that does not parse leaves LastModifiedDate
                    // unchanged rather than clearing it.
                    if (DateTime.TryParse(value, out var date))
                    {
                        LastModifiedDate = date;
                    }
                }
            }
        }

        /// <summary>
        /// The last modified date of the Attachment
        /// </summary>
        public DateTime? LastModifiedDate { get; private set; }

        /// <summary>
        /// The created date of the Attachment
        /// </summary>
        public DateTime? CreatedDate { get; private set; }

        /// <summary>
        /// The media type of the underlying data file
        /// </summary>
        public string format__sys { get; set; }

        /// <summary>
        /// The user who created the file
        /// </summary>
        public string created_by__sys { get; set; }

        /// <summary>
        /// The user who last modified the file
        /// </summary>
        public string modified_by__sys { get; set; }

        /// <summary>
        /// The size in bytes of the attachment file
        /// </summary>
        public int size__sys { get; set; }

        /// <summary>
        /// Attachment base64 encoded file body
        /// </summary>
        public string Body { get; set; }
    }
}
