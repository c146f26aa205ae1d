/*
 * Shows a sent email together with the sent emails that name it as parent_email__v, as a list of
 * detail rows in a modal. The constructor resolves the parent by server id or by mobile id, then
 * calls RebuildEmailList. That method clears Details and refills it with the parent and its
 * children, newest capture first. AllowConsentResend is computed from field metadata and the ids
 * of the listed emails. Each VMDoubleOptInDetail wraps one email in a VMActivityDetails and reads
 * the template name and recipient address from its subtasks on demand.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultObject;
using CommonServiceLocator;
using ReactiveUI;

namespace SeltaVo.ViewModel.ConsentCapture
{
    public class VMDoubleOptInDetails : ModalVM
    {
        private MSentEmail _parentEmail;
        /// <summary>
        /// Resolved from the service locator when the object is created, so the locator must
        /// already be configured at that point.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Created once and never replaced; RebuildEmailList changes it in place so a bound view
        /// keeps the same collection.
        /// </summary>
        ObservableCollection<VMDoubleOptInDetail> _details = new ObservableCollection<VMDoubleOptInDetail>();
        private string _title;
        
        public MSentEmail ParentEmail
        {
            get
            {
                return _parentEmail;
            }
        }

        /// <summary>
        /// The server id wins when both ids are given. If both are empty, or the lookup returns
        /// something that is not an MSentEmail, _parentEmail stays null and Details stays empty.
        /// </summary>
        public VMDoubleOptInDetails(string SentEmailId, string SentEmailMobileId)
        {
            if (!string.IsNullOrEmpty(SentEmailId))
            {
                _parentEmail = DataServiceUtils.GetObjectFromId("sent_email__v", SentEmailId) as MSentEmail;
            }
            else if (!string.IsNullOrEmpty(SentEmailMobileId))
            {
                _parentEmail = DataServiceUtils.GetObjectFromMobileId("sent_email__v", SentEmailMobileId) as MSentEmail;
            }

            this.RebuildEmailList();
        }

        /// <summary>
        /// Rebuilds the list of emails to be displayed.
        /// </summary>
        public void RebuildEmailList()
        {   
            // Without a parent the list is left as it is, but AllowConsentResend is still
            // re-announced at the end.
            if (_parentEmail != null)
            {
                // Removing items one at a time raises a Remove notification for each row instead
                // of a single Reset.
                while (Details.Count > 0)
                {
                    Details.RemoveAt(0);
                }

                // Rows are collected first so the whole set, parent included, can be sorted before
                // anything reaches Details.
                List<VMDoubleOptInDetail> tempList = new List<VMDoubleOptInDetail>();
                
                tempList.Add(new VMDoubleOptInDetail(_parentEmail));

                string whereClause = string.Empty;
                // Children may point at the parent by its server id or by its mobile id. For
                // example, id a1 with mobile id m1 gives parent_email__v = 'a1' or parent_email__v
                // = 'm1'.
                if (string.IsNullOrEmpty(_parentEmail.mobile_id__v))
                {
                    whereClause = string.Format("parent_email__v = '{0}'", EscapeQueryValue(_parentEmail.id));
                }
                else
                {
                    whereClause = string.Format("parent_email__v = '{0}' or parent_email__v = '{1}'", EscapeQueryValue(_parentEmail.id), EscapeQueryValue(_parentEmail.mobile_id__v));
                }

                //Get Records for children assuming a parent_email__v type of relationship
                foreach (SObject obj in DataServiceUtils.GetObjectsByQuery("sent_email__v", whereClause))
                {
                    MSentEmail email = obj as MSentEmail;
                    // Query results that are not MSentEmail are skipped.
                    if (email != null)
                    {
                        tempList.Add(new VMDoubleOptInDetail(email));
                    }
                }

                // Add Records to ObservableCollection sorted by Date
                foreach (VMDoubleOptInDetail item in tempList.OrderByDescending( x => x.MSentEmail.capture_datetime__v))
                {
                    Details.Add(item);
                }
            }

            this.RaisePropertyChanged("AllowConsentResend");
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal, for example ab'c
        /// becomes ab''c; null is returned unchanged.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public ObservableCollection<VMDoubleOptInDetail> Details
        {
            get
            {
                return _details;
            }
        }

        /// <summary>
        /// Recomputed on every read, with no caching. It is false when the parent_email__v field is
        /// unknown, when that field is neither editable nor creatable, or when the list is empty.
        /// Otherwise it is true only if every listed id is at most 20 characters. For example, ids
        /// of lengths 18 and 20 give true, while adding one of length 36 gives false.
        /// </summary>
        public bool AllowConsentResend
        {
            get
            {
                Field parentEmailField = _metadataProvider.GetFieldDefn("sent_email__v", "parent_email__v");
                if (parentEmailField == null)
                {
                    return false;
                }
                else if (!parentEmailField.Editable && !parentEmailField.Creatable)
                {
                    return false;
                }

                if (Details.Count > 0)
                {
                    return Details.All(x => x.MSentEmail.id.Length <= 20);
                }

                return false;
            }
        }

        public string Title
        {
            get
            {
                // The label is cached only once it is non-empty; a missing describe result or an
                // empty label means the metadata is queried again on the next read.
                if (string.IsNullOrEmpty(_title))
                {
                    DescribeObjectResult objResult = _metadataProvider.GetDescribeObjectResult("sent_email__v");
                    if (objResult != null)
                    {
                        _title = objResult.Label;
                    }
                }

                return _title;
            }
        }

        public string DoneLabel
        {
            get
            {
                // The catalog lookup takes a default, so "Done" is shown when the entry is
                // missing; the labels below follow the same pattern.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
            }
        }

        public string CloseLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");
            }
        }
    }

    public class VMDoubleOptInDetail : TortenexObservableObject
    {
        private MSentEmail _sentEmail;
        /// <summary>
        /// Left null when the wrapped email is null; TemplateName and ToAddr then return null, and
        /// SecondarySubTasks returns an empty collection.
        /// </summary>
        private Account.Overview.VMActivityDetails _vmAct;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private string _ToLabel;
        private string _templateLabel;
        private string _templateName;
        private string _toAddr;
        private ObservableCollection<Account.Overview.VMSubActivityDetails> _activityDetails;

        public VMDoubleOptInDetail(MSentEmail sentEmail)
        {
            this._sentEmail = sentEmail;

            if (_sentEmail != null)
            {
                _vmAct = new Account.Overview.VMActivityDetails(_sentEmail);
                _vmAct.IsOpened = true;
            }
        }

        public MSentEmail MSentEmail
        {
            get
            {
                return this._sentEmail;
            }
        }

        public string ToLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_TO, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "To");
            }
        }

        public string TemplateLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_TEMPLATE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email Template");
            }
        }

        public string TemplateName
        {
            get
            {
                // Taken from the first Document subtask. Only a non-empty result is cached, so
                // while the value is empty every read searches the subtasks again.
                if (string.IsNullOrEmpty(_templateName))
                {
                    if (_vmAct != null)
                    {
                        var subAct = _vmAct.SubTasks.FirstOrDefault(x => x.SubActivityType == Account.Overview.SubActivityType.Document);
                        if (subAct != null)
                        {
                            _templateName = subAct.ActivityText;
                        }
                    }
                }

                return _templateName;
            }
        }

        public string ToAddr
        {
            get
            {
                // Same lazy lookup as TemplateName, using the first EmailAddress subtask.
                if (string.IsNullOrEmpty(_toAddr))
                {
                    if (_vmAct != null)
                    {
                        var subAct = _vmAct.SubTasks.FirstOrDefault(x => x.SubActivityType == Account.Overview.SubActivityType.EmailAddress);
                        if (subAct != null)
                        {
                            _toAddr = subAct.ActivityText;
                        }
                    }
                }

                return _toAddr;
            }
        }

        public string SentEmailDateLabel
        {
            get 
            {
                // Returns the field's metadata label, or an empty string when the field is
                // unknown.
                Field sentEmailDateFld = _metadataProvider.GetFieldDefn("sent_email__v", "email_sent_date__v");
                if (sentEmailDateFld != null)
                {
                    return sentEmailDateFld.Label;
                }
                return string.Empty;
            }
        }

        public string SentEmailDate
        {
            get
            {
                // An empty label also suppresses the date, so when the field metadata is missing
                // this returns null. Reading SentEmailDateLabel here queries the metadata again.
                if (_sentEmail != null && !string.IsNullOrEmpty(SentEmailDateLabel))
                {
                    View.Converter.VMValueToViewConverter converter = new View.Converter.VMValueToViewConverter();
                    string fldNameFull = string.Format("{0}.{1}", "sent_email__v", "email_sent_date__v");
                    // The converter gets the full "sent_email__v.email_sent_date__v" name as its
                    // parameter; a result that is not a string comes back as null.
                    object convertedSentDate = converter.Convert(_sentEmail, typeof(string), fldNameFull, string.Empty);
                    return convertedSentDate as string;
                }

                return null;
            }
        }

        public string ActivityLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ACTIVITY, MessageCatalogConstants.MSG_CAT_COMMON, "Activity");
            }
        }

        public ObservableCollection<Account.Overview.VMSubActivityDetails> SecondarySubTasks
        {
            get
            {
                if (_vmAct != null)
                {
                    return _vmAct.SecondarySubTasks;
                }

                // A new empty collection is returned on each read, so anything added to it is not
                // kept.
                return new ObservableCollection<Account.Overview.VMSubActivityDetails>();
            }
        }
    }
}
