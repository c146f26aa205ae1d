namespace SeltaVo.Model
{
    /// <summary>
    /// Picklist values of the consent objects; each member's name is the value as stored.
    /// </summary>
    public static class MobileEnum
    {
        // multichannel_consent__v.opt_type__v
        public enum OptTypeEnum
        {
            opt_in__v,
            opt_out__v,
            opt_in_pending__v
        }

        // consent_type__v.consent_restricted_to__v
        public enum ConsentRestrictedTo
        {
            marketing__v
        }
    }
}
