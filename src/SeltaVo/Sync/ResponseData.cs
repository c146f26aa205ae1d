/*
 * Carries the outcome of one request: success and retry flags, the HTTP status, and an in-memory
 * body buffer created with the object. ResetMemStream rewinds the buffer to its start for reading,
 * and Dispose releases it while swallowing any error.
 */
using System;
using System.IO;
using System.Net;

namespace SeltaVo.Sync
{
    public class ResponseData : IDisposable
    {
        public bool IsSuccess { get; set; }
        public bool IsRetryError { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public MemoryStream? MemStream { get; }

        public ResponseData()
        {
            MemStream = new();
        }

        public void ResetMemStream()
        {
            MemStream?.Seek(0, SeekOrigin.Begin);
        }

        public void Dispose()
        {
            try
            {
                MemStream?.Dispose();
            }
            catch
            {
            }
        }
    }
}
