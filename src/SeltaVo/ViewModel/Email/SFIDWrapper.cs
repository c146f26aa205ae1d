using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// The id length that the send-email helpers compare a record id against to tell a mobile id
    /// from a server id.
    /// </summary>
    public static class SFIDWrapper
    {
        public const int MIN_SFID_LENGTH = ConstantsUtilities.SF_SMARTID_LENGTH;
    }
}
