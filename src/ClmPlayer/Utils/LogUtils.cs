using NLog;
using System;

namespace ClmPlayer.Utils;

/// <summary>
/// The CLM player's logger: writes through NLog under this class's name, as the app's LogWrapper does.
/// </summary>
public class LogUtils : ILogUtils
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public Logger Logger => _logger;

    public void Info(string msg)
    {
        _logger.Info(msg);
    }

    public void Error(string msg)
    {
        _logger.Error(msg);
    }

    public void WriteException(Exception ex)
    {
        _logger.Error(ex, "Exception: " + ex?.Message + ". Stack Trace: " + ex?.StackTrace);
    }
}
