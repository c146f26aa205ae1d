using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SeltaVo.Sync
{
    /// <summary>
    /// The upload reply from the server. Status, message and data are read from JSON, while
    /// ServerTime and HTMLError have no JSON attribute and are filled in by client code.
    /// </summary>
    public class MobileTransactionUploadResponse
    {
        /// <summary>
        /// Response status that is populated in MobileTransactionUploaderBaseAPI when uploading is complete.
        /// This is used to figure out if the entire upload sync was successful.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public MobileTransactionData Data { get; set; }

        /// <summary>
        /// Null when no server time is set.
        /// </summary>
        public DateTime? ServerTime { get; set; }

        /// <summary>
        /// Holds the HTTP status of a failed call, or 600 for the failure case the uploader handles
        /// separately. It defaults to 0 when none is set.
        /// </summary>
        public int HTMLError { get; set; }

        /// <summary>
        /// A failure with no HTTP status, so HTMLError stays 0 and the uploader's status-code
        /// branches do not match it.
        /// </summary>
        public static MobileTransactionUploadResponse CreateFail()
        {
            return new MobileTransactionUploadResponse { Status = "FAILURE" };
        }

        /// <summary>
        /// The status passed in here selects the uploader's 401, 404 or 600 handling.
        /// </summary>
        public static MobileTransactionUploadResponse CreateFail(int htmlError)
        {
            return new MobileTransactionUploadResponse { Status = "FAILURE" , HTMLError = htmlError};
        }

        public class MobileTransactionData
        {

            /// <summary>
            /// Transactions starts as an empty list, so code reading a newly built instance can
            /// loop over it without a null check. JSON that explicitly sets null replaces the list.
            /// </summary>
            public MobileTransactionData()
            {
                Transactions = new List<MobileTransaction>();
            }

            /// <summary>
            /// The identifier for this upload process.
            /// </summary>
            [JsonProperty("jobId")]
            public string JobId { get; set; }

            /// <summary>
            /// The string representation of the status of this upload process.
            /// </summary>
            [JsonProperty("jobStatus")]
            public string JobStatus { get; set; }


            /// <summary>
            /// The timestamp – including timezone, “-04:00”, for example – for when the job was started.
            /// </summary>
            [JsonProperty("timestamp")]
            public string TimeStamp { get; set; }

            /// <summary>
            /// The total number of transaction groups in the batch request.
            /// </summary>
            [JsonProperty("totalTransactions")]
            public int TotalTransactions { get; set; }


            /// <summary>
            /// The number of transactions that have been processed. 
            /// When the jobStatus is JOB_COMPLETE, this will equal totalTransactions. 
            /// When the jobStatus is
            /// JOB_IN_PROGRESS, this will equal the number of transactions that the server has processed so far.
            /// </summary>
            [JsonProperty("completedTransactions")]
            public int CompletedTransactions { get; set; }

            /// <summary>
            /// The number of transactions that failed. If completedTransactions
            /// equals totalTransactions and jobStatus shows JOB_COMPLETE but
            /// failedTransactions is greater than zero, it means the entire upload process
            /// completed with one or more errors. This does not indicate an entire upload
            /// failure – it indicates that the upload process finished with one or more
            /// records not stored properly, but other records may have successfully been
            /// stored.
            /// </summary>
            [JsonProperty("failedTransactions")]
            public int FailedTransactions { get; set; }

            /// <summary>
            /// The URL of another API endpoint. The URL that is returned is an API
            /// endpoint that the device can call to get the status of this process.
            /// </summary>
            [JsonProperty("url")]
            public string Url { get; set; }

            /// <summary>
            /// This is a list of transaction objects which is identical to the list in
            /// the original details returned by the server in response to the sync
            /// request. However, depending on jobStatus, some data may be missing from
            /// some transactions. For example, this property will only be present when
            /// jobStatus is set to JOB_COMPLETE, otherwise null will be returned.
            /// If jobStatus is set to JOB_COMPLETE, those transactions which were
            /// committed to the CRM server successfully will have a populated status
            /// property whose value is set to True and no error will be present (if an update failed,
            /// a field-level error will be populated).
            /// </summary>
            [JsonProperty("transactions")]
            public List<MobileTransaction> Transactions { get; set; }


            /// <summary>
            /// Represents all of the information about a single CallReport and its related
            /// objects.
            /// </summary>
            public class MobileTransaction
            {
                /// <summary>
                /// Objects starts as an empty list for the same reason as Transactions.
                /// </summary>
                public MobileTransaction()
                {
                    Objects = new List<MobileTransactionObject>();
                }

                /// <summary>
                /// The transaction’s identifier. This is always generated on the mobile
                /// device. Once a transaction has been successfully committed to the CRM
                /// server, the transaction identifier on the mobile device is updated to be one
                /// that matches the CRM identifier of the call report. Calling objects may be
                /// committed to the CRM server in different times, depending on the structure
                /// of the CRM Object Group.
                /// </summary>
                [JsonProperty("id")]
                public string Id { get; set; }

                /// <summary>
                /// This is a list of the objects (call, call detail, etc...) that were in the
                /// transaction. For each object in the transaction, whether an upload succeeded
                /// or not, the response should contain the object.
                /// </summary>
                [JsonProperty("objects")]
                public List<MobileTransactionObject> Objects { get; set; }


                /// <summary>
                /// Represents a mobile upload transaction object
                /// </summary>
                public class MobileTransactionObject
                {
                    /// <summary>
                    /// Errors starts as an empty list, but Fields is not initialized and stays null
                    /// when the JSON omits it.
                    /// </summary>
                    public MobileTransactionObject()
                    {
                        Errors = new List<MobileTransactionError>();
                    }

                    /// <summary>
                    /// The UID of the object in the CRM server.
                    /// Note that when the type is lock, the id will be ignored as this call is only meant to lock all of the records that match a particular relationship record.
                    /// </summary>
                    [JsonProperty("id")]
                    public string Id { get; set; }

                    /// <summary>
                    /// The API name of the object.
                    /// </summary>
                    [JsonProperty("name")]
                    public string Name { get; set; }

                    /// <summary>
                    /// Whether or not this object was committed to the CRM server
                    /// successfully.
                    /// </summary>
                    [JsonProperty("success")]
                    public bool Success { get; set; }

                    /// <summary>
                    /// Whether or not this object was created on the CRM server.
                    /// </summary>
                    [JsonProperty("created")]
                    public bool Created { get; set; }

                    /// <summary>
                    /// The mobile UUID which was originally generated. This is present only if
                    /// created is true. Once the post has been successfully committed to the CRM
                    /// server, this value is initially set to the value of the id property. Once receipt
                    /// of the response has been acknowledged by the tablet, this is field cleaned
                    /// up.
                    /// </summary>
                    [JsonProperty("savedId")]
                    public string SavedId { get; set; }


                    /// <summary>
                    /// This is a list of any errors with any of the fields on the object
                    /// </summary>
                    [JsonProperty("errors")]
                    public List<MobileTransactionError> Errors { get; set; }

                    /// <summary>
                    /// The object's field values as name and value string pairs. This is null when
                    /// absent from the response.
                    /// </summary>
                    [JsonProperty("fields")]
                    public List<MobileTransactionField> Fields { get; set; }
                        
                    public class MobileTransactionError
                    {
                        /// <summary>
                        /// The error message
                        /// </summary>
                        [JsonProperty("message")]
                        public string Message { get; set; }

                        /// <summary>
                        /// A single word that describes the error.
                        /// </summary>
                        [JsonProperty("statusCode")]
                        public string StatusCode { get; set; }

                        /// <summary>
                        /// The names of the fields that the error applies to.
                        /// </summary>
                        [JsonProperty("fields")]
                        public string[] Fields { get; set; }
                    }

                    public class MobileTransactionField
                    {
                        [JsonProperty("name")]
                        public string Name { get; set; }

                        [JsonProperty("value")]
                        public string Value { get; set; }
                    }


                }
            }
        }
    }
}
