using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// A record view model (call, order, consent capture, medical inquiry) that can send the account
    /// an approved-email receipt once the record is saved.
    /// </summary>
    public interface IEmailReceiptVM
    {
        /// <summary>The account's email addresses and the one chosen for the receipt.</summary>
        AccountEmailInfo AccountEmailInfo { get; }

        /// <summary>Whether settings, metadata and permissions allow a receipt for this record.</summary>
        bool IsEmailReceiptSupported { get; }
    }
}
