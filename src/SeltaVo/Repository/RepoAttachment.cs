/*
 * Looks up attachment records through a data service: by file name on a settings record, by
 * attachment ids, by file name prefixes, or with no filter. GetImageAttachment resolves the
 * settings record for an application profile and searches it for the named image in png, jpg, jpeg
 * or gif form, newest first. When a non-empty profile has no settings record or no matching file,
 * it repeats the lookup with an empty profile. The other lookups build a where clause with single
 * quotes doubled and pass it to GetAttachments. GetAttachments runs the query with a fixed field
 * set and keeps only MAttachment results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public class RepoAttachment
    {
        /// <summary>
        /// Base file names without an extension; GetImageAttachment appends each allowed image
        /// extension.
        /// </summary>
        private const string CALL_ACKNOWLEDGEMENT_FILENAME = "signature-call-ack";
        private const string CONSENT_LOGO_FILENAME = "consent_logo";
        private const string ORDER_LOGO_FILENAME = "order_logo";
        private const string MI_SIGNATURE_LOGO_FILENAME = "vmobile-image";

        /// <summary>
        /// {0} is the id field and {1} the ids joined with "','". For ids a and b this yields
        /// ATTACHMENT_ID in ('a','b').
        /// </summary>
        private const string IDS_IN_WHERE_CLAUSE = "{0} in ('{1}')";

        /// <summary>
        /// One shared set is assigned to every data service's SelectFields.
        /// </summary>
        private static HashSet<string> DEFAULT_SELECT_FIELDS = new HashSet<string>
                    {
                        "attachment_id__sys",
                        "file_name__sys",
                        "format__sys",
                        "md5checksum__sys",
                        "object_name__sys",
                        "object_record_id__sys",
                        "size__sys"
                    };

        /// <summary>
        /// The order logo is always looked up with an empty profile.
        /// </summary>
        public static MAttachment? GetOrderLogo()
        {
            return GetImageAttachment(string.Empty, ORDER_LOGO_FILENAME);
        }
        
        public static MAttachment? GetCallAcknowledgement(string applicationProfile)
        {
            return GetImageAttachment(applicationProfile, CALL_ACKNOWLEDGEMENT_FILENAME);
        }
        
        public static MAttachment? GetConsentLogo(string applicationProfile)
        {
            return GetImageAttachment(applicationProfile, CONSENT_LOGO_FILENAME);
        }
        
        public static MAttachment? GetMISignatureLogo(string applicationProfile)
        {
            return GetImageAttachment(applicationProfile, MI_SIGNATURE_LOGO_FILENAME);
        }
        
        public static MAttachment? GetImageAttachment(string applicationProfile, string imageFileName)
        {
            MAttachment? attachment = null;
            var tortenexSettingsId = RepoTortenexSettings.GetTortenexSettingIdFromApplicationProfile(applicationProfile);
            if (tortenexSettingsId.IsNothing())
            {
                if (applicationProfile.IsSomething())
                {
                    // If there is an application profile but no tortenex setting for that app profile, get the logo attached to the default tortenex setting
                    attachment = GetImageAttachment(string.Empty, imageFileName);
                }

                return attachment;
            }

            // For "consent_logo" the file name condition becomes in ('consent_logo.png',
            // 'consent_logo.jpg', 'consent_logo.jpeg', 'consent_logo.gif').
            var escapedFileName = imageFileName?.Replace("'", "''");
            string whereClause = $"{ObjectProperties.OBJECT_RECORD_ID} = '{tortenexSettingsId.Replace("'", "''")}'" +
                                 $" and {ObjectProperties.OBJECT_NAME} = '{VaultApiDefines.Tortenex_Settings}'" +
                                 $" and {ObjectProperties.FILE_NAME} in ('{escapedFileName}.png', '{escapedFileName}.jpg', '{escapedFileName}.jpeg', '{escapedFileName}.gif')";

            // Newest first, so FirstOrDefault picks the most recently modified match when several
            // extensions or copies exist.
            var orderByClause = "ORDER BY modified_date__sys DESC";

            attachment = GetAttachments(whereClause, orderByClause).FirstOrDefault();
            if (attachment == null && applicationProfile.IsSomething())
            {
                // If there is an application profile but no attachment for that app profile, get the logo attached to the default tortenex setting
                attachment = GetImageAttachment(string.Empty, imageFileName);
            }

            return attachment;
        }

        internal static List<MAttachment> GetAttachmentsFromIds(List<string> attachmentIds, bool useBTable = false)
        {
            // An empty id list returns an empty list without running a query.
            if (attachmentIds.Count != 0)
            {
                return GetAttachments(string.Format(IDS_IN_WHERE_CLAUSE, $"{ObjectProperties.ATTACHMENT_ID}", string.Join("','", attachmentIds.Select(id => id?.Replace("'", "''")))), null, useBTable);
            }
            return new List<MAttachment>();
        }

        /// <summary>
        /// Gets the attachments whose names begin with the specified prefixes
        /// </summary>
        /// <param name="attachmentNamesPrefixes">Best case these are document name prefixes.  Document name
        /// prefixes that end with the three digit number work better</param>
        internal static List<MAttachment> GetAttachmentsFromNames(List<string> attachmentNamesPrefixes, bool useBTable = false)
        {
            if (attachmentNamesPrefixes == null || attachmentNamesPrefixes.Count == 0)
            {
                return new List<MAttachment>();
            }
            
            List<string> searchTerms = new List<string>();
            for (int i=0; i < attachmentNamesPrefixes.Count; ++i)
            {
                // Each prefix becomes a LIKE 'prefix%' test with quotes doubled. A null prefix
                // interpolates as empty and gives LIKE '%', which matches every file name.
                searchTerms.Add($"{ObjectProperties.FILE_NAME} LIKE '{attachmentNamesPrefixes[i]?.Replace("'", "''")}%'");
            }

            // Terms are joined with OR, so an attachment matching any prefix is returned.
            return GetAttachments(string.Join(" OR ", searchTerms), null, useBTable);
        }

        internal static List<MAttachment> GetAllAttachments()
        {
            // An empty where clause leaves the query unfiltered.
            return GetAttachments(string.Empty);
        }

        /// <summary>
        /// Get relevant attachments.  If no where or orderby clauses are supplied then all attachments will be returned.
        /// </summary>
        /// <param name="whereClause">Optional where clause</param>
        /// <param name="orderByClause">Optional order by clause</param>
        internal static List<MAttachment> GetAttachments(string whereClause, string orderByClause = null, bool useBTable = false)
        {
            List<MAttachment> attachments = new List<MAttachment>();

            var dataService = DataServiceFactory.GetInstance();
            dataService.UseBTable = useBTable;
            dataService.ObjectName = VaultApiDefines.Attachments;
            dataService.ResultType = typeof(MAttachment);
            dataService.SelectFields = DEFAULT_SELECT_FIELDS;

            // A null or empty clause leaves WhereClause unset rather than assigning an empty
            // filter.
            if (!string.IsNullOrEmpty(whereClause))
            {
                dataService.WhereClause = whereClause;
            }

            if (orderByClause.IsSomething())
            {
                dataService.OrderByClause = orderByClause;
            }

            dataService.Execute();

            foreach (var attachment in dataService.GetSObjects())
            {
                // Results that are not MAttachment are skipped, even though ResultType is set to
                // MAttachment above.
                if (attachment is MAttachment)
                {
                    attachments.Add((MAttachment)attachment);
                }
            }

            return attachments;
        }
    }
}
