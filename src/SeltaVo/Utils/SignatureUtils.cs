/*
 * Static helpers for signature capture on a call. Two checks decide whether live or asynchronous
 * remote signatures can be offered, using the account, call fields and field metadata. Two parsers
 * turn status text into SignatureStatus. A static set of captured request ids and a one-entry
 * cache of the last loaded request are shared by every caller until cleared or replaced.
 */
using System.Reflection;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using DataModelsShared.RemoteSignature;

namespace SeltaVo.Utils
{
    public class SignatureUtils
    {
        /// <summary>
        /// Entries persist until ClearCapturedSignatureRequests; adding a uuid twice has no extra
        /// effect.
        /// </summary>
        private static readonly HashSet<string> _capturedSignatureUuids = new();

        /// <summary>
        /// Holds only the most recent lookup result; each cache miss replaces it, with null when no
        /// row matches.
        /// </summary>
        private static MSignatureRequest _mSignatureRequest;

        /// <summary>
        /// Resolved from the service locator anew on every access rather than stored.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static bool IsRemoteSignatureEnabled(MAccount acct, bool isRemoteMeetingActive, MCall call)
        {
            // Any failed condition returns false before metadata is read.
            if (acct == null || !acct.ispersonaccount__v || !isRemoteMeetingActive || call == null ||
                !string.IsNullOrEmpty(call.signature__v) ||
                string.IsNullOrEmpty(call.cobrowse_url_participant__v))
            {
                return false;
            }

            var fieldList = new List<global::Metadata.SeltaVo.Metadata.VaultObject.Field>
            {
                MetadataProvider.GetFieldDefn("call2__v", "signature_captured_remotely__v", true),
                MetadataProvider.GetFieldDefn("call2__v", "remote_signature_attendee_name__v", true)
            };

            // Both fields must be found and editable; a null definition counts as not editable.
            return fieldList.All(x =>
            {
                return x?.Editable ?? false;
            });
        }

        public static bool IsRemoteMeetingActive(VMCallReport callReport)
        {
            if (callReport == null)
            {
                return false;
            }

            // In child call mode the answer comes from the parent view model, and is false when
            // there is no parent.
            return callReport.IsChildCallMode ? callReport.ParentVM?.IsRemoteMeetingActive ?? false : callReport.IsRemoteMeetingActive;
        }

        public static bool IsAsyncRemoteSignatureEnabled(MAccount acct, MCall call)
        {
            // Unlike the live check, this needs no active meeting or cobrowse URL.
            if (acct == null || !acct.ispersonaccount__v || call == null ||
                !string.IsNullOrEmpty(call.signature__v))
            {
                return false;
            }

            var fieldList = new List<global::Metadata.SeltaVo.Metadata.VaultObject.Field>
            {
                MetadataProvider.GetObjectField("signature_captured_share_link__v", "call2__v", true),
                MetadataProvider.GetObjectField("signature_request_uuid__v", "call2__v", true)
            };

            var isEditable = fieldList.All(x =>
            {
                return x?.Editable ?? false;
            });
            // Because of && short-circuiting, the describe lookup runs only when both fields are
            // editable.
            var objectExists = isEditable && MetadataProvider.GetDescribeObjectResult("signature_request__v") != null;

            return objectExists;
        }

        public static CheckForSignatureCaptureResult.SignatureStatus ParseStringToEnum(string signatureStatus)
        {
            if (string.IsNullOrWhiteSpace(signatureStatus))
            {
                return CheckForSignatureCaptureResult.SignatureStatus.None;
            }

            var formattedString = signatureStatus.ToLower();
            // Lower-cases the text, then upper-cases its first letter ("ABC" becomes "Abc"),
            // before a case-sensitive TryParse; unmatched text yields None.
            return formattedString[0].ToString().ToUpper() + formattedString.Substring(1) is var str &&
                   Enum.TryParse(str, out CheckForSignatureCaptureResult.SignatureStatus result)
                ? result
                : CheckForSignatureCaptureResult.SignatureStatus.None;
        }

        public static CheckForSignatureCaptureResult.SignatureStatus StringToSignatureStatus(string stringVal)
        {
            if (string.IsNullOrWhiteSpace(stringVal))
            {
                return CheckForSignatureCaptureResult.SignatureStatus.None;
            }

            // The case-insensitive TryParse also matches mixed-case member names, which
            // ParseStringToEnum's lower-casing of the tail can miss.
            return Enum.TryParse(stringVal, true, out CheckForSignatureCaptureResult.SignatureStatus signatureStatus)
                ? signatureStatus
                : CheckForSignatureCaptureResult.SignatureStatus.None;
        }

        public static void MarkSignatureRequestCaptured(string uuid)
        {
            // Null or empty ids are skipped, so they never read back as captured.
            if (!string.IsNullOrEmpty(uuid))
            {
                _capturedSignatureUuids.Add(uuid);
            }
        }

        public static bool IsSignatureRequestCaptured(string uuid)
        {
            return !string.IsNullOrEmpty(uuid) && _capturedSignatureUuids.Contains(uuid);
        }

        public static void ClearCapturedSignatureRequests()
        {
            _capturedSignatureUuids.Clear();
        }

        public static MSignatureRequest GetSignatureRequest(string id)
        {
            //Using some caching to not make so many DB calls when switching records and tabs
            if (_mSignatureRequest?.signature_request_uuid__v == id)
            {
                // A null id with an empty cache returns null here without a query, since null
                // equals null.
                return _mSignatureRequest;
            }

            ISet<string> signatureRequestSelectFields = new HashSet<string>();
            // Only properties declared directly on MSignatureRequest are selected; inherited ones
            // are not.
            foreach (var property in typeof(MSignatureRequest).GetTypeInfo().DeclaredProperties)
            {
                signatureRequestSelectFields.Add(property.Name);
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "signature_request__v";
            dataService.SelectFields = signatureRequestSelectFields;
            dataService.ResultType = typeof(MSignatureRequest);
            // Single quotes are doubled to keep one literal, e.g. a'b becomes 'a''b'; a null id
            // yields ''.
            dataService.WhereClause = "signature_request_uuid__v = " + $"'{id?.Replace("'", "''")}'";

            dataService.Execute(true);

            // The as cast turns a row of another type into null, and FirstOrDefault gives null
            // when no rows return.
            _mSignatureRequest = dataService.GetSObjects().Select(sobj => sobj as MSignatureRequest).FirstOrDefault();

            return _mSignatureRequest;
        }
    }
}
