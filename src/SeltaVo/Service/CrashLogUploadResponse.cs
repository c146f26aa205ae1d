/*
 * Outcome of a crash log upload: unsupported, nothing found, success, failure.
 */
namespace SeltaVo.Service
{
    public enum CrashLogUploadResponse
    {
       NotSupported,
       NoCrashLogFilesFound,
       Success,
       Fail, 
    }
}
