namespace MelneDor.Common.Applications.Models
{
    /// <summary>
    /// State flags shared by record objects.
    /// </summary>
    public interface ISObjectInfo
    {
        /// <summary>
        /// Id field, which is the salesforce object id and system id;
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Id field for mobile validation purposes;
        /// </summary>
        string MobileId { get; set; }

        /// <summary>
        /// When true indicates the salesforce object represented by this record has been deleted
        /// </summary>
        bool IsDeleted { get; set; }

        /// <summary>
        /// When true indicates the record is a new, unsaved record
        /// </summary>
        bool IsNew { get; set; }

        /// <summary>
        /// When true indicates the record has been modified
        /// </summary>
        bool IsChanged { get; set; }
    }
}
