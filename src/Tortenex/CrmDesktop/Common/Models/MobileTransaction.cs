using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tortenex.CrmDesktop.Common.Models
{
    /// <summary>
    /// Result state of a sync transaction, serialized through DataContract members only.
    /// </summary>
    [DataContract]
    public class MobileTransaction
    {
        /// <summary>
        /// Boolean flags (IsNew_vod, IsChanged_vod, ...) are stored as this text in the local tables.
        /// </summary>
        public const string BOOL_TRUE = "true";
        public const string BOOL_FALSE = "false";

        private string? transactionId;
        private bool success;
        /// <summary>
        /// Not a DataMember and never exposed; only ResetTransaction writes it.
        /// </summary>
        private bool silentFail;
        private string? errorCode;
        private bool responseReceived;
        /// <summary>
        /// Starts as an empty list, but the setter and deserialization can make it null, so callers
        /// should check.
        /// </summary>
        private List<List<string>>? errors = [];
        private string? _vaultId;
        
        [DataMember]
        public string? TransactionId
        {
            get => transactionId;
            set => transactionId = value;
        }

        [DataMember]
        public List<List<string>>? Errors
        {
            get => errors;
            set => errors = value;
        }

        [DataMember]
        public virtual bool Success
        {
            get => success;
            set => success = value;
        }
       
        [DataMember]
        public string? ErrorCode
        {
            get => errorCode;
            set => errorCode = value;
        }
        
        [DataMember]
        public bool ResponseReceived
        {
            get => responseReceived;
            set => responseReceived = value;
        }

        [DataMember]
        public string? VaultId
        {
            get => _vaultId;
            set => _vaultId = value;
        }

        /// <summary>
        /// Resets internal state, clearing any accumulated error and
        /// resetting flags that indicate success, silent failure, associated error code, and
        /// response receipt, as well as the vault id.
        /// </summary>
        public virtual void ResetTransaction()
        {
            // Allocates a new list instead of clearing the old one, so any list a caller still
            // holds keeps its old errors. TransactionId is left unchanged.
            errors = new List<List<string>>();
            success = false;
            silentFail = false;
            errorCode = null;
            responseReceived = false;
            _vaultId = null;
        }
    }
}
