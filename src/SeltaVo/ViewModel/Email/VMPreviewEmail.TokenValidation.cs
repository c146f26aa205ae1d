/*
 * Resolves dotted email merge tokens such as "object.field.field" for the email preview, either by
 * translating their segments to vault names or by checking and labelling them against metadata and
 * stored records. TranslateObjectToken maps each segment through the ICcmTranslator, following
 * reference fields from object to object, and FindFieldFromToken builds on it to return the
 * definition of the path's last field. IsValidUnSubscribeToken, IsValidEmbeddedToken and
 * GetTokenLabel share one shape: translate with TranslateToken, split a known root prefix into
 * root name and field path, then switch on the root to find a record id and walk the path with
 * IsValidReferencePath or WalkReferencePathLabel. The record ids come from the account argument,
 * the current user, _templateId, _entryPointModule and EmailList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Metadata.SeltaVo.Metadata.VaultObject;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.Validation;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Email;

public partial class VMPreviewEmail : TortenexObservableObject
{
    /// <summary>
    /// Returns null for a null or empty token. Otherwise it strips the first "(...)" group,
    /// translates the root through ObjectToVault and each later segment through FieldToVault
    /// against the current object, and re-appends the stripped group at the end. After each field
    /// it looks the field up as a reference, and it moves to the referenced object only when that
    /// field is an Object type with a ReferenceTo. Otherwise the loop stops and any later segments
    /// are dropped, so "A.b.c(r)", where b is not a reference, becomes "A'.b'(r)".
    /// </summary>
    private string TranslateObjectToken(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }
        // Multi-token strings joined by ";;" are translated one piece at a time and then
        // re-joined. An empty piece recurses to null, and string.Join writes that as an empty
        // slot, so "a;;;;b" keeps its empty middle.
        if (token.Contains(";;"))
        {
            var parts = token.Split(new[] { ";;" }, System.StringSplitOptions.None);
            return string.Join(";;", parts.Select(p => TranslateObjectToken(p)));
        }
        // Group 1 captures the text between the first "(" and the next ")". Only this first match
        // is removed; any later parenthesised text stays in the token and is split on dots with
        // the rest.
        const string refPattern = @"\(([^)]*)\)";
        Regex reRef = new Regex(refPattern);
        Match refMatch = reRef.Match(token);
        var refFromLabel = string.Empty;
        if (refMatch.Success)
        {
            refFromLabel = refMatch.Groups[1].Value;
            // Remove the matched text from input
            token = token.Substring(0, refMatch.Index) + token.Substring(refMatch.Index + refMatch.Length);
        }
        // StringSplitOptions.None keeps empty segments, so "A..b" yields an empty field name,
        // which is passed to FieldToVault. Split always returns at least one element, so tokens[0]
        // exists.
        var tokens = token.Split('.', System.StringSplitOptions.None);
        var translatedLabels = new List<string>();

        // The translator is fetched from the service locator on every call, including once for
        // each recursive ";;" piece.
        var ccmTranslator = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICcmTranslator>();
        // Translate root object
        string currentObject = ccmTranslator.ObjectToVault(tokens[0]);
        translatedLabels.Add(currentObject);
        for (int i = 1; i < tokens.Length; i++)
        {
            string field = tokens[i];
            // Translate current field
            string translatedField = ccmTranslator.FieldToVault(currentObject, field);
            translatedLabels.Add(translatedField);
            // Find description for next object translation
            Field fieldDesc = ValidationHelpers.FindReferenceField(currentObject, translatedField);
            // Stopping here ends the path at the first field that does not lead to another object,
            // so the result only keeps segments that could be resolved through references.
            if (fieldDesc == null || fieldDesc.Type != FieldType.Object
                || string.IsNullOrEmpty(fieldDesc.ReferenceTo))
            {
                break;
            }
            // The next field is translated against the referenced object, not the root. For
            // example, with "A.b.c", c is looked up on b's ReferenceTo.
            currentObject = fieldDesc.ReferenceTo;
        }
        string result = string.Join(".", translatedLabels);

        if (!string.IsNullOrEmpty(refFromLabel))
        {
            result = result + "(" + refFromLabel + ")";
        }
        return result;
    }

    /// <summary>
    /// Works on the translated token. A single-segment token has no field, so it returns null.
    /// Every segment except the last must be an Object reference with a ReferenceTo, or the method
    /// returns null. The last segment is looked up with GetFieldDefn on whichever object the walk
    /// reached.
    /// </summary>
    private Field FindFieldFromToken(string token)
    {
        token = TranslateObjectToken(token);
        string[] tokens = token.Split('.', System.StringSplitOptions.None);
        if (tokens.Length > 1)
        {
            string rootObject = tokens[0];
            string[] referenceFields = new string[tokens.Length - 1];
            // referenceFields holds every segment after the root. For "A.b.c" that is ["b","c"]: b
            // is followed as a reference and c is looked up on b's target.
            System.Array.Copy(tokens, 1, referenceFields, 0, referenceFields.Length);
            string currentObject = rootObject;
            for (int i = 0; i < referenceFields.Length; i++)
            {
                string fieldName = referenceFields[i];
                if (i == referenceFields.Length - 1)
                {
                    return MetadataProvider.GetFieldDefn(currentObject, fieldName, false);
                }
                else
                {
                    Field referenceDesc = ValidationHelpers.FindReferenceField(currentObject, fieldName);
                    if (referenceDesc == null)
                    {
                        return null;
                    }
                    if (referenceDesc.Type != FieldType.Object
                        || string.IsNullOrEmpty(referenceDesc.ReferenceTo))
                    {
                        return null;
                    }
                    currentObject = referenceDesc.ReferenceTo;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Decides whether a token may appear in an unsubscribe link. Event management tokens are
    /// rejected outright. Other tokens are either simple label tokens, which are accepted without a
    /// lookup, or rooted paths whose record must exist and whose path must resolve.
    /// </summary>
    private bool IsValidUnSubscribeToken(string token, MAccount account)
    {
        if (IsEeventManagementToken(token))
        {
            return false;
        }

        //  The unsubscirbe token could have been translated.
        string translatedToken = TranslateToken(token);
        // Comparisons use the upper-cased copy so that prefix and root matching ignore case. The
        // split below uses translatedToken, so the record and field names keep their original
        // case.
        string upperToken = translatedToken.ToUpper();

        string rootName = string.Empty;
        string rootObject = string.Empty;
        var additionalPath = default(string[]);

        // For a rooted token, parts[0] is the root object name and parts[1] is its first field.
        // additionalPath is every segment after the root. For "account__v.owner__v.name__v",
        // rootName is "account__v", rootObject is "owner__v", additionalPath is
        // ["owner__v","name__v"] and upperToken becomes "ACCOUNT__V".
        if (upperToken.StartsWith("ACCOUNT__V.") || upperToken.StartsWith("USER__SYS.") ||
            upperToken.StartsWith("USER_DETAIL__V.") || upperToken.StartsWith("APPROVED_DOCUMENT__V.")
            )
        {
            var parts = translatedToken.Split('.', System.StringSplitOptions.None);
            if (parts == null || parts.Count() < 2)
            {
                return false;
            }
            rootName = parts[0];
            rootObject = parts[1];
            additionalPath = new string[parts.Length - 1];
            System.Array.Copy(parts, 1, additionalPath, 0, additionalPath.Length);
            upperToken = rootName.ToUpper();
        }

        switch (upperToken)
        {
            // Tokens without a recognised prefix are compared whole, so only these exact simple
            // tokens return true.
            case "ACCTITLE":
            case "ACCFNAME":
            case "ACCLNAME":
            case "USERNAME":
            case "ACCCREDENTIALS":
            case "USEREMAILADDRESS":
                return true;

            // Uses the single most recently modified user_detail__v row (ordered by modified date
            // descending, limit 1). If no such row exists, the token is invalid. The first field
            // must exist on user_detail__v before the same record is fetched again by id with that
            // field selected and the path is checked on it.
            case "USER_DETAIL__V":
                {
                    MUserDetail userDetail = null;
                    var local = DataServiceFactory.GetInstance();
                    local.ObjectName = "user_detail__v";
                    local.SelectFields = new HashSet<string>(
                        new string[] { "id", "approved_email_photo_url__v", "ownerid__v", "modified_date__v" });
                    local.OrderByClause = "order by datetime(modified_date__v) desc limit 1";
                    local.Execute(true);
                    var sObjects = local.GetSObjects();
                    if (sObjects != null && sObjects.Count > 0)
                    {
                        userDetail = sObjects[0] as MUserDetail;
                    }
                    if (userDetail == null)
                    {
                        return false;
                    }
                    if (MetadataProvider.DoesFieldExist(rootName, rootObject))
                    {
                        MUserDetail relatedUserDetail = DataServiceUtils.GetObjectFromId(rootName, userDetail.id,
                            new List<string>() { rootObject }, null) as MUserDetail;
                        if (relatedUserDetail != null)
                        {
                            return IsValidReferencePath(relatedUserDetail, additionalPath, true);
                        }
                    }
                }
                return false;
            

            // Each root takes its record id from a different source: the recipient account, the
            // signed-in user, or _templateId for the approved document. A null account or an empty
            // id makes the token invalid. Any exception while fetching or walking the path also
            // counts as invalid.
            case "ACCOUNT__V":
            case "APPROVED_DOCUMENT__V":
            case "USER__SYS":
                var objId = string.Empty;
                switch (upperToken)
                {
                    case "ACCOUNT__V":
                        objId = account?.id;
                        break;

                    case "USER__SYS":
                        objId = MetadataProvider.GetUserInfo().userId;
                        break;

                    case "APPROVED_DOCUMENT__V":
                        objId = _templateId;
                        break;

                    default:
                        break;
                }
                try
                {
                    if (string.IsNullOrEmpty(objId))
                    {
                        return false;
                    }
                    return IsValidReferencePath(DataServiceUtils.GetObjectFromId(rootName, objId), additionalPath, true);
                }
                catch
                {
                    return false;
                }

            default:
                return false;
        }
    }

    /// <summary>
    /// Decides whether a token may be embedded in the email body. It accepts more roots than the
    /// unsubscribe check, and simple tokens are checked by UtilsMethods.IsValidLabelToken instead
    /// of being accepted outright. Roots that pass the prefix test but have no case below, such as
    /// CALL2__V and APPROVED_DOCUMENT__V, reach default and are rejected.
    /// </summary>
    private bool IsValidEmbeddedToken(string token, MAccount account)
    {
        string translatedToken = TranslateToken(token);
        string upperToken = translatedToken.ToUpper();

        string rootName = string.Empty;
        string rootObject = string.Empty;
        var additionalPath = default(string[]);

        if (upperToken.StartsWith("ACCOUNT__V.") || upperToken.StartsWith("USER__SYS.") ||
            upperToken.StartsWith("MEDICAL_INQUIRY__V.") || upperToken.StartsWith("USER_DETAIL__V.") ||
            upperToken.StartsWith("CALL2__V.") || upperToken.StartsWith("EVENT_ATTENDEE__V.") ||
            upperToken.StartsWith("MEDICAL_EVENT__V.") || upperToken.StartsWith("APPROVED_DOCUMENT__V.") ||
            upperToken.StartsWith("ADDRESS__V."))
        {
            var parts = translatedToken.Split('.', System.StringSplitOptions.None);
            if (parts == null || parts.Count() < 2)
            {
                return false;
            }
            rootName = parts[0];
            rootObject = parts[1];
            additionalPath = new string[parts.Length - 1];
            System.Array.Copy(parts, 1, additionalPath, 0, additionalPath.Length);
            upperToken = rootName.ToUpper();
        }

        switch (upperToken)
        {
            case "ACCTITLE":
            case "ACCFNAME":
            case "ACCLNAME":
            case "USERNAME":
            case "ACCCREDENTIALS":
            case "USEREMAILADDRESS":
            case "PARENTCALLDATETIME":
                // The whole translated token is passed on, not the upper-cased copy used for
                // matching.
                return UtilsMethods.IsValidLabelToken(translatedToken);

            case "USER_DETAIL__V":
                {
                    MUserDetail userDetail = null;
                    var local = DataServiceFactory.GetInstance();
                    local.ObjectName = "user_detail__v";
                    local.SelectFields = new HashSet<string>(
                        new string[] { "id", "approved_email_photo_url__v", "ownerid__v", "modified_date__v" });
                    local.OrderByClause = "order by datetime(modified_date__v) desc limit 1";
                    local.Execute(true);
                    var sObjects = local.GetSObjects();
                    if (sObjects != null && sObjects.Count > 0)
                    {
                        userDetail = sObjects[0] as MUserDetail;
                    }
                    if (userDetail == null)
                    {
                        return false;
                    }
                    // This branch checks field existence through _metadataProvider. Otherwise it
                    // follows the same latest-user-detail lookup as the unsubscribe check.
                    if (_metadataProvider.DoesFieldExist(rootName, rootObject))
                    {
                        MUserDetail relatedUserDetail = DataServiceUtils.GetObjectFromId(rootName, userDetail.id,
                            new List<string>() { rootObject }, null) as MUserDetail;
                        if (relatedUserDetail != null)
                        {
                            return IsValidReferencePath(relatedUserDetail, additionalPath, true);
                        }
                    }
                }
                return false;

            case "ACCOUNT__V":
            case "USER__SYS":
            case "MEDICAL_INQUIRY__V":
                // Medical inquiry tokens are only valid when the preview was opened from the
                // MedicalInquiry entry point. In that case the inquiry id is the entry point's
                // SObjId.
                if (upperToken == "MEDICAL_INQUIRY__V")
                {
                    if (_entryPointModule == null || _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.MedicalInquiry)
                    {
                        return false;
                    }
                }
                var objId = string.Empty;
                switch (upperToken)
                {
                    case "ACCOUNT__V":
                        objId = account?.id;
                        break;

                    case "USER__SYS":
                        objId = _metadataProvider.GetUserInfo().userId;
                        break;

                    case "MEDICAL_INQUIRY__V":
                        objId = _entryPointModule?.SObjId;
                        break;

                    default:
                        break;
                }
                try
                {
                    if (string.IsNullOrEmpty(objId))
                    {
                        return false;
                    }
                    return IsValidReferencePath(DataServiceUtils.GetObjectFromId(rootName, objId), additionalPath, true);
                }
                catch
                {
                    return false;
                }
            // Medical event tokens need AllowMedicalEventTokens and the entry point's SObjId as
            // the event id. This branch has no try/catch, so an exception from the fetch or the
            // path walk reaches the caller.
            case "MEDICAL_EVENT__V":
                {
                    if (!AllowMedicalEventTokens())
                    {
                        return false;
                    }
                    string eventId = _entryPointModule?.SObjId;
                    if (string.IsNullOrEmpty(eventId))
                    {
                        return false;
                    }
                    SObject medicalEvent = DataServiceUtils.GetObjectFromId(rootName, eventId);
                    return IsValidReferencePath(medicalEvent, additionalPath, true);
                }
            case "EVENT_ATTENDEE__V":
                {
                    if (!AllowMedicalEventTokens())
                    {
                        return false;
                    }
                    // Without a recipient account no attendee is matched. The attendee is
                    // matched by that account in EmailList.
                    var accountInfo = EmailList.FirstOrDefault(x => account != null && x.Account.id == account.id);
                    if (accountInfo?.EventAttendee == null)
                    {
                        return false;
                    }

                    // The attendee id comes from the EmailList entry that matches the recipient
                    // account. Without that entry, or with no EventAttendee on it, the token was
                    // already rejected.
                    string attendeeId = accountInfo.EventAttendee.id;
                    SObject attendee = DataServiceUtils.GetObjectFromId(rootName, attendeeId);
                    return IsValidReferencePath(attendee, additionalPath, true);
                }
            // Address tokens need a recipient account, but no record is loaded. Only the first
            // field is checked for existence on the root, and the rest of the path is not
            // examined.
            case "ADDRESS__V":
                {
                    if (account == null)
                    {
                        return false;
                    }
                    return _metadataProvider.DoesFieldExist(rootName, rootObject);
                }
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the display label for a token, and an empty string whenever anything fails. Simple
    /// tokens map to fixed fields on account__v or user__sys, each giving its label or empty if the
    /// definition is missing. Rooted tokens fetch their record as in the validators and let
    /// WalkReferencePathLabel follow additionalPath to the label. ADDRESS__V is not in the prefix
    /// list here, so an address token falls to default.
    /// </summary>
    private string GetTokenLabel(string token, MAccount account)
    {
        string translatedToken = TranslateToken(token);
        string upperToken = translatedToken.ToUpper();

        string rootName = string.Empty;
        string rootObject = string.Empty;
        var additionalPath = default(string[]);

        if (upperToken.StartsWith("ACCOUNT__V.") ||
            upperToken.StartsWith("USER__SYS.") ||
            upperToken.StartsWith("MEDICAL_INQUIRY__V.") ||
            upperToken.StartsWith("USER_DETAIL__V.") ||
            upperToken.StartsWith("CALL2__V.") ||
            upperToken.StartsWith("EVENT_ATTENDEE__V.") ||
            upperToken.StartsWith("MEDICAL_EVENT__V.") ||
            upperToken.StartsWith("APPROVED_DOCUMENT__V."))
        {
            var parts = translatedToken.Split('.', System.StringSplitOptions.None);
            if (parts == null || parts.Count() < 2)
            {
                return string.Empty;
            }
            rootName = parts[0];
            rootObject = parts[1];
            additionalPath = new string[parts.Length - 1];
            System.Array.Copy(parts, 1, additionalPath, 0, additionalPath.Length);
            upperToken = rootName.ToUpper();
        }
        switch (upperToken)
        {
            case "ACCTITLE":
                return _metadataProvider.GetFieldDefn("account__v", "salutation__v", true)?.Label ?? string.Empty;
            case "ACCFNAME":
                return _metadataProvider.GetFieldDefn("account__v", "first_name_cda__v", true)?.Label ?? string.Empty;
            case "ACCLNAME":
                return _metadataProvider.GetFieldDefn("account__v", "last_name_cda__v", true)?.Label ?? string.Empty;
            case "ACCCREDENTIALS":
                return _metadataProvider.GetFieldDefn("account__v", "credentials__v", true)?.Label ?? string.Empty;
            case "USERNAME":
                return _metadataProvider.GetFieldDefn("user__sys", "name__v", true)?.Label ?? string.Empty;
            case "USEREMAILADDRESS":
                return _metadataProvider.GetFieldDefn("user__sys", "email__sys", true)?.Label ?? string.Empty;
            case "USER_DETAIL__V":
                {
                    // label stays empty unless a user detail record is found, the first field
                    // exists, and the refetched record is an MUserDetail.
                    var label = string.Empty;
                    MUserDetail userDetail = null;
                    var local = DataServiceFactory.GetInstance();
                    local.ObjectName = "user_detail__v";
                    local.SelectFields = new HashSet<string>(
                        new string[] { "id", "approved_email_photo_url__v", "ownerid__v", "modified_date__v" });
                    local.OrderByClause = "order by datetime(modified_date__v) desc limit 1";
                    local.Execute(true);
                    var sObjects = local.GetSObjects();
                    if (sObjects != null && sObjects.Count > 0)
                    {
                        userDetail = sObjects[0] as MUserDetail;
                    }
                    if (userDetail == null)
                    {
                        return label;
                    }
                    if (_metadataProvider.DoesFieldExist(rootName, rootObject))
                    {
                        MUserDetail relatedUserDetail = DataServiceUtils.GetObjectFromId(rootName, userDetail.id,
                            new List<string>() { rootObject }, null) as MUserDetail;
                        if (relatedUserDetail != null)
                        {
                            return WalkReferencePathLabel(relatedUserDetail, additionalPath);
                        }
                    }
                    return label;
                }
            case "ACCOUNT__V":
            case "USER__SYS":
            case "MEDICAL_INQUIRY__V":
            case "APPROVED_DOCUMENT__V":
                // Outside the MedicalInquiry entry point, inquiry tokens have no label.
                if (upperToken == "MEDICAL_INQUIRY__V")
                {
                    if (_entryPointModule == null || _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.MedicalInquiry)
                    {
                        return string.Empty;
                    }
                }
                var objId = string.Empty;
                switch (upperToken)
                {
                    case "ACCOUNT__V":
                        objId = account?.id;
                        break;

                    case "USER__SYS":
                        objId = _metadataProvider.GetUserInfo().userId;
                        break;

                    case "MEDICAL_INQUIRY__V":
                        // Unlike the validator, which reads SObjId directly, the inquiry id here
                        // comes from ResolveEntryPointSobjId.
                        objId = ResolveEntryPointSobjId("medical_inquiry__v", new[] { "medical_inquiry__v" });
                        break;

                    case "APPROVED_DOCUMENT__V":
                        // The template id also serves as the approved document record id.
                        objId = _templateId;
                        break;

                    default:
                        break;
                }
                try
                {
                    if (string.IsNullOrEmpty(objId))
                    {
                        return string.Empty;
                    }
                    SObject referenceObject = DataServiceUtils.GetObjectFromId(rootName, objId);
                    return WalkReferencePathLabel(referenceObject, additionalPath);
                }
                catch
                {
                    return string.Empty;
                }
            case "MEDICAL_EVENT__V":
                {
                    // This gate is looser than in the validators: the label is still produced when
                    // medical event tokens are not allowed, as long as the entry point is Email.
                    // For example, with AllowMedicalEventTokens false, an Email entry point
                    // continues while a CALL entry point returns empty.
                    if (!AllowMedicalEventTokens() && _entryPointModule?.EntryPoint != ApprovedEmailEntryPoint.Email)
                    {
                        return string.Empty;
                    }
                    string eventId = ResolveEntryPointSobjId("medical_event__v", new[] { "medical_event__v" });
                    if (string.IsNullOrEmpty(eventId))
                    {
                        return string.Empty;
                    }
                    SObject medicalEvent = DataServiceUtils.GetObjectFromId(rootName, eventId);
                    return WalkReferencePathLabel(medicalEvent, additionalPath);
                }
            case "EVENT_ATTENDEE__V":
                {
                    if (!AllowMedicalEventTokens())
                    {
                        return string.Empty;
                    }
                    // The attendee is matched by the account argument. With a null account no
                    // entry matches and the label is empty.
                    var accountInfo = EmailList.FirstOrDefault(x => account != null && x.Account.id == account.id);
                    if (accountInfo?.EventAttendee == null)
                    {
                        return string.Empty;
                    }

                    string attendeeId = accountInfo.EventAttendee.id;
                    SObject attendee = DataServiceUtils.GetObjectFromId(rootName, attendeeId);
                    return WalkReferencePathLabel(attendee, additionalPath);
                }
            // Call tokens only have a label for the CALL, MSTeams, RemoteMeeting, CLM and Email
            // entry points. Because this gate returns when _entryPointModule is null, the later
            // EntryPoint reads cannot meet a null module.
            case "CALL2__V":
                if (upperToken == "CALL2__V")
                {
                    if (_entryPointModule == null || 
                        (_entryPointModule.EntryPoint != ApprovedEmailEntryPoint.CALL &&
                         _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.MSTeams &&
                         _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.RemoteMeeting &&
                         _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.CLM &&
                         _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.Email))
                    {
                        return string.Empty;
                    }
                }
                // CALL and Email resolve the call id under the "call__v" key. The meeting entry
                // points below resolve it under their own keys.
                if (_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.CALL ||
                    _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email)
                {
                    var objCallId = ResolveEntryPointSobjId("call2__v", new[] { "call__v" });
                    try
                    {
                        SObject referenceObject = DataServiceUtils.GetObjectFromId(rootName, objCallId);
                        return WalkReferencePathLabel(referenceObject, additionalPath);
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    var objCallId = ResolveEntryPointSobjId("call2__v", new[]
                    {
                        "microsoft_teams_meeting_invite__v", "clm__v", "remote_meeting__v",
                    });
                    // Get label from attendee call record
                    if (_entryPointModule.Param1 != null && !(_entryPointModule.Param1 as VMCallReport).IsPersonCall())
                    {
                        // For a call that is not a person call, the label is read from the call
                        // record of the attendee whose account matches this.Account (the view
                        // model's property, not the account argument). That record is fetched from
                        // call2__v by the attendee's own call id. If no attendee matches, the call
                        // resolved from the entry point is used instead.
                        var vmCallReport = _entryPointModule.Param1 as VMCallReport;
                        var currAttendee = vmCallReport?.Attendees.FirstOrDefault(x => x.IsAccount
                            && this.Account != null && x.Entity is MAccount entityAccount
                            && entityAccount.id == this.Account.id);
                        if (currAttendee != null)
                        {
                            try
                            {
                                SObject referenceAttendee = DataServiceUtils.GetObjectFromId("call2__v", currAttendee.AttendeeCall.Call.id);
                                return WalkReferencePathLabel(referenceAttendee, additionalPath);
                            }
                            catch
                            {
                                return string.Empty;
                            }
                        }
                        else
                        {
                            try
                            {
                                SObject referenceObject = DataServiceUtils.GetObjectFromId(rootName, objCallId);
                                return WalkReferencePathLabel(referenceObject, additionalPath);
                            }
                            catch
                            {
                                return string.Empty;
                            }
                        }
                    }
                    else
                    {
                        // Person calls, and entry points without Param1, read the label from the
                        // call resolved from the entry point.
                        try
                        {
                            SObject referenceObject = DataServiceUtils.GetObjectFromId(rootName, objCallId);
                            return WalkReferencePathLabel(referenceObject, additionalPath);
                        }
                        catch
                        {
                            return string.Empty;
                        }
                    }
                }
            // Unrecognised tokens and roots without a case here, including ADDRESS__V, have no
            // label.
            default:
                return string.Empty;
        }
    }
}
