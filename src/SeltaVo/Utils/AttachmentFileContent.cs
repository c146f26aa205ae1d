/*
 * Provides an attachment's file content, either as an existing file in the content folder or as a
 * temp file written from its base64 Body. When Body is empty, the Body is fetched from the
 * attachment table instead.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils
{
    public class AttachmentFileContent : FileContentTemplate
    {
        public AttachmentFileContent(MAttachment attachment)
        {
            this._attachment = attachment;
            _sobject = attachment;
        }
    
        public override string FileNameUnderContentFolder()
        {
            // ContentPath is returned only when the content file exists; otherwise the result is
            // an empty string.
            if (!UserContentUtils.ContentFileExists(_attachment.ContentName))
                return string.Empty;

            return _attachment.ContentPath;
        }

        public override string FileNameWithContentFromBody()
        {
            try
            {
                byte[] contentBytes = null;
                // The in-memory Body is used when present; otherwise the stored Body is queried by
                // DocumentContentAsByteArray.
                if (string.IsNullOrEmpty(_attachment.Body))
                {
                    contentBytes = DocumentContentAsByteArray();
                }
                else
                {
                    contentBytes = Convert.FromBase64String(_attachment.Body);
                }
                // A null or zero-length result produces no temp file and the method returns an
                // empty string. Any exception, such as invalid base64, also ends in an empty
                // string.
                if (contentBytes != null  && contentBytes.Length > 0)
                {
                    string fileName = VFileInfo.MakeAcceptableFileName(_attachment.ContentExtension,_attachment.id);
                    string fullFileName = VFileInfo.CreateFileInAppTempFolder(fileName, contentBytes);
                    if (fullFileName != null)
                        return fullFileName;
                }
                return string.Empty;
            }
            catch { return string.Empty; }
        }

        public override byte [] DocumentContentAsByteArray()
        {
            string attachmentId = (_attachment.id ?? string.Empty).Replace("'", "''"); 
            byte[] contentDataAsByteArray = null;
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = DefaultTortenexObjects.Attachment;
            // Matches on either the server id or the mobile id, and selects only the Body field.
            dataService.WhereClause = string.Format("id = '{0}' or mobile_id__v = '{0}'", attachmentId);
            dataService.SelectFields = new HashSet<string> { SystemFields.Body.ToString() };
            dataService.Execute();
            // Content is returned only when exactly one row matches. Zero or several matches give
            // null.
            if (dataService.GetSObjects().Count == 1)
            {
                try
                {
                    // If the Body is not valid base64, the exception is swallowed and the result
                    // stays null.
                    contentDataAsByteArray = Convert.FromBase64String(((MAttachment)dataService.GetSObjects()[0]).Body);
                }
                catch { }
                ((MAttachment)dataService.GetSObjects()[0]).Body = null;
                dataService = null;
                return contentDataAsByteArray;
            }
            return null;
        }

      
        private MAttachment _attachment;
    }
}
