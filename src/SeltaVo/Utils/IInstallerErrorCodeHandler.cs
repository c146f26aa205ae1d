/*
 * Maps an error-code string to a message string.
 */
namespace SeltaVo.Utils
{
    public interface IInstallerErrorCodeHandler
    {
        string GetErrorMessage(string errorCode);
    }
}
