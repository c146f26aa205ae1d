/*
 * Uploads a log entry and returns a bool. The entry is typed either by EngageLogMessageType or by
 * process and description. Both forms take up to five optional parameters, plus a call id or an
 * object name.
 */
using MelneDor.Common.Applications.Metadata;

namespace MelneDor.Common.Applications.Interfaces;

public interface IEngageLogUploadService
{
    Task<bool> UploadLog(EngageLogMessageType logMessageType, string param1 = null, string param2 = null,
        string param3 = null, string param4 = null, string param5 = null, string callId = null);

    Task<bool> UploadLog(string process, string description, string param1 = null, string param2 = null,
        string param3 = null, string param4 = null, string param5 = null, string objectName = null);
}
