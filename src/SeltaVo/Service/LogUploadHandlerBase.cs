/*
 * Base for the log upload handlers. Its constructor rejects a null caller, logger or message
 * manager with ArgumentNullException and stores them in protected fields.
 */
using SeltaVo.Auth;
using SeltaVo.Settings;

namespace SeltaVo.Service
{
  public abstract class LogUploadHandlerBase
  {
    /// <summary>
    /// Subclasses use it for the sync id, URLs, request building and status checks.
    /// </summary>
    protected readonly ICommFuncCallerEx _commFuncCaller;
    protected readonly IAuthLogger _logger;
    protected readonly ITortenexMessageManager _messageManager;

    protected LogUploadHandlerBase(ICommFuncCallerEx commFuncCaller, IAuthLogger logger, ITortenexMessageManager messageManager)
    {
      if (commFuncCaller == null)
      {
        throw new System.ArgumentNullException(nameof(commFuncCaller));
      }
      if (logger == null)
      {
        throw new System.ArgumentNullException(nameof(logger));
      }
      if (messageManager == null)
      {
        throw new System.ArgumentNullException(nameof(messageManager));
      }
      _commFuncCaller = commFuncCaller;
      _messageManager = messageManager;
      _logger = logger;
    }
  }
}
