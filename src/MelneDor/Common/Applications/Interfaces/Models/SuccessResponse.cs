namespace MelneDor.Common.Applications.Interfaces.Models
{
    /// <summary>
    /// Result of a record creation, as returned by the service.
    /// </summary>
    public class SuccessResponse
    {
        public bool Success { get; set; }  // Indicates whether the record creation was successful
        public string Id { get; set; }     // The ID of the created record
        public string Errors { get; set; } // Error messages, if success is false
    }
}
