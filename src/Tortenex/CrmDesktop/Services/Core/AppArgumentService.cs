/*
 * Turns raw launch arguments into a ParsedAppArgumentCollection, then reads a single
 * ParsedAppArgument as one of three things: a session context built from its query parameters, a
 * custom app action chosen by the URI host and an Action parameter, or an activation target named
 * by the URI host. Each Try method assigns its out value on every path and reports success as a
 * bool. CleanSessionInformation masks token values so raw arguments can go to the log, and every
 * log call here passes the argument through it first. The injected logger is the only state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.CustomAppActions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Applications.Models.Core;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core;

public class AppArgumentService : IAppArgumentService, IService
{
    private readonly ILogWrapper _Logger;

    public AppArgumentService(ILogWrapper logger)
    {
        _Logger = logger;
    }

    public ParsedAppArgumentCollection ProcessArguments(IEnumerable<string> args)
    {
        // A null sequence stays null through the ?. and reaches the array overload unchanged.
        return ProcessArguments(args?.ToArray());
    }

    public ParsedAppArgumentCollection ProcessArguments(string[] args)
    {
        return new ParsedAppArgumentCollection(args);
    }

    public bool TryParseSessionContext(ParsedAppArgument parsedAppArgument, out ISessionContext sessionContext)
    {
        bool result = false;
        // Set before any check so the out value is SessionContext.Invalid on every failure path,
        // including null input and the caught exception below.
        sessionContext = SessionContext.Invalid;
        if (parsedAppArgument == null)
        {
            return result;
        }
        try
        {
            // Only activation-protocol arguments with at least one query parameter can carry a
            // session; anything else is logged with tokens masked and rejected.
            if (!parsedAppArgument.IsActivationProtocol || parsedAppArgument.ParameterCount == 0)
            {
                _Logger.Error("Invalid commandline startup parameter. " + CleanSessionInformation(parsedAppArgument.RawArgument));
                return result;
            }
            _Logger.Info("ParseMeetingRequest: " + CleanSessionInformation(parsedAppArgument.RawArgument));
            string meetingId = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.MeetingId);
            string accessToken = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.UserAccessToken);
            string refreshToken = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.UserRefreshToken);
            string userName = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.UserName);
            string baseApiUrl = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.BaseApiUrl);
            string userId = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.UserId);
            string sessionToken = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.SessionToken);
            string meetingContextUrl = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.MeetingContextUrl);
            string meetingContextRoot = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.MeetingContextContextRoot);
            string callId = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.CallId);
            string remoteMeetingId = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.RemoteMeetingId);
            string password = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.Password);
            string tortenexMeetingId = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.TortenexMeetingId);
            // A session token or a user id is enough; the meeting id and both access tokens may
            // all be empty and the context is still built.
            bool hasCredentials = !string.IsNullOrEmpty(sessionToken) || !string.IsNullOrEmpty(userId);
            if (!hasCredentials)
            {
                _Logger.Error("Invalid parameter. " + CleanSessionInformation(parsedAppArgument.RawArgument));
                return result;
            }
            // Access, refresh and session tokens are left out of this entry, and the password
            // shows only as *** when present or as empty when absent.
            _Logger.Info($"\r\nHostAppExecutionParms: \r\nmeetingId: {meetingId}\r\nusername: {userName}\r\nbaseApi: {baseApiUrl}\r\nuserId: {userId}\r\nmcserverurl: {meetingContextUrl}\r\nmccontextroot: {meetingContextRoot}\r\ncallId: {callId}\r\nremoteMeetingId: {remoteMeetingId}\r\npassword: {(string.IsNullOrEmpty(password) ? string.Empty : "***")}\r\ntortenexMeetingId: {tortenexMeetingId}\r\n");
            // The parameters are split between an authentication part and a meeting part; result
            // becomes true only after both are built.
            sessionContext = new SessionContext(AuthContext.Create(accessToken, refreshToken, userName, userId, baseApiUrl, meetingContextUrl, meetingContextRoot, string.Empty, sessionToken), MeetingContext.Create(meetingId, callId, remoteMeetingId, password, tortenexMeetingId));
            result = true;
        }
        catch (Exception ex)
        {
            // Any exception while reading parameters or building the contexts is logged and
            // becomes a false result.
            _Logger.Error(ex);
        }
        return result;
    }

    public bool TryParseCustomAppAction(ParsedAppArgument parsedAppArgument, out CustomAppAction customAppAction)
    {
        customAppAction = null;
        // The == true comparison sends a null argument to the else branch, where RawArgument is
        // read with ?. and so is logged as empty.
        if (parsedAppArgument?.IsCustomAppAction == true)
        {
            Uri uri = parsedAppArgument.CreateUri();
            // All three must succeed: the URI host names the target and the Action query value,
            // read without URL decoding, names the command; both match case-insensitively, so a
            // host of engage selects Engage.
            if (Enum.TryParse<CustomAppActionTarget>(uri.Host, ignoreCase: true, out var target) && parsedAppArgument.TryGetQueryParameter("Action", out var actionValue, decodeValue: false) && Enum.TryParse<CustomAppActionCommand>(actionValue, ignoreCase: true, out var command))
            {
                string userId = string.Empty;
                // The uid parameter is optional; the return value is ignored and the action is
                // built with whatever userId holds afterwards.
                parsedAppArgument.TryGetQueryParameter("uid", out userId, decodeValue: false);
                // Targets not listed here leave customAppAction null, so the method returns false
                // even though target and command parsed.
                switch (target)
                {
                    case CustomAppActionTarget.Engage:
                        customAppAction = new EngageCustomAppAction(target, command, userId);
                        break;
                    case CustomAppActionTarget.ClmMedia:
                    // Both targets build the same ClmMediaCustomAppAction; its constructor takes
                    // the presentation context before the media context id.
                    case CustomAppActionTarget.Cobrowse:
                        {
                            string clmUrl = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.ClmUrl);
                            string clmMediaContextId = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.ClmMediaContextId);
                            string clmPresentationContext = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.ClmPresentationContext);
                            customAppAction = new ClmMediaCustomAppAction(target, command, userId, clmUrl, clmPresentationContext, clmMediaContextId);
                            break;
                        }
                }
            }
            else
            {
                _Logger.Info($"TryParseCustomAppAction: target/action parse failed. uri.Host='{uri?.Host}', RawArgument='{CleanSessionInformation(parsedAppArgument.RawArgument)}'");
            }
        }
        else
        {
            _Logger.Info("TryParseCustomAppAction: IsCustomAppAction=false. RawArgument='" + CleanSessionInformation(parsedAppArgument?.RawArgument) + "'");
        }
        _Logger.Info($"TryParseCustomAppAction: result={customAppAction != null}, type={customAppAction?.GetType().Name}");
        return customAppAction != null;
    }

    public bool TryParseActivationAction(ParsedAppArgument parsedAppArgument, out AppActivationTarget dialogTarget)
    {
        bool result = false;
        if (parsedAppArgument is null)
        {
            dialogTarget = AppActivationTarget.Unknown;
            return result;
        }
        // For a null host or an unknown name Enum.TryParse returns false and leaves dialogTarget
        // at the enum's default value, which is not necessarily Unknown.
        if (Enum.TryParse<AppActivationTarget>(parsedAppArgument.CreateUri()?.Host, ignoreCase: true, out dialogTarget))
        {
            result = true;
        }
        return result;
    }

    public static string CleanSessionInformation(string protocolCommand)
    {
        string cleaned = protocolCommand;
        if (!string.IsNullOrWhiteSpace(protocolCommand) && (protocolCommand.Contains("?") || protocolCommand.Contains("#")))
        {
            int separatorIndex = (protocolCommand.Contains("?") ? protocolCommand.IndexOf('?') : protocolCommand.IndexOf('#'));
            string prefix = protocolCommand.Substring(0, separatorIndex);
            NameValueCollection paramLookup = HttpUtility.ParseQueryString(protocolCommand.Substring(separatorIndex + 1, protocolCommand.Length - separatorIndex - 1));
            EraseValue(paramLookup, "t");
            EraseValue(paramLookup, "e");
            EraseValue(paramLookup, "access_token");
            EraseValue(paramLookup, "refresh_token");
            cleaned = prefix + string.Join(string.Empty, (from x in paramLookup.AllKeys
                                                      select "&" + x + "=" + paramLookup[x]).ToArray());
            cleaned = cleaned.Replace("/&", "/?");
        }
        return cleaned;
    }

    private static void EraseValue(NameValueCollection paramLookup, string key)
    {
        if (paramLookup.AllKeys.Contains(key) && !string.IsNullOrWhiteSpace(paramLookup[key]))
        {
            paramLookup[key] = key;
        }
    }
}
