/*
 * Collects the outcome of creating a share link and composes the text and ID to share from it.
 * ShareableLink picks the short or long link by ShareType and, for presentations, prepends a
 * message template and appends ISI and PI footer lines. ShareablePresentationId prefers a
 * transactional ID over the presentation's own. InitIsiPi stores the ISI and PI links and hands
 * this object to a lazily resolved IsiPiDataService.
 */
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services;

using System.Collections.Generic;

public class ShortLinkResult
{
    private IIsiPiDataService _isiPiDataService;
    public string               SentMessageMobileId { get; set; }
    public string               ShortLink { get; set; }
    public string               LongLink { get; set; }
    public string               PreviewLink { get; set; }
    public IsiPiLink            ISI { get; private set; }
    public IsiPiLink            PI { get; private set; }
    public bool                 IsSentMessageUploaded { get; set; }
    public ShortLinkStatus      Status { get; set; }
    public LogicalPresentation  ClmPresentation { get; set; }
    public IList<LogicalKeyMessage> AllKeyMessages { get; set; }
    public string               TransactionalPresentationId { get; set; }
    public PresentationShortUrlResult ShortUrlResult { get; set; }
    public SendPresentationType ShareType { get; set; }
    public string               ShareableLink
    {
        get
        {
            var link = string.Empty;
            // Share types not listed below leave the link empty.
            switch (ShareType)
            {
                case SendPresentationType.RemoteClm:
                case SendPresentationType.RemoteClmInviteOnly:
                    link = ShortLink;
                    break;
                case SendPresentationType.Link:
                    link = LongLink;
                    break;
                case SendPresentationType.Presentation:
                    link = ShortLink;
                    if (MessageTemplate != null)
                    {
                        // Example: template text "Hi" and ShortLink "s" give "Hi", a blank line,
                        // then "s".
                        link = MessageTemplate.message_template_text__v + "\r\n\r\n" + ShortLink;
                    }
                    // Footer lines are added only when a footer and both links are set; each pairs
                    // the footer's text with that link's ShareableLink.
                    if (SelectedIsiPiFooter != null && ISI != null && PI != null)
                    {
                        link += $"\r\n\r\n{SelectedIsiPiFooter.ISI.text__v} {ISI.ShareableLink}\r\n{SelectedIsiPiFooter.PI.text__v} {PI.ShareableLink}";
                    }
                    break;
            }
            return link;
        }
    }
    public message_template__v  MessageTemplate { get; set; }
    public IsiPiFooter SelectedIsiPiFooter { get; set; }
    /// <summary>
    /// Resolved from the service locator on first use and cached in the field afterwards.
    /// </summary>
    public IIsiPiDataService     IsiPiDataService => _isiPiDataService ?? (_isiPiDataService = ServiceLocator.Current.GetInstance<IIsiPiDataService>());
    public bool InitIsiPi(IsiPiLink isi, IsiPiLink pi)
    {
        // Exactly one link supplied is rejected without changing state; both null is accepted and
        // clears ISI and PI.
        if ((isi == null && pi != null) || (isi != null && pi == null))
        {
            return false;
        }

        ISI = isi;
        PI = pi;
        IsiPiDataService.Init(this);

        return true;
    }

    public IRemoteClmSession RemoteClmSession { get; set; }
    
    public string ShareablePresentationId
    {
        get
        {
            var presentationId = string.Empty;
            // Whitespace-only IDs are skipped; with neither ID present the result is an empty
            // string.
            if (!string.IsNullOrWhiteSpace(TransactionalPresentationId))
            {
                presentationId = TransactionalPresentationId;
            }
            else if (ClmPresentation != null && !string.IsNullOrWhiteSpace(ClmPresentation.Id))
            {
                presentationId = ClmPresentation.Id;
            }
            return presentationId;
        }
    }
}
