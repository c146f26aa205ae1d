namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Why a key message is blocked: by product, by segment, or not at all.
    /// </summary>
    public enum KeyMessageRestriction
    {
        NoRestriction,
        ProductRestriction,
        SegmentRestriction,
        // The names the send/share view models read the same restrictions under.
        None = NoRestriction,
        NotRestricted = NoRestriction,
        ProductRestricted = ProductRestriction,
        SegmentRestricted = SegmentRestriction
    }
}
