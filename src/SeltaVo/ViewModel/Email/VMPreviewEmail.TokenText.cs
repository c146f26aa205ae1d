/*
 * Turns email-template merge tokens into text for a preview, and runs the bracketed one-row
 * queries that custom-content tokens carry. GetTokenText chooses a branch by token name. Some
 * branches read the recipient account or the current user directly. Others resolve a record ID
 * from the entry-point context, fetch that record and pass the remaining path to
 * WalkReferencePath, or build Zoom, signature and date/time text. ResolveCustomContentToken parses
 * a SELECT…FROM…WHERE…ORDER BY string, translates names through the CCM translator and checks the
 * fields against metadata. It then fills {{Object.field}} placeholders through
 * ResolveWhereClauseTokens and ResolveWhereClauseEmbeddedToken, and ResolveCustomContentValue
 * reads the single result. GetAddressFieldValue serves both paths, and its null sentinel becomes
 * an IS NULL or IS NOT NULL comparison in a WHERE clause.
 */
using global::Metadata.SeltaVo.Metadata.VaultObject;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.ValroNor.Wrappers;
using MelneDor.Common;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.MVVM.Core.ViewModel;
using SeltaVo.Repository;
using SeltaVo.Resources;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Converter;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// View model for the VMPreviewEmail.xaml view
    /// </summary>
    public partial class VMPreviewEmail :TortenexObservableObject
    {
        /// <summary>
        /// Resolves one token for one recipient; fmtString is passed on to WalkReferencePath, the
        /// Zoom text builders and the parent-call date format. Unknown tokens, missing context and
        /// most lookup failures give string.Empty. Some simple field branches hand back the stored
        /// value as is, which can itself be null.
        /// </summary>
        private string GetTokenText(string token, MAccount account, string fmtString = null)
        {
            // Return the first non-empty alternative when the token lists several
            if (token.Contains(";;"))
            {
                // Each alternative recurses through the full method, so translation and every
                // branch below apply to it. For example, "ACCTITLE;;ACCFNAME" gives the salutation
                // and falls back to the first name when that is empty. StringSplitOptions.None
                // keeps empty pieces, and they are tried in order like the rest.
                foreach (string sToken in token.Split(new string[] { ";;" }, StringSplitOptions.None))
                {
                    var sTokenText = GetTokenText(sToken, account, fmtString);
                    if (!string.IsNullOrEmpty(sTokenText))
                    {
                        return sTokenText;
                    }
                }

                // Reached only when every alternative produced null or empty text.
                return string.Empty;
            }

            // Translate the token for any CCM mappings
            var translatedToken = TranslateToken(token);

            // The upper-case copy is used only for prefix checks and switch matching, while
            // translatedToken keeps its case, so object and field names passed to queries are not
            // altered.
            var upperTransToken = translatedToken.ToUpper();
            var apiObject = string.Empty;
            var apiObjField = string.Empty;
            string[] apiFields = null;
            // An object-qualified token has the form Object.field[.more]. For
            // "Account__v.owner__v.name__v", apiObject is "Account__v", apiObjField is "owner__v",
            // apiFields is ["owner__v","name__v"] and the switch then keys on "ACCOUNT__V".
            if (upperTransToken.StartsWith("ACCOUNT__V.")
            || upperTransToken.StartsWith("USER__SYS.")
            || upperTransToken.StartsWith("MEDICAL_INQUIRY__V.")
            || upperTransToken.StartsWith("USER_DETAIL__V.")
            || upperTransToken.StartsWith("CALL2__V.")
            || upperTransToken.StartsWith("EVENT_ATTENDEE__V.")
            || upperTransToken.StartsWith("MEDICAL_EVENT__V.")
            || upperTransToken.StartsWith("APPROVED_DOCUMENT__V.")
            || upperTransToken.StartsWith("ADDRESS__V."))
              
            {
                var apiSplit = translatedToken.Split('.');
                if (apiSplit == null || apiSplit.Count() < 2)
                {
                    return string.Empty;
                }

                apiObject = apiSplit[0];
                apiObjField = apiSplit[1];

                // apiFields holds every segment after the object, so WalkReferencePath can follow
                // reference fields past the first one.
                apiFields = new string[apiSplit.Length - 1];
                Array.Copy(apiSplit, 1, apiFields, 0, apiFields.Length);

                // From here on the switch matches only the object name, not the field path.
                upperTransToken = apiObject.ToUpper();
            }

            switch (upperTransToken)
            {
                case "ACCTITLE":
                    // The stored salutation is passed to CheckPickListVal together with the
                    // account's object name and the field name taken from the lambda.
                    return account != null 
                        ? CheckPickListVal(account.SObjName, account.ReflectiveGetFieldName(() => account.salutation__v), account.salutation__v) 
                        : string.Empty;
                case "ACCFNAME":
                    return account != null ? account.first_name_cda__v : string.Empty;
                case "ACCLNAME":
                    return account != null ? account.last_name_cda__v : string.Empty;
                case "ACCCREDENTIALS":
                    // When credentials__v is null, the result is empty and CheckPickListVal is not
                    // called.
                    return account == null || account.credentials__v == null 
                        ? string.Empty 
                        : CheckPickListVal(account.SObjName, account.ReflectiveGetFieldName(() => account.credentials__v), account.credentials__v);
                case "USERNAME":
                    return _metadataProvider.GetUserInfo().userFullName;
                case "USEREMAILADDRESS":
                    return _metadataProvider.GetUserInfo().userEmail;
                // Both tokens share a query for the user_detail__v row with the latest
                // modified_date__v. No WHERE clause is set, so the row is simply the newest one
                // the data service returns.
                case "USER_DETAIL__V":
                case "USERPHOTO":
                    var userPhoto = string.Empty;
                    MUserDetail mUserDetail = null;
                    IDataService mdService = DataServiceFactory.GetInstance();
                    mdService.ObjectName = "user_detail__v";
                    mdService.SelectFields = new HashSet<string>{"id", "approved_email_photo_url__v", "ownerid__v", "modified_date__v"};
                    // The limit travels inside the order-by text, the same pattern every query in
                    // this file uses.
                    mdService.OrderByClause=$"order by datetime(modified_date__v) desc limit 1";
                    mdService.Execute(true);
                    var mdSObjs = mdService.GetSObjects();
                    if (mdSObjs != null && mdSObjs.Count > 0)
                    {
                        // A first row that is not an MUserDetail leaves mUserDetail null, and the
                        // result is empty.
                        mUserDetail = mdSObjs[0] as MUserDetail;
                    }
                    if (mUserDetail == null)
                    {
                        return userPhoto;
                    }
                    // USERPHOTO returns an img tag whose alt text carries the "[AE_IMAGE]" marker
                    // and the logged-in user's id, but only when the photo URL is set.
                    if ("USERPHOTO".Equals(upperTransToken))
                    {
                        if (!string.IsNullOrEmpty(mUserDetail.approved_email_photo_url__v))
                        {
                            userPhoto = string.Format("<img src=\"{0}\" alt=\"[AE_IMAGE]{1}\" />", mUserDetail.approved_email_photo_url__v, MUser.LoginUser.id);
                        }
                    }
                    else
                    {
                        // For USER_DETAIL__V only the first field segment is read. The field must
                        // exist in metadata, and the record is re-fetched by id with just that
                        // field; deeper path segments are not walked.
                        if (_metadataProvider.DoesFieldExist(apiObject, apiObjField))
                        {
                            MUserDetail mUserDetailFS = DataServiceUtils.GetObjectFromId(apiObject, mUserDetail.id, new List<string> { apiObjField }) as MUserDetail;
                            if (mUserDetailFS != null)
                            {
                                object value = mUserDetailFS.GetValue(apiObjField);
                                if (value != null)
                                {
                                    userPhoto = value.ToString();
                                }
                            }
                        }
                    }
                    return userPhoto;
                case "TIMEZONE":
                    return TimeZoneShortName;
                case "USER__SYS":
                case "ACCOUNT__V":
                case "MEDICAL_INQUIRY__V":
                case "APPROVED_DOCUMENT__V":
                    // Medical inquiry tokens resolve only from the MedicalInquiry or Email entry
                    // points; a null entry-point module also gives empty.
                    if (upperTransToken == "MEDICAL_INQUIRY__V" &&
                        (_entryPointModule == null || (_entryPointModule.EntryPoint != ApprovedEmailEntryPoint.MedicalInquiry
                         && _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.Email)))
                    {
                        return string.Empty;
                    }

                    var sObjId = string.Empty;                    
                    switch (upperTransToken)
                    {
                        // The record ID comes from a different source per object: the recipient
                        // account, the current user id, the entry-point context for medical
                        // inquiries, or the template id for approved documents.
                        case "ACCOUNT__V":
                            {
                                var accountForToken = account;          
                                sObjId = accountForToken == null ? null : accountForToken.id;
                                break;
                            }
                        case "USER__SYS":
                            sObjId = _metadataProvider.GetUserInfo().userId;
                            break;
                        case "MEDICAL_INQUIRY__V":
                            sObjId = ResolveEntryPointSobjId("medical_inquiry__v", "medical_inquiry__v");
                            break;
                        case "APPROVED_DOCUMENT__V":
                            sObjId = _templateId;
                            break;
                    }

                    // Both an empty ID and any exception from the lookup or the path walk give
                    // empty text, so one bad token does not stop the preview.
                    try
                    {
                        // If still unresolved for any reason, return empty without querying
                        if (string.IsNullOrEmpty(sObjId))
                        {
                            return string.Empty;
                        }
                        var sObj = DataServiceUtils.GetObjectFromId(apiObject, sObjId);
                        return WalkReferencePath(sObj, apiFields, fmtString);
                    }
                    catch
                    {
                        return string.Empty;
                    }
                case "MEDICAL_EVENT__V":
                    {
                        // With medical-event tokens disabled, the token still resolves when the
                        // entry point is Email. The null-conditional makes a missing module count
                        // as not Email. This branch has no try/catch, so lookup exceptions reach
                        // the caller.
                        if (!AllowMedicalEventTokens())
                        {
                            if (_entryPointModule?.EntryPoint != ApprovedEmailEntryPoint.Email) return string.Empty;
                        }
                        var meId = ResolveEntryPointSobjId("medical_event__v", "medical_event__v");
                        if (string.IsNullOrEmpty(meId)) return string.Empty;
                        var meObj = DataServiceUtils.GetObjectFromId(apiObject, meId);
                        return WalkReferencePath(meObj, apiFields, fmtString);
                    }
                case "EVENT_ATTENDEE__V":
                    {
                        if (!AllowMedicalEventTokens()) return string.Empty;
                        // The event attendee is taken from the EmailList entry whose account id
                        // matches this recipient; with no match or no attendee, the result is
                        // empty.
                        var recipInfo = EmailList.FirstOrDefault(x => x.Account.id == account.id);
                        var eaObj = recipInfo == null ? null : recipInfo.EventAttendee;
                        if (eaObj == null) return string.Empty;
                        var eaId = eaObj.id;
                        var mEaObj = DataServiceUtils.GetObjectFromId(apiObject, eaId);
                        return WalkReferencePath(mEaObj, apiFields, fmtString);
                    }
                case "INSERTSIGNATURE":
                    {
                        // Embeds the per-recipient attendee signature (base64 PNG) as an inline image.
                        if (!AllowMedicalEventTokens()) return string.Empty;
                        // The result is empty when medical-event tokens are disabled, no recipient
                        // entry matches, or the attendee has no signature. The alt text carries
                        // the attendee id after the "[AE_IMAGE]" marker.
                        var recipInfo = EmailList.FirstOrDefault(x => x.Account.id == account.id);
                        var ea = recipInfo == null ? null : recipInfo.EventAttendee;
                        if (ea == null || string.IsNullOrEmpty(ea.signature__v)) return string.Empty;
                        return string.Format("<img src=\"data:image/png;charset=utf-8;base64,{0}\" alt=\"[AE_IMAGE]{1}\">",
                            ea.signature__v, ea.id);
                    }
                case "CALL2__V":
                    // Call tokens are allowed from the CALL, MSTeams, RemoteMeeting, CLM and Email
                    // entry points; a null module gives empty.
                    if (upperTransToken == "CALL2__V" &&
                        (_entryPointModule == null || (_entryPointModule.EntryPoint != ApprovedEmailEntryPoint.CALL
                         && _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.MSTeams
                         && _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.RemoteMeeting
                         && _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.CLM
                         && _entryPointModule.EntryPoint != ApprovedEmailEntryPoint.Email)))
                    {
                        return string.Empty;
                    }

                    // CALL and Email entry points pass the candidate names call2__v, call__v, the
                    // Teams invite and the remote meeting to ResolveEntryPointSobjId. The other
                    // allowed entry points pass clm__v in place of call__v.
                    if (this._entryPointModule.EntryPoint == ApprovedEmailEntryPoint.CALL
                        || this._entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email)
                    {
                        var sId = ResolveEntryPointSobjId(
                            "call2__v",
                            "call__v",
                            "microsoft_teams_meeting_invite__v",
                            "remote_meeting__v");
                        try
                        {
                            // sId is not checked for empty here; any failure from the lookup or
                            // the walk is caught and gives empty.
                            var sObj = DataServiceUtils.GetObjectFromId(apiObject, sId);
                            return WalkReferencePath(sObj, apiFields, fmtString);
                        }
                        catch
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        var sId = ResolveEntryPointSobjId(
                            "call2__v",
                            "microsoft_teams_meeting_invite__v",
                            "clm__v",
                            "remote_meeting__v");

                        // For a call report that is not a person call, the attendee whose entity
                        // matches this view model's Account property is looked up. When found, its
                        // own child call is used instead of the entry-point call.
                        if (this._entryPointModule.Param1 != null && !((VMCallReport)this._entryPointModule.Param1).IsPersonCall())
                        {
                            var callReport = this._entryPointModule.Param1 as VMCallReport;
                            var callEntity = callReport?.Attendees
                                .FirstOrDefault(x => x.IsAccount && this.Account != null && (x.Entity as MAccount)?.id == this.Account.id);
                            if (callEntity != null)
                            {
                                try
                                {
                                    // The attendee call is fetched by its id under the fixed
                                    // object name call2__v, not apiObject.
                                    var sObj = DataServiceUtils.GetObjectFromId(
                                        "call2__v",
                                        callEntity.AttendeeCall.Call.id);
                                    return WalkReferencePath(sObj, apiFields, fmtString);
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
                                    var sObj = DataServiceUtils.GetObjectFromId(apiObject, sId);
                                    return WalkReferencePath(sObj, apiFields, fmtString);
                                }
                                catch
                                {
                                    return string.Empty;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                var sObj = DataServiceUtils.GetObjectFromId(apiObject, sId);
                                return WalkReferencePath(sObj, apiFields, fmtString);
                            }
                            catch
                            {
                                return string.Empty;
                            }
                        }
                    }

                case "INSERTZOOMDIALINNUMBERS":
                    // Both the dial-in numbers and the meeting details must be loaded. fmtString
                    // is handed to ZoomLocalTranslations as the text to fill, and trailing
                    // whitespace is trimmed from the result.
                    if (this._dialInNumbers == null || this._meetingDetails == null)
                    {
                        return string.Empty;
                    }
                    
                    return ZoomLocalTranslations.GetTranslatedPhoneText(
                            fmtString,
                            this._dialInNumbers.DialInNumbers,
                            this._meetingDetails.ZoomMeetingId)
                        .TrimEnd();

                case "INSERTENGAGEANDZOOMJOINURL":
                    if (this._meetingDetails == null)
                    {
                        return string.Empty;
                    }

                    // The call for this recipient can be null, in which case a null participant
                    // URL and a null meeting id are passed on to the URL builder.
                    var mCallForMeeting = this.getMCallFromAccount(account);

                    return ZoomLocalTranslations.GetTranslatedUrlText(
                            fmtString,
                            mCallForMeeting?.cobrowse_url_participant__v,
                            mCallForMeeting?.tortenex_remote_meeting_id__v,
                            this._meetingDetails.MeetingPass,
                            this._meetingDetails.ZoomJoinToken,
                            this._meetingDetails.ZoomMeetingId)
                        .TrimEnd();

                case "PARENTCALLDATETIME":
                    // The null-conditional makes a missing entry-point module fail every
                    // comparison, so the result is empty.
                    if (this._entryPointModule?.EntryPoint != ApprovedEmailEntryPoint.RemoteMeeting
                        && this._entryPointModule?.EntryPoint != ApprovedEmailEntryPoint.MSTeams
                        && this._entryPointModule?.EntryPoint != ApprovedEmailEntryPoint.CALL
                        && this._entryPointModule?.EntryPoint != ApprovedEmailEntryPoint.Email)
                    {
                        return string.Empty;
                    }

                    // The token is skipped when the call date/time field is not defined on
                    // call2__v.
                    if (this._metadataProvider.GetFieldDefn("call2__v", "call_datetime__v") == null)
                    {
                        return string.Empty;
                    }

                    var callId = ResolveEntryPointSobjId(
                        "call2__v",
                        "call__v",
                        "microsoft_teams_meeting_invite__v",
                        "remote_meeting__v");

                    if (string.IsNullOrEmpty(callId))
                    {
                        return string.Empty;
                    }

                    // The entry-point call is fetched first, then replaced by its parent. The
                    // parent is found by server id when set, otherwise by mobile id. A call with
                    // neither parent field is used as is.
                    var remMeetCall = DataServiceUtils.GetObjectFromId("call2__v", callId) as MCall;

                    if (remMeetCall == null)
                    {
                        return string.Empty;
                    }

                    // Find the parent call2__v object
                    if (!string.IsNullOrEmpty(remMeetCall.parent_call__v))
                    {
                        remMeetCall = DataServiceUtils.GetObjectFromId("call2__v", remMeetCall.parent_call__v) as MCall;
                    }
                    else if (!string.IsNullOrEmpty(remMeetCall.parent_call_mobile_id__v))
                    {
                        remMeetCall = DataServiceUtils.GetObjectFromMobileId("call2__v", remMeetCall.parent_call_mobile_id__v) as MCall;
                    }

                    if (remMeetCall == null)
                    {
                        return string.Empty;
                    }

                    // Return the converted DateTime value if there's no format string
                    if (string.IsNullOrWhiteSpace(fmtString))
                    {
                        var converter = new VMValueToViewConverter();
                        var nameSpace = string.Format("{0}.{1}", "call2__v", "call_datetime__v");
                        // With no format string, the converter renders the value under the
                        // parameter "call2__v.call_datetime__v".
                        var convertedValue = converter.Convert(remMeetCall, typeof(string), nameSpace, string.Empty);

                        if (convertedValue == null)
                        {
                            return string.Empty;
                        }

                        return convertedValue.ToString();
                    }

                    // The format is checked before the date/time's presence, so an invalid format
                    // string shows the red error span even when the call has no date/time.
                    var format = AEDateFormatHelper.GenerateValidFormatString(fmtString, true, true);
                    if (format == null)
                    {
                        // The message comes from the approved-email catalog, with the English text
                        // as a fallback, and is placed inline as red HTML in the preview.
                        var errorMsg = MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_APPROVEDEMAIL_ERROR_DATETIME_FORMAT_TOKEN,
                                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                                "Error: Invalid date/time format token");

                        return $"<span style=\"color:red;\">{errorMsg}</span>";
                    }

                    if (!remMeetCall.call_datetime__v.HasValue)
                    {
                        return string.Empty;
                    }

                    // Formatting uses LocalizationUtils.Culture rather than the thread culture.
                    return remMeetCall.call_datetime__v.Value.ToString(format, LocalizationUtils.Culture);

                case "ADDRESS__V":
                {
                    // Only the first field segment is used. Both "no address" (null) and "field is
                    // null" (the sentinel) become empty text here.
                    var addrValue = this.GetAddressFieldValue(apiObjField, account);
                    return (addrValue == null || addrValue == _sqlNullSentinel) ? string.Empty : addrValue;
                }

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the value of a single address field from the account's primary address.
        /// Returns <c>null</c> when there is no primary address/account/field.
        /// Returns <see cref="_sqlNullSentinel"/> when the record exists but the field is null.
        /// </summary>
        private string GetAddressFieldValue(string fieldName, MAccount account)
        {
            // Null is returned without querying when there is no account or no field name.
            if (account == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            try
            {
                var svc = DataServiceFactory.GetInstance();
                svc.ObjectName = "address__v";
                svc.SelectFields = new HashSet<string> { "id", fieldName, "primary_cda__v" };
                // Single quotes in the id are doubled so the value stays a valid SQL string
                // literal.
                svc.WhereClause = $"account__v = '{account.id.Replace("'", "''")}'";
                // Sorting primary_cda__v descending puts a primary address first, and limit 1
                // keeps one row. An account whose addresses carry no primary flag still yields one
                // of them.
                svc.OrderByClause = "order by primary_cda__v desc limit 1";
                svc.Execute(true);
                var sobjs = svc.GetSObjects();
                // A row that is not an MAddress makes Cast throw; the catch turns that into null.
                var addrs = sobjs == null ? null : sobjs.Cast<MAddress>().ToList();
                if (addrs == null || addrs.Count == 0)
                {
                    return null;
                }

                // A matching record exists, but the requested field may still be null.
                // Return the sentinel so callers can distinguish "no address" from "field is blank".
                return addrs[0].GetValue(fieldName)?.ToString() ?? _sqlNullSentinel;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses the query between the first '[' and the closing ']' (or "]:Required"), resolves
        /// names and placeholders, and runs it for one row. It returns null for malformed text or
        /// an exception. When the select field is unknown, a WHERE field is inaccessible, the order
        /// field is invalid or a placeholder fails, it returns a token with no results. For
        /// example, "X[select name__v from product__v where id = '{{Account__v.id}}']:Required"
        /// yields the sql "select name__v from product__v where id = '{{Account__v.id}}'".
        /// </summary>
        private CustomContentToken ResolveCustomContentToken(string tokenContents, MAccount account)
        {
            try
            {
                int qStart = tokenContents.IndexOf('[') + 1;
                int qEnd = tokenContents.EndsWith("]:Required")
                    ? tokenContents.LastIndexOf("]:Required")
                    : tokenContents.LastIndexOf(']');

                // qStart is 0 when no '[' exists, so this rejects text without an opening bracket
                // or with nothing between the brackets.
                if (qStart <= 0 || qEnd <= qStart)
                {
                    return null;
                }

                var sql = tokenContents.Substring(qStart, qEnd - qStart).Trim();
                var sqlUpper = sql.ToUpper();

                // Keywords are found case-insensitively on the upper-case copy, and substrings are
                // cut from the original so names keep their case. "SELECT " and " FROM " must have
                // their spaces to match.
                int selectIdx = sqlUpper.IndexOf("SELECT ");
                int fromIdx = sqlUpper.IndexOf(" FROM ");
                if (selectIdx < 0 || fromIdx < 0)
                {
                    return null;
                }

                var selectField = sql.Substring(selectIdx + "SELECT ".Length, fromIdx - selectIdx - "SELECT ".Length).Trim();
                // Only the first selected column is used: "select a, b from x" selects "a".
                if (selectField.Contains(","))
                {
                    selectField = selectField.Split(',')[0].Trim();
                }

                int whereIdx = sqlUpper.IndexOf(" WHERE ");
                int orderByIdx = sqlUpper.IndexOf(" ORDER BY ");

                string fromObject;
                // The FROM object ends at WHERE if present, else at ORDER BY, else at the end of
                // the query.
                if (whereIdx > 0)
                {
                    fromObject = sql.Substring(fromIdx + " FROM ".Length, whereIdx - fromIdx - " FROM ".Length).Trim();
                }
                else if (orderByIdx > 0)
                {
                    fromObject = sql.Substring(fromIdx + " FROM ".Length, orderByIdx - fromIdx - " FROM ".Length).Trim();
                }
                else
                {
                    fromObject = sql.Substring(fromIdx + " FROM ".Length).Trim();
                }

                if (string.IsNullOrEmpty(fromObject) || string.IsNullOrEmpty(selectField))
                {
                    return null;
                }

                var ccmTranslator = ServiceLocator.Current.GetInstance<ICcmTranslator>();
                // The object is translated first so the field is translated in the context of the
                // Vault object name. An empty translation makes the query unusable, and null is
                // returned.
                fromObject = ccmTranslator.ObjectToVault(fromObject);
                selectField = ccmTranslator.FieldToVault(fromObject, selectField);

                if (string.IsNullOrEmpty(fromObject) || string.IsNullOrEmpty(selectField))
                {
                    return null;
                }

                var selectFieldDefn = _metadataProvider.GetFieldDefn(fromObject, selectField);
                if (selectFieldDefn == null)
                {
                    // An undefined select field still yields a token that records the object and
                    // field, with no results and no definition.
                    return new CustomContentToken(fromObject, selectField, null, null, null);
                }

                string whereClause = null;
                if (whereIdx > 0)
                {
                    // The WHERE text stops at ORDER BY only when ORDER BY follows it; otherwise it
                    // runs to the end of the query.
                    int whereEnd = orderByIdx > whereIdx ? orderByIdx : sql.Length;
                    whereClause = sql.Substring(whereIdx + " WHERE ".Length, whereEnd - whereIdx - " WHERE ".Length).Trim();

                    // Translate bare field references inside the WHERE clause before hydration.
                    whereClause = TranslateWhereClauseFieldNames(whereClause, fromObject, ccmTranslator);

                    // Checked after translation, so the Vault field names are the ones validated
                    // against metadata.
                    if (!CanAccessWhereClauseFields(whereClause, fromObject))
                    {
                        return new CustomContentToken(fromObject, selectField, null, null, selectFieldDefn);
                    }
                }

                string orderByClause = null;
                if (orderByIdx > 0)
                {
                    // Only the first word after ORDER BY is taken as the field, plus an optional
                    // asc/desc second word. "ORDER BY Product.Rank DESC" becomes "order by
                    // product__v.rank__v DESC" if both names translate that way, and any further
                    // words are dropped.
                    var orderByParts = sql.Substring(orderByIdx + " ORDER BY ".Length).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var orderField = orderByParts.Length > 0 ? orderByParts[0] : string.Empty;
                    var orderObjectName = orderField.Split('.');
                    var fieldObjectName = orderObjectName.Length > 1 ? ccmTranslator.ObjectToVault(orderObjectName[0]) : fromObject;
                    // For a dotted name, the object is the first part and the field is the last
                    // part, so middle segments are ignored.
                    var orderFieldName = ccmTranslator.FieldToVault(fieldObjectName, orderObjectName.Last());
                    if (string.IsNullOrEmpty(orderFieldName))
                    {
                        return new CustomContentToken(fromObject, selectField, null, null, selectFieldDefn);
                    }

                    if (!_metadataProvider.DoesFieldExist(fieldObjectName, orderFieldName))
                    {
                        return new CustomContentToken(fromObject, selectField, null, null, selectFieldDefn);
                    }

                    var translatedOrderField = orderObjectName.Length > 1 ? $"{fieldObjectName}.{orderFieldName}" : orderFieldName;
                    var orderDir = string.Empty;
                    if (orderByParts.Length > 1)
                    {
                        var dir = orderByParts[1];
                        if (dir.Equals("asc", StringComparison.OrdinalIgnoreCase) || dir.Equals("desc", StringComparison.OrdinalIgnoreCase))
                        {
                            orderDir = " " + dir;
                        }
                    }

                    orderByClause = $"order by {translatedOrderField}{orderDir}";
                }

                string resolvedWhereClause = null;
                if (!string.IsNullOrEmpty(whereClause))
                {
                    // Placeholders are filled last, after all field checks; a failed placeholder
                    // stops the query rather than sending it with literal braces.
                    resolvedWhereClause = ResolveWhereClauseTokens(whereClause, account);
                    if (resolvedWhereClause == null)
                    {
                        return new CustomContentToken(fromObject, selectField, null, null, selectFieldDefn);
                    }
                }

                var service = DataServiceFactory.GetInstance();
                service.ObjectName = fromObject;
                // Only id and the select field are fetched, since just one value is read later.
                service.SelectFields = new HashSet<string> { "id", selectField };

                if (!string.IsNullOrEmpty(resolvedWhereClause))
                {
                    service.WhereClause = resolvedWhereClause;
                }

                // Append the limit after any order by clause.
                service.OrderByClause = (string.IsNullOrEmpty(orderByClause) ? string.Empty : orderByClause + " ") + "limit 1";
                service.Execute(true);
                var sobjs = service.GetSObjects();

                // Results can be an empty list when nothing matches; ResolveCustomContentValue
                // treats that like no query.
                return new CustomContentToken(fromObject, selectField, sobjs, null, selectFieldDefn);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the select field from the first result row only. It returns null for no token, no
        /// rows, an attachment field, a null value or an exception. Picklist values map to their
        /// label, and the raw value is kept when no label is found.
        /// </summary>
        private string ResolveCustomContentValue(CustomContentToken query)
        {
            try
            {
                if (query == null || query.Results == null || query.Results.Count == 0)
                {
                    return null;
                }

                if (query.IsAttachment)
                {
                    return null;
                }

                var rawValue = query.Results[0].GetValue(query.SelectField)?.ToString();
                if (rawValue == null)
                {
                    return null;
                }

                if (query.IsPicklist)
                {
                    return ValueFormatter.ValueToPicklistLabel(rawValue, query.SelectFieldDefn) ?? rawValue;
                }

                return rawValue;
            }
            catch
            {
                return null;
            }
        }

        private bool CanAccessWhereClauseFields(string whereClause, string fromObject)
        {
            // String literals are blanked first so words inside quotes are not taken as field
            // names.
            var strippedWhereClause = _sqlStringLiteralRegex.Replace(whereClause, " ");
            // Each identifier directly before a comparison operator or LIKE, IN or IS must exist
            // on fromObject. For a dotted name such as "a.b = 1", only "b" is matched and checked.
            // A clause with no such identifiers passes.
            var fieldRegex = new Regex(@"(?<field>[\w_]+)\s*(?:>=|<=|<>|!=|=|>|<|\b(?:not\s+)?(?:like|in)\b|\bis\b)", RegexOptions.IgnoreCase);
            foreach (Match match in fieldRegex.Matches(strippedWhereClause))
            {
                var fieldName = match.Groups["field"].Value;
                if (!_metadataProvider.DoesFieldExist(fromObject, fieldName))
                {
                    return false;
                }
            }

            return true;
        }

        private string TranslateWhereClauseFieldNames(string whereClause, string fromObject, ICcmTranslator ccmTranslator)
        {
            // Field identifiers followed by a comparison operator (=, !=, <>, >, >=, <, <=,
            // LIKE, IN, IS) are translatable; string literals are skipped via the alternation so
            // operator-like text inside quotes is left alone.
            const string tokenRegexPattern
                = @"'(?:''|[^'])*'"
                + @"|(?<field>[\w_]+)(?=\s*(?:>=|<=|<>|!=|=|>|<|\b(?:not\s+)?(?:like|in)\b|\bis\b))";

            // The lookahead leaves the operator unconsumed, so only the identifier text is
            // replaced. A null translation keeps the original name: "Status__c = 'x = y'"
            // translates Status__c and leaves the literal untouched.
            return Regex.Replace(whereClause, tokenRegexPattern, m =>
            {
                if (!m.Groups["field"].Success)
                {
                    return m.Value; // string literal — leave untouched
                }
                var fieldName = m.Groups["field"].Value;
                return ccmTranslator.FieldToVault(fromObject, fieldName) ?? fieldName;
            });
        }

        /// <summary>
        /// Replaces each {{Object.field}} placeholder with its value as an SQL literal. A clause
        /// with no placeholders is returned unchanged. Any unresolved placeholder or exception
        /// gives null, which makes the caller skip the query.
        /// </summary>
        private string ResolveWhereClauseTokens(string whereClause, MAccount account)
        {
            try
            {
                var tokenRegex = new Regex(@"\{\{([^}]+)\}\}");
                var matches = tokenRegex.Matches(whereClause);
                if (matches.Count == 0)
                {
                    return whereClause;
                }

                // Process from right to left so earlier indexes remain valid after replacing later tokens.
                var builder = new StringBuilder(whereClause);
                // wasQuoted and the operator search read the original whereClause while edits go
                // to builder. This is valid only because edits run right to left, leaving
                // everything before the current match at the same positions in both.
                foreach (Match match in matches.Cast<Match>().OrderByDescending(m => m.Index))
                {
                    var tokenContents = match.Groups[1].Value.Trim();
                    var resolvedValue = ResolveWhereClauseEmbeddedToken(tokenContents, account);
                    if (resolvedValue == null)
                    {
                        return null;
                    }

                    // Detect whether the token is already inside a quote pair (e.g. CRM SOQL '{{Account__v.Country__v}}').
                    // If so, escape the value and insert it using only the existing quotes; otherwise wrap it in single quotes ourselves.
                    var wasQuoted = match.Index > 0
                                    && whereClause[match.Index - 1] == '\''
                                    && match.Index + match.Length < whereClause.Length
                                    && whereClause[match.Index + match.Length] == '\'';

                    // In the shown code, only the ADDRESS__V branch of
                    // ResolveWhereClauseEmbeddedToken can produce the sentinel, through
                    // GetAddressFieldValue.
                    if (resolvedValue == _sqlNullSentinel)
                    {
                        // The token is a NULL DB value. But whether the clause wanted "IS NULL",
                        // "IS NOT NULL", "= ''", or "<> ''" depends on the OTHER side of the comparison.
                        // Inspect the immediately preceding characters (skipping whitespace and the
                        // opening quote, if any) to figure out which operator was intended.
                        int tokenStart = wasQuoted ? match.Index - 1 : match.Index;
                        // tokenStart and tokenEnd widen the span to include the surrounding
                        // quotes, so they are removed together with the placeholder.
                        int tokenEnd = match.Index + match.Length + (wasQuoted ? 1 : 0);

                        // Walk back past whitespace to find the operator character.
                        int opEnd = tokenStart - 1;
                        while (opEnd >= 0 && char.IsWhiteSpace(whereClause[opEnd]))
                        {
                            opEnd--;
                        }

                        bool negated = false;          // true => "!=" or "<>"
                        int spanStart = -1;            // start of the operator span to replace

                        // For "state__v = '{{Address__v.state__v}}'" with a null state, opEnd
                        // lands on '=' and the span "= '…'" becomes "IS NULL", giving "state__v IS
                        // NULL". A preceding '!' marks "!=" as negated.
                        if (opEnd >= 0 && whereClause[opEnd] == '=')
                        {
                            spanStart = opEnd;
                            if (opEnd - 1 >= 0 && whereClause[opEnd - 1] == '!')
                            {
                                negated = true;
                                spanStart = opEnd - 1;
                            }
                        }
                        else if (opEnd >= 1 && whereClause[opEnd] == '>' && whereClause[opEnd - 1] == '<')
                        {
                            negated = true;
                            spanStart = opEnd - 1;
                        }

                        // For example, "x in ({{Address__v.state__v}})" has '(' before the
                        // placeholder, so it becomes "x in (null)".
                        if (spanStart < 0)
                        {
                            // No comparison operator adjacent to the token. Fall back to the raw
                            // NULL keyword so the clause at least stays syntactically valid.
                            builder.Remove(tokenStart, tokenEnd - tokenStart);
                            builder.Insert(tokenStart, "null");
                        }
                        else
                        {
                            var replacement = negated ? "IS NOT NULL" : "IS NULL";
                            // Preserve a leading boundary if the previous character isn't whitespace
                            // (e.g. "field=" -> "field IS NULL"). Cheap and keeps the simple
                            // whitespace-separated forms unchanged.
                            if (spanStart > 0 && !char.IsWhiteSpace(whereClause[spanStart - 1]))
                            {
                                replacement = " " + replacement;
                            }
                            builder.Remove(spanStart, tokenEnd - spanStart);
                            builder.Insert(spanStart, replacement);
                        }
                    }
                    else
                    {
                        // Quotes in the value are doubled. Inside existing quotes, only the
                        // escaped text goes in; otherwise it is wrapped: the value O'Neil becomes
                        // 'O''Neil'.
                        var escapedValue = resolvedValue.Replace("'", "''");
                        builder.Remove(match.Index, match.Length);
                        builder.Insert(match.Index, wasQuoted ? escapedValue : $"'{escapedValue}'");
                    }
                }

                return builder.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves one placeholder to text from the first field segment only, with no path walk.
        /// The field must exist in metadata. It returns null when the token has no field part, the
        /// field is unknown, the record is missing, the value is null, or the object is not one of
        /// the handled ones. The ADDRESS__V branch can also return the sentinel.
        /// </summary>
        private string ResolveWhereClauseEmbeddedToken(string token, MAccount account)
        {
            var translatedToken = TranslateToken(token);
            var apiSplit = translatedToken.Split('.');
            if (apiSplit.Length < 2)
            {
                return null;
            }

            var apiObject = apiSplit[0];
            var fieldName = apiSplit[1];
            if (!_metadataProvider.DoesFieldExist(apiObject, fieldName))
            {
                return null;
            }

            var upperObjectName = apiObject.ToUpper();
            SObject sobj = null;
            switch (upperObjectName)
            {
                case "APPROVED_DOCUMENT__V":
                    // Approved document placeholders read from the current template's record.
                    sobj = DataServiceUtils.GetObjectFromId(apiObject, _templateId);
                    if (sobj == null)
                    {
                        return null;
                    }
                    break;
                case "ACCOUNT__V":
                    if (account == null)
                    {
                        return null;
                    }
                    sobj = DataServiceUtils.GetObjectFromId(apiObject, account.id);
                    if (sobj == null)
                    {
                        return null;
                    }
                    break;
                case "USER__SYS":
                    sobj = DataServiceUtils.GetObjectFromId(apiObject, _metadataProvider.GetUserInfo().userId);
                    if (sobj == null)
                    {
                        return null;
                    }
                    break;
                case "USER_DETAIL__V":
                    var service = DataServiceFactory.GetInstance();
                    service.ObjectName = "user_detail__v";
                    service.SelectFields = new HashSet<string> { "id", fieldName };
                    // Same newest-row query as the USERPHOTO branch, but selecting just the
                    // requested field; a null value gives null and fails the whole clause.
                    service.OrderByClause = "order by datetime(modified_date__v) desc limit 1";
                    service.Execute(true);
                    var sobjs = service.GetSObjects();
                    if (sobjs == null || sobjs.Count <= 0)
                    {
                        return null;
                    }

                    return sobjs[0].GetValue(fieldName)?.ToString();
                case "ADDRESS__V":
                    // Returns the address value, null, or the sentinel unchanged, so
                    // ResolveWhereClauseTokens can turn a null field into an IS NULL comparison.
                    return this.GetAddressFieldValue(fieldName, account);
                default:
                    return null;
            }

            // Reached only from the approved document, account and user branches, which have
            // already checked that sobj is not null.
            var fieldValue = sobj.GetValue(fieldName);
            return fieldValue?.ToString();
        }
    }
}
