/*
 * Exposes call context for the player: a group-call flag, child call ids and approved email calls.
 * It also supplies content-origin flags, session and server details, the call report id, and the
 * current presentation and key message.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;

namespace ClmPlayer.Utils;

public interface IDataUtils
{
    public bool IsGroupUniqueCall { get; }

    public IEnumerable<string> ChildCallIds { get; }

    public List<MCall> ApprovedEmailCalls { get; }

    bool IsLegacyCRMContent { get; }
    bool IsVaultCRMContent { get; }

    string GetSessionId();

    string GetServerUrl();

    string GetCallReportId();

    LogicalPresentation GetCurrentPresentation();

    LogicalKeyMessage GetCurrentKeyMessage();
}
