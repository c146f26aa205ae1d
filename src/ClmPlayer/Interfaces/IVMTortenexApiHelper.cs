/*
 * Exposes field metadata lookup, success and error callbacks by function name, and current object
 * id lookup. It also provides doc-model and CCM translators and reverse CCM translation of a field
 * value.
 */
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.Interfaces;

public interface IVMTortenexApiHelper
{
    Task<VMTortenexApi.FieldInfo> GetField(string objectName, string fieldName);

    LogUtils Logger { get; }

    /// <summary>
    /// args defaults to null, so callers may omit extra arguments.
    /// </summary>
    void runErrorCallBack(string callBackFunctionName, int errorCode, string[] args = null);

    void runCallBack(string callBack, string v);

    Task<string> GetCurrentObjectId(string vaultObjectName, string objNameBeforeDocModeConversion);

    bool IsClmDocModelEnabled { get; }
    IClmDocModelTranslator ClmDocModelTranslator { get; }

    bool IsLegacyCRMContent { get; }

    ICcmTranslator CcmTranslator { get; }

    (bool Skip, string Value) TryReverseCcmTranslateValue(string vaultObjectName, VMTortenexApi.FieldInfo field, string fieldValue, string callback);
}
