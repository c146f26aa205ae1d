/*
 * Base class for handlers that answer JavaScript running in a web view. It holds one error message
 * and code, set by setError. It forwards callbacks either straight to a WebView2 through
 * JavaScriptHelpers or through an IJavaScriptHelpersManager, using the "postMessage" function by
 * default. GetErrorMsg and GetFailJsonResponse build the error JSON, and the latter is virtual so
 * subclasses can add fields. The class also offers object and field checks against an
 * IMetadataProvider that the service locator supplies when each instance is built. Error callbacks
 * send nothing unless setError has stored a non-empty message first.
 */
using System.Text;
using CommonServiceLocator;
using HtmlAgilityPack;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;

namespace SeltaVo.Utils.JavaScriptHandler;

public class MyInsightsJavaScriptHelpers
{
    protected const string RESPONSE_DATA_HEADER_ARG_NAME = "data";
    protected const string RESPONSE_DATA_ID_ARG_NAME = "id";
    /// <summary>
    /// Holds the whole fail-response JSON built by setError, or a caller's literal message. isError
    /// tests only whether it is non-empty.
    /// </summary>
    protected string? _errorMsg;
    protected int _errorCode;
    protected EntryPoints _entryPoint;
    protected const string SUCCESS_FIELDNAME       = "success";
    protected const string MESSAGEID_FIELDNAME     = "messageId";
    protected MHTMLReport _htmlReport;
    /// <summary>
    /// Resolved in every instance's initializer, including the geolocation common helper. The
    /// service locator must therefore be configured before any helper is constructed.
    /// </summary>
    protected readonly IMetadataProvider metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public MyInsightsJavaScriptHelpers() { }

    public MyInsightsJavaScriptHelpers(EntryPoints entryPoint, MHTMLReport htmlReport)
    {
        _entryPoint = entryPoint;
        _htmlReport = htmlReport;
    }

    /// <summary>
    /// An explicit message is stored as given. Otherwise the code is formatted with four digits for
    /// the message lookup, while the plain code goes into the fail response. For example, 12 looks
    /// up "0012" and reports "12", and 0 looks up "0000" and reports "0".
    /// </summary>
    protected void setError(int errorCode, string[]? errorArgs = null, string? errorMsg = null, Dictionary<string, object>? additionalValues = null)
    {
        if (!string.IsNullOrEmpty(errorMsg))
        {
            _errorMsg = errorMsg;        
        }
        else
        {
            // A null args array becomes one empty string, so the message lookup always receives at
            // least one argument.
            errorArgs ??= [string.Empty];
            _errorMsg = GetFailJsonResponse(GetErrorMsg(errorCode.ToString("D4"), errorArgs), errorCode.ToString(), additionalValues);
        }
        // The code is stored on both branches, even when a literal message was supplied.
        _errorCode = errorCode;
    }

    protected bool isError()
    {
        return !string.IsNullOrEmpty(_errorMsg);
    }

    protected void runSuccessCallBack(WebView2 webView, string callBack)
    {
        // The success payload is built from an empty dictionary, so the callback carries no data
        // fields.
        var success_json = JavaScriptHelpers.GetSuccessJsonResponse(new Dictionary<string, string>());
        RunCallBack(webView, callBack, success_json);
    }

    /// <summary>
    /// This overload and the two that follow do nothing when no error is set. A call before
    /// setError is therefore silent.
    /// </summary>
    protected void runErrorCallBack(WebView2 webview, string callBack)
    {
        if (isError())
        {
            RunCallBack(webview, callBack, _errorMsg);
        }
    }

    /// <summary>
    /// Virtual, and always targets the page's "postMessage" function.
    /// </summary>
    protected virtual void runErrorCallBack(IJavaScriptHelpersManager javaScriptHelpersManager)
    {
        if (isError())
        {
            javaScriptHelpersManager.RunCallBack("postMessage", _errorMsg);
        }
    }

    protected void runErrorCallBack(string callBack, IJavaScriptHelpersManager javaScriptHelpersManager)
    {
        if (isError())
        {
            javaScriptHelpersManager.RunCallBack(callBack, _errorMsg);
        }
    }

    public virtual string GetFailJsonResponse(string msg, string errorCode, Dictionary<string, object>? additionalValues = null)
    {
        return JavaScriptHelpers.GetFailJsonResponse(msg, errorCode, additionalValues);
    }

    public string GetErrorMsg(string errorCode, string[] args)
    {
        return JavaScriptHelpers.GetErrorMsg(errorCode, args);
    }

    /// <summary>
    /// These RunCallBack overloads are marked async but contain no await. They run synchronously
    /// and return void, so callers cannot await them or catch their exceptions through a task.
    /// </summary>
    public virtual async void RunCallBack(WebView2 webView, string callBackFunctionname, string callBackArg)
    {
        JavaScriptHelpers.RunCallBack(webView, callBackFunctionname, callBackArg);
    }

    public virtual async void RunCallBack(string callBackFunctionname, string callBackArg, IJavaScriptHelpersManager javaScriptHelpersManager)
    {
        javaScriptHelpersManager.RunCallBack(callBackFunctionname, callBackArg);
    }

    public virtual async void RunCallBack(string callBackFunctionname, StringBuilder? callBackArg, IJavaScriptHelpersManager javaScriptHelpersManager)
    {
        javaScriptHelpersManager.RunCallBack(callBackFunctionname, callBackArg);
        callBackArg = null;
    }

    public virtual async void RunCallBack(string callBackArg, IJavaScriptHelpersManager javaScriptHelpersManager)
    {
        javaScriptHelpersManager.RunCallBack("postMessage", callBackArg);
    }

    protected virtual global::Metadata.SeltaVo.Metadata.VaultObject.Field? getFieldDefn(string objectName, string fldName)
    {
        // The field name is passed before the object name, which is the reverse of this method's
        // own parameter order.
        return metadata.GetObjectField(fldName, objectName, false);
    }

    protected virtual bool doesObjectExist(string objectName)
    {
        IMetadataProviderCommon metadataProvider = metadata;
        return metadataProvider.GetDescribeObjectResult(objectName, null) != null;
    }

    /// <summary>
    /// Creatable requires both the describe result's Creatable flag and an existing "mobile_id__v"
    /// field on the object.
    /// </summary>
    protected virtual bool isObjectCreateable(string objectName)
    {
        IMetadataProviderCommon metadataProvider = metadata;
        var objectDescribeResult = metadataProvider.GetDescribeObjectResult(objectName, null);
        return objectDescribeResult != null && objectDescribeResult.Creatable && metadata.DoesFieldExist(objectName, "mobile_id__v");
    }

    /// <summary>
    /// Updateable checks only the describe result's Editable flag. No field check is applied here.
    /// </summary>
    protected virtual bool isObjectUpdateable(string objectName)
    {
        IMetadataProviderCommon metadataProvider = metadata;
        var objectDescribeResult = metadataProvider.GetDescribeObjectResult(objectName, null);
        return objectDescribeResult != null && objectDescribeResult.Editable;
    }

    protected virtual bool isFieldCreateable(string objectName, string fieldName)
    {
        var fieldDescribeResult = getFieldDefn(objectName, fieldName);
        // Null when the field is not found, which makes it count as not creatable.
        return fieldDescribeResult != null && fieldDescribeResult.Creatable;
    }

    public string GetRealSobjectName(string sObjName)
    {
        return SObjectBuilder.GetRealSobjectName(sObjName);
    }
}
