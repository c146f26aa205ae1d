/*
 * Supplies a fixed IShareProperties for the account selector's Init. Only the key message list
 * comes from the caller; the presentation, slides, strings, send type and website flag are
 * constant empty or default values.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;

namespace Tortenex.CrmDesktop.ViewModels.Controls;

public class FullClientAccountSelectorProps : IShareProperties
{
    private IList<LogicalKeyMessage> _keyMessages;

    /// <summary>
    /// Wraps a new MCLMPresentation, with null for the other two constructor arguments.
    /// </summary>
    private LogicalPresentation _presentation = new(new MCLMPresentation(), null, null);

    public LogicalPresentation Presentation => _presentation;
    private IList<LogicalPresentationSlide> _slides = new List<LogicalPresentationSlide>();
    public IList<LogicalPresentationSlide> Slides => _slides;
    public IList<LogicalKeyMessage> AllKeyMessages => _keyMessages;
    public string ThumbnailPath => "";
    public SendPresentationType SendType => SendPresentationType.NONE;
    public string Link => "";
    public string CallId => "";
    public string UserId => "";
    public bool IsWebsitePresentation => false;
    public FullClientAccountSelectorProps(IList<LogicalKeyMessage> keyMessages) :base()
    {
        _keyMessages = keyMessages;
    }
}
