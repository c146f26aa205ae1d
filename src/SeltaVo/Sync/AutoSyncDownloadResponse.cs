/*
 * Models the JSON reply of an automatic sync download as read by Newtonsoft.Json: a status, a
 * message, a list of data items and paging metadata. Each data item carries a context and event id
 * plus objects; each object holds an action and records, and each record holds a list of
 * name/value fields. Failures are built in code through CreateFail, and IsSuccess looks only at
 * Status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace SeltaVo.Sync
{
    public class AutoSyncDownloadResponse
    {
        /// <summary>
        /// Data starts as an empty list, so a response built in code, as by CreateFail, or parsed
        /// from JSON with no data key can be looped over without a null check.
        /// </summary>
        public AutoSyncDownloadResponse()
        {
            Data = new List<DataItem>();
        }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public List<DataItem> Data { get; set; }

        [JsonProperty("meta")]
        public DownloadMetadata Metadata { get; set; }

        public static AutoSyncDownloadResponse CreateFail()
        {
            return new AutoSyncDownloadResponse { Status = "FAILURE" };
        }

        public static AutoSyncDownloadResponse CreateFail(HttpStatusCode statusCode)
        {
            return new AutoSyncDownloadResponse { Status = "FAILURE", StatusCode = statusCode };
        }

        /// <summary>
        /// No JsonProperty attribute ties this to a key; the second CreateFail fills it with the
        /// HTTP status of the failure, and otherwise it stays null.
        /// </summary>
        public HttpStatusCode? StatusCode { get; set; }
        /// <summary>
        /// Only the exact string FAILURE counts as failure, so a null or missing status or any
        /// other value reads as success.
        /// </summary>
        public bool IsSuccess => Status != "FAILURE";

        public class DataItem
        {
            [JsonProperty("context")]
            public string Context { get; set; }

            [JsonProperty("contextId")]
            public string ContextId { get; set; }

            [JsonProperty("contextDetails")]
            public string ContextDetails { get; set; }

            [JsonProperty("eventId")]
            public long EventId { get; set; }

            [JsonProperty("objects")]
            public List<DataObject> Objects { get; set; }

            [JsonProperty("objectRecordsCount")]
            public int ObjectRecordsCount { get; set; }

            [JsonProperty("summary")]
            public Summary Summary { get; set; }
        }

        public class DataObject
        {
            public DataObject()
            {
                Records = new List<Record>();
            }

            [JsonProperty("type")]
            public string ObjectType { get; set; }

            [JsonProperty("action")]
            public string Action { get; set; }

            [JsonProperty("records")]
            public List<Record> Records { get; set; }

            /// <summary>
            /// This is a case-sensitive match on DELETE; any other action, or a null one, gives
            /// false.
            /// </summary>
            public bool IsDeleteAction()
            {
                return Action == "DELETE";
            }
        }

        public class Record
        {
            public Record()
            {
                Fields = new List<DataField>();
            }

            [JsonProperty("fields")]
            public List<DataField> Fields { get; set; }
        }

        public class DataField
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// Declared as object, so the runtime type follows the JSON token, for example long for
            /// an integer, string for text, or a JObject for a nested object.
            /// </summary>
            [JsonProperty("value")]
            public object Value { get; set; }
        }

        public class Summary
        {
            [JsonProperty("objects")]
            public int objects { get; set; }

            [JsonProperty("records")]
            public int records { get; set; }

            [JsonProperty("failures")]
            public int failures { get; set; }
        }

        public class DownloadMetadata
        {
            [JsonProperty("first")]
            public bool First { get; set; }

            [JsonProperty("last")]
            public bool Last { get; set; }

            [JsonProperty("totalPages")]
            public int TotalPages { get; set; }

            [JsonProperty("totalElements")]
            public int TotalElements { get; set; }

            [JsonProperty("size")]
            public int Size { get; set; }

            [JsonProperty("pageNumber")]
            public int PageNumber { get; set; }

            [JsonProperty("numberOfElements")]
            public int NumberOfElements { get; set; }

            [JsonProperty("delayToNextRequest")]
            public int DelayToNextRequest { get; set; }
        }
    }
}
