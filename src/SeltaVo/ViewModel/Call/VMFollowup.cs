/*
 * View model for one follow-up task on a call report, wrapping an MTask and filling it from a
 * chosen follow-up template. Setting FollowupTemplate copies the template's name, activity type,
 * owner and due date onto the task, but only when the task's activity type differs from the
 * template id. The owner can also be replaced by picking a user in a lookup dialog, whose
 * selection handler writes the user's id and name to the task. The label properties read localized
 * text from the message catalog and from the Task Status field metadata.
 */
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Linq;
using Model = SeltaVo.Model;
using Metadata = SeltaVo.Metadata;

using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Service.Core;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.Views;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common;
using System.Threading.Tasks;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.Call
{
    public class VMFollowup : VMBase
    {
        private MCallFollowupTemplate _template;
        private bool _subjectChangeable = true;
        public VMFollowup()
        {

        }
        /// <summary>
        /// Points both Model and Followup at the same task; the callReport argument is not stored.
        /// </summary>
        public VMFollowup(MTask task, VMCallReport callReport)
        {
            this.SObjectName = "Task";
            Model = this.Followup = task;
        }

        public MTask Followup { get; set; }

        public MCallFollowupTemplate FollowupTemplate
        {
            get { return _template; }
            set
            {
                // A null template is ignored, so the current template and the task stay as they
                // are.
                if (value == null)
                {
                    return;
                }
                if (_template != value)
                {
                    _template = value;
                    this.RaisePropertyChanged("FollowupTemplate");

                    // When the task already carries this template's activity type, for example a
                    // task loaded with that type, assigning the template only changes the
                    // selection and leaves the task's subject, owner and date untouched.
                    if (this.Followup.followup_activity_type__v != value.id)
                    {
                        // update the Followup with new values
                        this.Followup.Subject = value.name__v;
                        this.Followup.followup_activity_type__v = value.id;

                        // assign ownership
                        if (value.assign_to_creator__v)
                        {
                            // The creator is the current user; if no user info comes back, the
                            // null-conditional leaves owner id and name null.
                            GetUserInfoResult userInfoResult = MetadataProvider.GetUserInfo();
                            this.Followup.ownerid__v = userInfoResult?.userId;
                            this.Followup.OwnerName = userInfoResult?.userFullName;
                        }
                        else
                        {
                            // Otherwise the owner comes from the template's user__vr parent; with
                            // no such parent both owner fields become empty strings rather than
                            // null.
                            var sobject = value.GetParent("user__vr");
                            if (sobject != null)
                            {
                                this.Followup.ownerid__v = sobject.id;
                               this.Followup.OwnerName = sobject.name__v;
                            }
                            else
                            {
                                this.Followup.ownerid__v = string.Empty;
                                this.Followup.OwnerName = string.Empty;
                            }
                        }

                        // The due date counts from today: with days_before_due__v of 3 the task is
                        // due three days after today, and 0 makes it due today.
                        this.Followup.ActivityDate = DateTime.Today.AddDays(value.days_before_due__v);
                    }
                }
            }
        }

        public bool CanEdit { get; set; }

        public bool SubjectChangeable
        {
            get { return _subjectChangeable; }
            // Plain field with no change notification, so a new value does not reach bindings on
            // its own.
            set { _subjectChangeable = value; }
        }

        public string Subject { get; set; }

        public string SubjectText
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_FOLLOWUP_SUBJECT,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT);
            }
        }

        public string WhoNameText
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_FOLLOWUP_ASSIGNEDTO,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT);
            }
        }

        public string WhatNameText
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_FOLLOWUP_NAME,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT);
            }
        }

        public string ActivityDateText
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_FOLLOWUP_DATE,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT);
            }
        }

        public string DescriptionText
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_FOLLOWUP_COMMENTS,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT);
            }
        }

        public string StatusText
        {
            get
            {
                // Label comes from the Task Status field metadata; when no definition is found the
                // text is empty.
                Field statusFieldDefn = MetadataProvider.GetFieldDefn("Task", "Status", true);
                if (statusFieldDefn != null)
                {
                    return statusFieldDefn.Label;
                }
                return string.Empty;
            }
        }

        private RelayCommand _lookupTappedCommand;
        public RelayCommand LookupTappedCommand
        {
            // The command is created on first access and reused after that.
            get { return _lookupTappedCommand ?? (_lookupTappedCommand = new RelayCommand(OnLookupTapped)); }
        }

        private void OnLookupTapped()
        {
            // Title is the plural label of user__sys, or null when no describe result is found.
            string title = MetadataProvider.GetDescribeObjectResult("user__sys", null)?.LabelPlural;
            Lookup lookup = new Lookup(title, "user__sys", false);

            VMLinkLabel vmLinkLabel = new VMLinkLabel("user__sys", false, false, null, false, null);
            lookup.VMLinkLabel = vmLinkLabel;
            // Each tap builds a new Lookup and subscribes to it; the chosen user is applied in
            // lookup_SearchCompleted.
            lookup.SearchCompleted += lookup_SearchCompleted;

            lookup.open();
        }

        private void lookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used, and only when it is a GenericObjectSummary;
            // otherwise the owner stays unchanged.
            if (e.AddedItems.Count > 0)
            {
                var vm = e.AddedItems[0] as GenericObjectSummary;
                if (vm != null)
                {
                    this.Followup.ownerid__v = vm.Id;
                    this.Followup.OwnerName = vm.Name;
                }
            }
        }
    }
}
