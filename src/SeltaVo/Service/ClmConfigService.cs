/*
 * Maps each CLM lookup to one of two data models: the clm_presentation__v and key_message__v
 * objects, or the shared "documents" object. Every public member calls IsClmDocumentModelEnabled
 * again on each call, which reads the setting and checks for the local table each time; nothing is
 * cached. It then returns the matching object name, type, describe, field, label or table check.
 * The metadata and connection providers are resolved from ServiceLocator in the constructor, while
 * the label properties and a few methods resolve the metadata provider again on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using MelneDor.Common.Wrappers;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo.Service
{
    /// <summary>
    /// Chooses between the older clm_presentation__v/key_message__v objects and the "documents"
    /// model for every CLM lookup.
    /// </summary>
    public class ClmConfigService : IClmConfigService
    {
        /// <summary>
        /// Used for Info messages in HasReadPermissions and for exceptions swallowed by the table
        /// and training checks.
        /// </summary>
        private ILogWrapper _logger;
        /// <summary>
        /// Set once in the constructor; the label properties, GetClmLanguagePicklistEntries,
        /// IsWebsitePresentationsEnabled and IsPresentationTraining ask ServiceLocator for the
        /// provider again instead of using this field.
        /// </summary>
        private Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadata;
        /// <summary>
        /// Only the provider is stored; SqliteConn is read from it at each use, so each check uses
        /// whatever connection the provider exposes at that moment.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IDbConnectionProvider _dbConnProvider;

        /// <summary>
        /// Both services are resolved here, so ServiceLocator.Current must be configured before
        /// this service is constructed.
        /// </summary>
        public ClmConfigService(ILogWrapper logWrapper)
        {
            _logger = logWrapper;
            _metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            _dbConnProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IDbConnectionProvider>();
        }

        /// <summary>
        /// Return true if (multichannel setting enable_binders_docs__v = true) and (table ActiveDocuments exists)
        /// </summary>
        public bool IsClmDocumentModelEnabled()
        {
            // Both the setting and the local ActiveDocuments table are needed; with the setting on
            // but the table not yet synced, the old model is still used.
            bool ebdMetadataPreference = TortenexSettings.GetBooleanWithDefault("enable_binders_docs__v", false,
                "multichannel_settings__v");
            // Both values are computed before the && runs, so the table check hits the database
            // even when the setting is false.
            bool documentsTableExistence = _dbConnProvider.SqliteConn.DoesTableExist("ActiveDocuments");

            return ebdMetadataPreference && documentsTableExistence;
        }

        public DescribeObjectResult GetPresentationDescribe()
        {
            // For example, with the setting on but ActiveDocuments missing, this returns the
            // clm_presentation__v describe.
            if (!IsClmDocumentModelEnabled())
            {
                return _metadata.GetDescribeObjectResult("clm_presentation__v");
            }
           return _metadata.GetDescribeObjectResult("documents");
        }

        /// <summary>
        /// Each call checks the model again, so this and GetPresentationObjectName can disagree if
        /// ActiveDocuments appears between the two calls.
        /// </summary>
        public Type GetPresentationType()
        {
            if (!IsClmDocumentModelEnabled())
            {
                return typeof(MCLMPresentation);
            }
            return typeof(MDocument);
        }

        public string GetPresentationObjectName()
        {
            if (!IsClmDocumentModelEnabled())
            {
                return "clm_presentation__v";
            }
            return "documents";
        }

        /// <summary>
        /// Passes false as the last argument, while HasReadPermissions and
        /// IsWebsitePresentationsEnabled pass true to the same method.
        /// </summary>
        public Field GetPresentationFieldDefn(string fieldName)
        {
            if (!IsClmDocumentModelEnabled())
            {
                return _metadata.GetFieldDefn("clm_presentation__v", fieldName, false);
            }
            return _metadata.GetFieldDefn("documents", fieldName, false);
        }

        /// <summary>
        /// In the documents model, key messages and presentations share the "documents" describe,
        /// so this returns the same result as GetPresentationDescribe.
        /// </summary>
        public DescribeObjectResult GetKeyMessageDescribe()
        {
            if (!IsClmDocumentModelEnabled())
            {
                return _metadata.GetDescribeObjectResult("key_message__v");
            }
            return _metadata.GetDescribeObjectResult("documents");
        }

        /// <summary>
        /// This field matches DescriptionLabel: description__v in the old model and title__v in the
        /// documents model.
        /// </summary>
        public string GetKeyMessageDescriptionFieldName()
        {
            if (!IsClmDocumentModelEnabled())
            {
                return "description__v";
            }
            return "title__v";
        }

        public string GetPresentationLabelPlural(string fallbackLabel)
        {
            if (IsClmDocumentModelEnabled())
            {
                // No plural label is looked up for the documents model; the caller's label is used
                // as is.
                return fallbackLabel;
            }
            // Falls back when the describe is missing or when its LabelPlural is null; either way
            // the caller's label is returned.
            return _metadata.GetDescribeObjectResult("clm_presentation__v")?.LabelPlural ?? fallbackLabel;
        }

        public bool IsObjectClmRelated(string objectName)
        {
            // The two models share product__v, product_group__v and my_setup_products__v; the rest
            // differ per model.
            if (IsClmDocumentModelEnabled())
            {
                // The documents model accepts these eight names, so "clm_presentation__v" or
                // "key_message__v" returns false here.
                switch (objectName)
                {
                    case "documents":
                    case "binder_node__sys":
                    case "product_group__v":
                    case "relationships":
                    case "website__v":
                    case "keyword__v":
                    case "product__v":
                    case "my_setup_products__v":
                        return true;
                    default:
                        return false;
                }
            }
            // The old model accepts these six names; for example, "documents" returns false.
            return objectName == "clm_presentation__v"
                || objectName == "clm_presentation_slide__v"
                || objectName == "key_message__v"
                || objectName == "product__v"
                || objectName == "product_group__v"
                || objectName == "my_setup_products__v";
        }

        public string GetPresentationStatusLabel(string statusValue)
        {
            if (IsClmDocumentModelEnabled())
            {
                var describeDoc = _metadata.GetDescribeObjectResult("documents");
                var lifeCycle = describeDoc?.LifeCycles?.FirstOrDefault(lc => lc.Name == "crm_content_lifecycle__v");
                // Looks up the label in the crm_content_lifecycle__v states; a missing describe,
                // lifecycle or state gives an empty string, not the raw value.
                return lifeCycle?.States?.FirstOrDefault(s => s.Name == statusValue)?.Label ?? string.Empty;
            }
            // The old model reads the label from the clm_presentation_status__v picklist instead
            // of a lifecycle state.
            return _metadata.GetPicklistLabel(statusValue, "clm_presentation__v", "clm_presentation_status__v");
        }

        public bool IsClmDocMultiProductEnabled()
        {
            if (!IsClmDocumentModelEnabled())
            {
                // Multi-product is never reported for the old model, whatever its field
                // permissions are.
                return false;
            }
            // Both product fields on call2_key_message__v must pass the field-level check for
            // multi-product to be on.
            return _metadata.CheckFLS("call2_key_message__v", "products_on_slide_document__v", true)
                && _metadata.CheckFLS("call2_key_message__v", "user_products_on_slide_document__v", true);
        }

        /// <summary>
        /// Returns false on the first missing object or field and logs which one, so only the first
        /// gap is reported.
        /// </summary>
        public bool HasReadPermissions()
        {
            if (IsClmDocumentModelEnabled())
            {
                
                // The object check comes first, so a missing documents describe is logged before
                // any field is checked.
                var describeDoc = _metadata.GetDescribeObjectResult("documents");
                if (describeDoc == null)
                {
                    _logger.Info("No Read Permission on Vault Fields because object documents doesn't exist.");
                    return false;
                }
                
                var requiredFieldsDoc = new List<string>
                {
                    "cdn_path__v",
                    "status__v",
                    "source_vault_guid__v",
                    "source_vault_external_id__v",
                    "minor_version_number__v",
                    "major_version_number__v",
                };

                // Fields are checked in list order. If both status__v and major_version_number__v
                // are missing, only status__v is logged.
                foreach (var requiredFieldDoc in requiredFieldsDoc)
                    if (_metadata.GetFieldDefn("documents", requiredFieldDoc, true) == null)
                    {
                        _logger.Info("No Read Permission because of field " + requiredFieldDoc + " doesn't exist on documents");
                        return false;
                    }
            }
            else
            {
                // The presentation object must exist before its and key_message__v's fields are
                // checked.
                var describeKeyMessage = _metadata.GetDescribeObjectResult("clm_presentation__v");
                // The variable holds the clm_presentation__v describe; key_message__v itself gets
                // no describe check here.
                if (describeKeyMessage == null)
                {
                    _logger.Info("No Read Permission on Vault Fields because object clm_presentation__v doesn't exist.");
                    return false;
                }

                var requiredFieldsKeyMessage = new List<string>
                {
                    "cdn_path__v",
                    "key_message_status__v",
                    "vault_guid__v",
                    "vault_external_id__v",
                };

                var requiredFieldsClm = new List<string>
                {
                    "clm_presentation_status__v",
                    "version__v",
                    "vault_external_id__v"
                };
                
                // Key message fields are checked before presentation fields, so a gap on both
                // objects logs only the key_message__v field.
                foreach (var requiredFieldKeyMessage in requiredFieldsKeyMessage)
                    if (_metadata.GetFieldDefn("key_message__v", requiredFieldKeyMessage, true) == null)
                    {
                        _logger.Info("No Read Permission because of field " + requiredFieldKeyMessage + " doesn't exist on key_message__v");
                        return false;
                    }

                foreach (var requiredFieldClm in requiredFieldsClm)
                    if (_metadata.GetFieldDefn("clm_presentation__v", requiredFieldClm, true) == null)
                    {
                        _logger.Info("No Read Permission because of field " + requiredFieldClm + " doesn't exist on clm_presentation__v");
                        return false;
                    }
            }

            // Reached only when every check on the chosen model has passed.
            return true;
        }

        public bool DoesPresentationTableExistAndHaveData()
        {
            try
            {
                // The connection is fetched inside the try, so an error here also ends in the
                // logged-and-false path.
                var conn = _dbConnProvider.SqliteConn;
                if (IsClmDocumentModelEnabled())
                {
                    // A table that exists but is empty still counts as not ready.
                    return conn.DoesTableExist("documents") && conn.DoesTableHaveAnyData("documents");
                }
                return conn.DoesTableExist("clm_presentation__v") && conn.DoesTableHaveAnyData("clm_presentation__v");
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
            }
            // Also reached when a check throws, so errors read as no data.
            return false;
        }

        /// <summary>
        /// GetObjectFieldLabel takes the field name first and the object second, the reverse of
        /// GetFieldDefn; the last argument differs per model, "Detail Product" versus "Product".
        /// </summary>
        public string ProductLabel
        {
            get
            {
                var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                if (IsClmDocumentModelEnabled())
                {
                    // The documents model reads detail_product__v rather than product__v for this
                    // label.
                    return metadata.GetObjectFieldLabel("detail_product__v", "documents", "Detail Product");
                }
                else
                {
                    return metadata.GetObjectFieldLabel("product__v", "clm_presentation__v", "Product");
                }
            }
        }

        /// <summary>
        /// Both models use the same field name, language__v; only the owning object changes.
        /// </summary>
        public string LanguageLabel {
            get
            {
                var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                if (IsClmDocumentModelEnabled())
                {
                    return metadata.GetObjectFieldLabel("language__v", "documents", "Language");
                }
                else
                {
                    return metadata.GetObjectFieldLabel("language__v", "clm_presentation__v", "Language");
                }
            }
        }

        /// <summary>
        /// Matches GetKeyMessageDescriptionFieldName: title__v on documents, description__v on
        /// clm_presentation__v.
        /// </summary>
        public string DescriptionLabel {
            get
            {
                var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                if (IsClmDocumentModelEnabled())
                {
                    return metadata.GetObjectFieldLabel("title__v", "documents", "Title");
                }
                else
                {
                    return metadata.GetObjectFieldLabel("description__v", "clm_presentation__v", "Description");
                }
            }
        }

        /// <summary>
        /// In the documents model keywords come from the keyword__v object's plural label, not from
        /// a field label; a missing describe or a null LabelPlural gives "Keywords".
        /// </summary>
        public string KeywordsLabel
        {
            get
            {
                var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                if (IsClmDocumentModelEnabled())
                {
                    var document = metadata.GetDescribeObjectResult("keyword__v");
                    return document?.LabelPlural ?? "Keywords";
                }
                // The old model reads the keywords__v field on clm_presentation__v.
                return metadata.GetObjectFieldLabel("keywords__v", "clm_presentation__v", "Keywords");
            }
        }

        /// <summary>
        /// Unlike the other label properties, the old model reads this label from key_message__v,
        /// not clm_presentation__v.
        /// </summary>
        public string NameLabel
        {
            get
            {
                var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                if (IsClmDocumentModelEnabled())
                {
                    return metadata.GetObjectFieldLabel("name__v", "documents", "Name");
                }
                else
                {
                    return metadata.GetObjectFieldLabel("name__v", "key_message__v", "Name");
                }
            }
        }

        public List<MPicklistEntry> GetClmLanguagePicklistEntries()
        {
            // The "none" entry always comes first, ahead of the label-sorted languages, even when
            // no picklist entries are found.
            var mpis = new List<MPicklistEntry> { MPicklistEntry.PicklistEntryNone };

            var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            
            // The object follows the current model, while the field is language__v in both models.
            var allPis = metadata.GetPicklistEntries(IsClmDocumentModelEnabled() ? "documents" : "clm_presentation__v", "language__v");
            if (allPis != null)
            {
                // Sorted by Label, with each entry's Name copied into Value. For example, entries
                // labelled German and English yield None, English, German.
                var mpiless = from l in allPis orderby l.Label select new MPicklistEntry() { Label = l.Label, Value = l.Name, IsSelected = false };
                mpis.AddRange(mpiless);
            }
            return mpis;
        }

        public bool IsWebsitePresentationsEnabled()
        {
            var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            if (!IsClmDocumentModelEnabled())
            {
                // The old model looks for a readable url__v field on key_message__v.
                return metadata.GetFieldDefn("key_message__v", "url__v", true) != null;
            }
            // In the documents model website support depends on the website__v object, not on a
            // key message field.
            return metadata.GetDescribeObjectResult("website__v") != null;
        }

        /// <summary>
        /// Returns false when the training__v field is not readable, when no row matches, or on any
        /// error.
        /// </summary>
        public bool IsPresentationTraining(string presId)
        {
            try
            {
                // The connection is taken before the field check, inside the try, so a failure to
                // obtain it is logged and gives false.
                var conn = _dbConnProvider.SqliteConn;
                if (IsClmDocumentModelEnabled())
                {
                    var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                    // If training__v is not readable on documents, no query runs and control falls
                    // through to the final return false.
                    if (metadata.GetFieldDefn("documents", "training__v", true) != null)
                    {
                        // Id quotes are doubled to keep the literal closed; the interpolated names
                        // are constants.
                        return conn.ExecuteScalar<bool>($"SELECT {"training__v"} FROM {"documents"} WHERE Id = '{presId?.Replace("'", "''")}'");
                    }
                } else
                {
                    var metadata = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                    if (metadata.GetFieldDefn("clm_presentation__v", "training__v", true) != null)
                    {
                        // Same single-column query as the documents branch, run against the
                        // clm_presentation__v table.
                        return conn.ExecuteScalar<bool>($"SELECT {"training__v"} FROM {"clm_presentation__v"} WHERE Id = '{presId?.Replace("'", "''")}'");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so callers only ever see true or false.
                _logger.WriteException(e);
            }
            return false;
        }
    }
}
