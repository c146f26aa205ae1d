/*
 * Declares the operations a presentation-sharing service offers: finding and filtering accounts,
 * checking product and key-message restrictions, getting short links, and creating and uploading
 * sent-message records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services;

public interface ISendPresentationDataService
{
    /// <summary>
    /// A static member on the interface itself, read as
    /// ISendPresentationDataService.AEShareMaxPresentations and fixed at 10 rather than supplied by
    /// implementations.
    /// </summary>
    public static int AEShareMaxPresentations => 10;
    public void CleanUp();
    public IList<EngageLinkApps> GetSharingApps();
    public List<string> AllowedProducts { get; }
    public List<string> RestrictedProducts { get; }
    public List<string> Segments { get; }
    public bool IsApprovedEmailShareAvailable(IEnumerable<LogicalPresentation> presentations);
    public Task<IEnumerable<Account>> RecentProfessionalAccounts();
    public Task<IEnumerable<Account>> SearchProfessionalAccounts(string searchText);
    public void FilterAccounts(HashSet<string> accountIds);
    public Task<Account> QueryAccount(string accountId);
    public Account GetAccount(string accountId);
    public Task<Address> GetAccountPrimaryAddress(string accountId);
    public Task<KeyMessageRestriction> AreKeyMessagesAllowed(string accountId, IList<LogicalKeyMessage> keyMessages);
    public Task<Dictionary<string, KeyMessageRestriction>> CheckKeyMessagesRestrictions(string accountId, IList<LogicalKeyMessage> keyMessages);
    public Task<ShortLinkResult> GetShortLink(LogicalPresentation pres, IList<LogicalPresentationSlide> slides, IList<LogicalKeyMessage> keyMessages, bool isWebsitePresentation, Account account);
    public sent_message__v CreateSentMessage(string accountId, IShareProperties props, ShortLinkResult shortLinkInfo, string sentViaPicklist);
    public void UploadCachedSentMessage(sent_message__v sentMessage);
    /// <summary>
    /// shortLinkResult is optional and defaults to null, so callers without a link can omit it.
    /// </summary>
    public Task UploadSentMessage(sent_message__v sentMessage, ShortLinkResult shortLinkResult = null);
    public Task<string> QueryField(string objectName, string fieldName, string id);
    public void SetErrorHandler(IServerError handler);
    public void AssignMCAIdToSentMessagesAndSave(string mcaId, List<sent_message__v> remoteClmSentMessages);
    public Task BuildAllowedProductCache(string accountId);
}
