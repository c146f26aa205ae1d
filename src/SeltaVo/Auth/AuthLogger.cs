using SeltaVo.Service;
using GlobalLogger = SeltaVo.Service.Logger;

namespace SeltaVo.Auth
{
    /// <summary>
    /// Thin adapter over the static SeltaVo.Service.Logger. Every method passes its arguments
    /// through unchanged, with no filtering or formatting.
    /// </summary>
    public class AuthLogger : IAuthLogger
    {
        public void Critical(string tag, string message)
        {
            GlobalLogger.Critical(tag, message);
        }

        public void Debug(string tag, string message)
        {
            GlobalLogger.Debug(tag, message);
        }

        public void Error(string tag, string message)
        {
            GlobalLogger.Error(tag, message);
        }

        public void Info(string tag, string message)
        {
            GlobalLogger.Info(tag, message);
        }

        public void Warn(string tag, string message)
        {
            GlobalLogger.Warn(tag, message);
        }

        public void WriteException(string tag, System.Exception ex)
        {
            GlobalLogger.WriteException(tag, ex);
        }
    }
}
