/*
 * Checks a sent email before it goes out: its approved template, its fragments, its product and
 * detail group in the user's setup, and access to the linked call, inquiry or event. Validate runs
 * these steps in that fixed order, and each step adds its error codes to one shared
 * EmailValidationResult. The run can stop at the first failing step. Approved documents, users and
 * sent emails are read with hand-built SQL through the located database service, with string
 * values quote-escaped by EscapeSqlValue. Whether auto publishing is enabled is read from object
 * metadata once and cached per validator instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.SynoTor;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Email
{
    public class EmailValidator
    {
        private const string PublishMethodCrmAutoPublished = "crm_auto_published__v";

        private IDataBaseService _dataBaseService;
        private IMetadataProvider _metadataProvider;
        private const string _productServiceId = "product-email-validation";
        /// <summary>
        /// Null until IsAutoPublishingEnabled first runs; after that it holds the cached answer for
        /// the lifetime of this validator.
        /// </summary>
        private bool? _isAutoPublishingEnabled;

        /// <summary>
        /// Both services are resolved from the global service locator here, so the locator must be
        /// configured before a validator is created.
        /// </summary>
        public EmailValidator()
        {
            _dataBaseService = ServiceLocator.Current.GetInstance<IDataBaseService>();
            _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        }

        /// <summary>
        /// Runs the template, fragment, product/detail-group and call-access checks in that order,
        /// each adding its errors to the same result. With stopOnFirstError the first failing step
        /// ends the run; otherwise every step runs and the errors accumulate. The call-access check
        /// is last, so its outcome never stops anything. A null email returns an empty result,
        /// which reads as valid.
        /// </summary>
        public EmailValidationResult Validate(MSentEmail email, bool stopOnFirstError = false)
        {
            var result = new EmailValidationResult();

            if (email == null)
            {
                return result;
            }

            if (!ValidateTemplate(email, result) && stopOnFirstError)
            {
                return result;
            }

            if (!ValidateFragments(email, result) && stopOnFirstError)
            {
                return result;
            }

            if (!ValidateProductAndDetailGroup(email, result) && stopOnFirstError)
            {
                return result;
            }

            ValidateCallAccess(email, result);

            return result;
        }

        private bool ValidateTemplate(MSentEmail email, EmailValidationResult result)
        {
            return ValidateTemplate(email.approved_email_template__v, result);
        }

        /// <summary>
        /// Public so a caller can check a template id without a whole email. A missing record gives
        /// ApprovedDocumentNotFound. An expired record fails either way: with
        /// ApprovedDocumentExpired when no replacement exists, or with
        /// ApprovedDocumentNewVersionAvailable plus the replacement's id in the result so the
        /// caller can switch to it. Any other status passes.
        /// </summary>
        public bool ValidateTemplate(string approvedEmailTemplateId, EmailValidationResult result)
        {
            var approvedEmailTemplate = GetApprovedDocumentRecord(approvedEmailTemplateId);
            if (approvedEmailTemplate == null)
            {
                result.Errors.Add(EmailValidationErrorCode.ApprovedDocumentNotFound);
                return false;
            }

            if (approvedEmailTemplate.approved_document_status__v == "expired__v")
            {
                var latestAvailableTemplate = GetLatestAvailableVersion(approvedEmailTemplate);
                if (latestAvailableTemplate == null)
                {
                    result.Errors.Add(EmailValidationErrorCode.ApprovedDocumentExpired);
                    return false;
                }

                // Still a failure, so stopOnFirstError halts here even though a usable version
                // exists.
                result.Errors.Add(EmailValidationErrorCode.ApprovedDocumentNewVersionAvailable);
                result.LatestAvailableApprovedDocumentId = latestAvailableTemplate.id;

                return false;
            }

            return true;
        }

        private bool ValidateFragments(MSentEmail email, EmailValidationResult result)
        {
            // No fragment list means there is nothing to check, so this step passes.
            if (String.IsNullOrWhiteSpace(email.email_fragments__v))
            {
                return true;
            }

            // The field is a comma-separated id list; for example " a1 ,b2," gives ["a1", "b2"].
            // An entry of only spaces survives the split, trims to an empty string and is dropped
            // from the query, but it is still counted below.
            var fragmentIds = email.email_fragments__v.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            var fragments = GetApprovedDocumentRecords(fragmentIds);

            // Any id with no matching row makes the counts differ. A repeated id does too, since
            // an IN match returns each row only once.
            if (fragments == null || fragments.Count != fragmentIds.Count)
            {
                result.Errors.Add(EmailValidationErrorCode.FragmentNotAllowed);
                return false;
            }

            // Expiry is checked for all fragments before any template rule is applied.
            if (fragments.Any(f => f.approved_document_status__v == "expired__v"))
            {
                result.Errors.Add(EmailValidationErrorCode.FragmentExpired);
                return false;
            }

            // The template may be null here if it was missing; the template check has already
            // reported that, so the fragments cannot be checked and this step fails.
            var template = GetApprovedDocumentRecord(email.approved_email_template__v);
            if (template == null)
            {
                return false;
            }
            if (fragments.Any(f => !IsFragmentAllowed(template, f)))
            {
                result.Errors.Add(EmailValidationErrorCode.FragmentNotAllowed);
                return false;
            }
            
            return true;
        }

        private bool ValidateProductAndDetailGroup(MSentEmail email, EmailValidationResult result)
        {
            if (!IsProductAndDetailGroupEnabledInMySetup(email))
            {
                result.Errors.Add(EmailValidationErrorCode.ProductOrDetailGroupNotInMySetup);
                return false;
            }

            return true;
        }

        private bool ValidateCallAccess(MSentEmail email, EmailValidationResult result)
        {
            if (!HasAccessToCall(email))
            {
                result.Errors.Add(EmailValidationErrorCode.NoAccessToCall);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Three cases. If the template allows any product fragment, only the optional allow-list
        /// of vault document ids is checked. If it has an allow-list, the fragment must be on it
        /// and share the template's product. Otherwise only the product must match.
        /// </summary>
        private bool IsFragmentAllowed(MApprovedDocument document, MApprovedDocument fragment)
        {
            var isAnyFragmentAllowed = document.allow_any_product_fragment__v;
            var isListOfAllowedFragmentsDefined = document.allowed_document_ids__v != null && document.allowed_document_ids__v.Any();

            if (isAnyFragmentAllowed)
            {
                return IsFragmentVaultDocIdAllowed(document, fragment);
            }

            if (isListOfAllowedFragmentsDefined)
            {
                return IsFragmentVaultDocIdAllowed(document, fragment) && IsFragmentProductAllowed(document, fragment);
            }

            return IsFragmentProductAllowed(document, fragment);
        }

        /// <summary>
        /// String.Equals treats two nulls as equal, so a template and a fragment that both lack a
        /// product match.
        /// </summary>
        private bool IsFragmentProductAllowed(MApprovedDocument document, MApprovedDocument fragment)
        {
            return document.allow_any_product_fragment__v || String.Equals(document.product__v, fragment.product__v);
        }

        /// <summary>
        /// The template's allowed_document_ids__v holds vault document ids separated by ";;". An
        /// empty or blank list allows every fragment. Otherwise the fragment's id must equal one
        /// entry exactly; for example "11;;12" allows "12" but not " 12".
        /// </summary>
        private bool IsFragmentVaultDocIdAllowed(MApprovedDocument document, MApprovedDocument fragment)
        {
            var fragmentVaultDocId = fragment.vault_document_id__v; 
            var allowedVaultDocIds = document.allowed_document_ids__v;
            if(String.IsNullOrWhiteSpace(allowedVaultDocIds))
            {
                return true;
            }

            return allowedVaultDocIds.Split(new[] {";;"}, StringSplitOptions.RemoveEmptyEntries).Contains(fragmentVaultDocId);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Loads all approved_document__v rows whose id is in the list with a single IN query.
        /// Returns null for an empty list, and an empty list when the query gives null.
        /// </summary>
        private List<MApprovedDocument> GetApprovedDocumentRecords(List<string> ids)
        {
            if (ids == null || !ids.Any())
            {
                return null;
            }

            var tableName = "approved_document__v";

            string ToSqlInList(IEnumerable<string> items)
            {
                // Blank ids are left out, and each remaining id is quoted and escaped; for example
                // ["a", "o'b"] becomes 'a','o''b'.
                return string.Join(",", items?.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => "'" + EscapeSqlValue(x) + "'") ?? Enumerable.Empty<string>());
            }

            var idsInClause = ToSqlInList(ids);

            var sql = $@"SELECT * FROM {tableName}
                           WHERE {"id"} IN ({idsInClause})";

            return _dataBaseService.Query<SeltaVo.Model.MApprovedDocument>(_dataBaseService.MainDbConn, sql)?.ToList() ?? new List<SeltaVo.Model.MApprovedDocument>();
        }

        /// <summary>
        /// Returns the first row with this id, or null for a blank id or when nothing matches.
        /// </summary>
        private MApprovedDocument GetApprovedDocumentRecord(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            var tableName = "approved_document__v";
            
            var sql = $@"SELECT * FROM {tableName}
                           WHERE {"id"} = '{EscapeSqlValue(id)}'";

            var approvedDocs = _dataBaseService.Query<MApprovedDocument>(_dataBaseService.MainDbConn, sql)?.ToList();

            return approvedDocs?.FirstOrDefault();
        }

        /// <summary>
        /// For a CDN-published document, the document itself is the answer only if it is approved.
        /// ValidateTemplate calls this only for expired documents, so that path gives null. Other
        /// documents are looked up by vault document, vault instance, product and detail group.
        /// </summary>
        private MApprovedDocument GetLatestAvailableVersion(MApprovedDocument document)
        {
            if (IsPublishedViaCDN(document))
            {
                return document.approved_document_status__v == "approved__v" ? document : null;
            }

            return GetLatestAvailableVersionForVaultDocument(document.vault_document_id__v, document.vault_instance_id__v, document.product__v, document.detail_group__v);
        }

        private MApprovedDocument GetLatestAvailableVersionForVaultDocument(string vaultDocId, string vaultInstanceId, string productId, string detailGroupId)
        {
            MApprovedDocument document = null;
            var userInfo = _metadataProvider.GetUserInfo();
            var userid = userInfo?.userId;

            // Approved-email admins get a staged version first. Everyone, admins included when
            // nothing is staged, falls back to the approved version.
            if (IsAEAdmin(userid)) {
                document = GetDocumentByCriteria(vaultDocId, vaultInstanceId, productId, detailGroupId, "staged__v");
            }

            document ??= GetDocumentByCriteria(vaultDocId, vaultInstanceId, productId, detailGroupId, "approved__v");

            return document;
        }

        /// <summary>
        /// Finds the first document in the given status with the same vault document id, vault
        /// instance id and product. Both vault ids are required; without them nothing is queried
        /// and null is returned.
        /// </summary>
        private MApprovedDocument GetDocumentByCriteria(string vaultDocId, string vaultInstanceId, string productId, string detailGroupId, string status)
        {
            if(String.IsNullOrEmpty(status))
            {
                status = "approved__v";
            }

            if (string.IsNullOrEmpty(vaultDocId) || string.IsNullOrEmpty(vaultInstanceId))
            {
                return null;
            }

            var tableName = "approved_document__v";
            var sql = $@"SELECT * FROM {tableName}
                           WHERE {"approved_document_status__v"} = '{EscapeSqlValue(status)}'
                           AND {"vault_document_id__v"} = '{EscapeSqlValue(vaultDocId)}'
                           AND {"vault_instance_id__v"} = '{EscapeSqlValue(vaultInstanceId)}'
                           AND {"product__v"} = '{EscapeSqlValue(productId)}'";

            // An empty detail group matches rows whose detail_group__v is either empty or NULL.
            if (string.IsNullOrEmpty(detailGroupId))
            {
                sql += $@" AND (detail_group__v = ''
                           OR detail_group__v IS NULL)";
            }
            else
            {
                sql += $" AND {"detail_group__v"} = '{EscapeSqlValue(detailGroupId)}'";
            }

            var result = _dataBaseService.Query<MApprovedDocument>(_dataBaseService.MainDbConn, sql);
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Auto publishing counts as enabled only when approved_document__v exposes both
        /// tortenex_content__v and publish_method__v. The metadata is read once per validator, and
        /// a null field list caches false.
        /// </summary>
        private bool IsAutoPublishingEnabled()
        {
            if (_isAutoPublishingEnabled.HasValue)
            {
                return _isAutoPublishingEnabled.Value;
            }

            _isAutoPublishingEnabled = _metadataProvider.GetObjectFields("approved_document__v")?.Count(x => x.Name == "tortenex_content__v" || x.Name == "publish_method__v") == 2;

            return _isAutoPublishingEnabled.Value;
        }

        /// <summary>
        /// A document counts as CDN-published only when auto publishing is on, its publish method
        /// is crm_auto_published__v and its tortenex_content__v is not blank.
        /// </summary>
        private bool IsPublishedViaCDN(MApprovedDocument approvedDocument)
        {
            return IsAutoPublishingEnabled()
                && approvedDocument.publish_method__v == PublishMethodCrmAutoPublished
                && !string.IsNullOrWhiteSpace(approvedDocument.tortenex_content__v);
        }

        /// <summary>
        /// Reads the user's approved_email_admin__v flag; a blank user id is never an admin.
        /// </summary>
        private bool IsAEAdmin(string userid)
        {
            if (string.IsNullOrWhiteSpace(userid)) return false;

            var sql = $@"SELECT approved_email_admin__v FROM {"user__sys"}
                           WHERE id = '{EscapeSqlValue(userid)}'";

            return _dataBaseService.QueryScalar<bool>(_dataBaseService.MainDbConn, sql);
        }
        
        /// <summary>
        /// Asks the product service, built for this validation id over the main connection, whether
        /// the email's product and detail group are viewable.
        /// </summary>
        private bool IsProductAndDetailGroupEnabledInMySetup(MSentEmail email)
        {
            IProductService productService = ProductServiceFactory.GetProductService(_dataBaseService.MainDbConn, _productServiceId, true);
            var product = email.product__v;
            var detailGroup = email.detail_group__v;
            return productService.IsProdViewable(product, detailGroup);
        }

        /// <summary>
        /// An email with no group rows passes. Otherwise the object type of the email sent to the
        /// record decides which link is needed on any email of the group: a call needs call2__v or
        /// related_transaction_id__v, a medical inquiry needs medical_inquiry__v, and a medical
        /// event needs medical_event__v. Other object types pass.
        /// </summary>
        private bool HasAccessToCall(MSentEmail email)
        {
            var sentEmails = GetEmailsInSameGroup(email.id);
            if (sentEmails == null || !sentEmails.Any()) return true;

            var emailSentToCall = email;
            // When the first row is the group__v parent, the second row stands for the email
            // actually sent; for example, rows [group__v, sent, sent] use the object type of the
            // second row.
            if (sentEmails.Count > 1 && sentEmails[0].sent_email_status__v == "group__v")
            {
                emailSentToCall = sentEmails[1];
            }
                        
            var sentEmailObject = _metadataProvider.GetObjectTypeApiNameById(emailSentToCall.object_type__v, "sent_email__v");

            if (sentEmailObject == "call__v")
            {
                return sentEmails.Any(e =>
                    !string.IsNullOrWhiteSpace(e.call2__v) || !string.IsNullOrWhiteSpace(e.related_transaction_id__v));
            }
            else if (sentEmailObject == "medical_inquiry__v")
            {
                return sentEmails.Any(e => !string.IsNullOrWhiteSpace(e.medical_inquiry__v));
            }
            else if (sentEmailObject == "medical_event__v")
            {
                return sentEmails.Any(e => !string.IsNullOrWhiteSpace(e.medical_event__v));
            }

            return true;
        }

        /// <summary>
        /// Returns every sent email sharing the group id of the email whose id or mobile id matches
        /// the argument.
        /// </summary>
        private List<MSentEmail> GetEmailsInSameGroup(string sentEmailId)
        {
            var table_name = "sent_email__v";
            var email_group_id = "email_group_id__v";
            var id = "id";
            var escapedSentEmailId = EscapeSqlValue(sentEmailId);

            string sql = $@"SELECT *
                           FROM {table_name}
                           WHERE {email_group_id} = (
                                SELECT {email_group_id}
                                FROM {table_name}
                                WHERE {id} = '{escapedSentEmailId}' OR
                                      {"mobile_id__v"} = '{escapedSentEmailId}'
                            )";

            return _dataBaseService.Query<MSentEmail>(_dataBaseService.MainDbConn, sql).ToList();
        }

        /// <summary>
        /// Returns true when a call2__v row with this id exists.
        /// </summary>
        private bool CallExists(string callId)
        {
            var table_name = "call2__v";
            var id = "id";

            string sql = $@"SELECT 1
                   FROM {table_name}
                   WHERE {id} = '{EscapeSqlValue(callId)}'";

            return _dataBaseService.Query<object>(_dataBaseService.MainDbConn, sql).Any();
        }
    }
}
