/*
 * Holds the fields of a call follow-up task template, with every setter routed through
 * SetProperty, and turns a template into a task that is ready to fill in. SetFieldDefaultValues
 * fills the due date, assignee, account and blank custom fields from the template's settings and
 * from metadata. ProductKey packs the product and detail group into one key and unpacks them
 * again. The two Copy overloads pull values from an existing task or from another template.
 */
#define TRACE

using System;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;
using System.Linq;

namespace SeltaVo.Model
{
    public class MCallFollowupTaskTemplate : SObject
    {
        public MCallFollowupTaskTemplate()
        {
            // Names the stored object type. MCallFollowupTemplate uses the same name, and
            // SetFieldDefaultValues looks up fields under it too.
            this.SObjName = "call_followup_template__v";
        }
        private bool _assignToCreator;

        public bool assign_to_creator__v
        {
            get
            {
                return _assignToCreator;
            }

            set
            {
                SetProperty(ref _assignToCreator, value);
            }
        }

        private string _assignedTo;

        public string assigned_to__v
        {
            get
            {
                return _assignedTo;
            }

            set
            {
                SetProperty(ref _assignedTo, value);
            }
        }

        private int _daysBeforeDue;

        public int days_before_due__v
        {
            get
            {
                return _daysBeforeDue;
            }

            set
            {
                SetProperty(ref _daysBeforeDue, value);
            }
        }

        private DateTime? _dueDate;

        public DateTime? due_date__v
        {
            get
            {
                return _dueDate;
            }

            set
            {
                SetProperty(ref _dueDate, value);
            }
        }

        private DateTime? _uploadTimeStamp;

        public DateTime? UploadTimeStamp
        {
            get
            {
                return this._uploadTimeStamp;
            }

            set
            {
                SetProperty(ref _uploadTimeStamp, value);
            }
        }

        private DateTime? _systemModStamp;

        public DateTime? systemmodstamp__v
        {
            get
            {
                return _systemModStamp;
            }

            set
            {
                SetProperty(ref _systemModStamp, value);
            }
        }

        private string _globalIdSys;

        public string global_id__sys
        {
            get
            {
                return _globalIdSys;
            }

            set
            {
                SetProperty(ref _globalIdSys, value);
            }
        }

        private string _user;

        public string user__v
        {
            get
            {
                return _user;
            }

            set
            {
                SetProperty(ref _user, value);
            }
        }

        private string _description;

        public string description__v
        {
            get
            {
                return _description;
            }

            set
            {
                SetProperty(ref _description, value);
            }
        }

        private bool _defaultTask;

        public bool default_task__v
        {
            get
            {
                return _defaultTask;
            }

            set
            {
                SetProperty(ref _defaultTask, value);
            }
        }

        private bool _complete;

        public bool complete__v
        {
            get
            {
                return _complete;
            }

            set
            {
                SetProperty(ref _complete, value);
            }
        }

        private string _language;

        public string language__v
        {
            get
            {
                return _language;
            }

            set
            {
                SetProperty(ref _language, value);
            }
        }

        private string _product;

        public string product__v
        {
            get
            {
                return _product;
            }

            set
            {
                SetProperty(ref _product, value);
            }
        }

        private string _status;

        public string status__v
        {
            get
            {
                return _status;
            }

            set
            {
                SetProperty(ref _status, value);
            }
        }

        private string _detailGroup;

        public string detail_group__v
        {
            get
            {
                return _detailGroup;
            }

            set { SetProperty(ref _detailGroup, value); }
        }

        public string ProductKey
        {
            get
            {
                // Combines product__v and detail_group__v into a single key through
                // MProduct.ToProductKey, which is the form the setter splits back apart.
                return MProduct.ToProductKey(product__v, detail_group__v);
            }

            set
            {
                // A null key is ignored and leaves both parts as they were.
                if (value == null)
                    return;
                string[] strs = value.Split(MProduct.KeySeparator);
                // Exactly two parts means detail group, then product. Any other count, including a
                // key with no separator, clears the detail group and keeps only the first part as
                // the product, so a bare key P1 gives product P1 and no detail group.
                if (strs.Length == 2)
                {
                    detail_group__v = strs[0];
                    product__v = strs[1];
                }
                else
                {
                    detail_group__v = null;
                    product__v = strs[0];
                }
            }
        }

        private string _account;

        public string account__v
        {
            get
            {
                return _account;
            }

            set
            {
                SetProperty(ref _account, value);
            }
        }

        public override string ToString()
        {
            return name__v;
        }

        public void SetFieldDefaultValues(string currentUserId, string account)
        {
            // A nonzero days_before_due__v overrides any stored due date and counts from the
            // current moment, time of day included. With 3 the due date becomes now plus three
            // days, and a negative count lands in the past.
            if (days_before_due__v != 0)
                due_date__v = DateTime.Now.AddDays(days_before_due__v);
            // With zero days and no usable stored date (null or DateTime.MinValue), the due date
            // falls back to midnight today.
            if (null == due_date__v || DateTime.MinValue == due_date__v)
                due_date__v = DateTime.Today; // we don't need to show time

            // The assignee is the current user when assign_to_creator__v is set, otherwise user__v
            // when it holds text. If neither applies, assigned_to__v keeps its current value.
            if (assign_to_creator__v)
                assigned_to__v = currentUserId;
            else if (StringExtensions.IsSomething(user__v))
                assigned_to__v = user__v;

            // The description always starts empty, whatever the template held.
            description__v = null;

            account__v = account;
            // Custom fields are those whose names end in __c. A field gets its default only if its
            // current value is null or an empty string, so a field that already holds text or any
            // non-string value keeps it.
            var fields = MetadataProvider.GetObjectFields("call_followup_template__v");
            fields.Where(field => field.Name.EndsWith("__c") &&
                                  ((GetValue(field.Name) ?? "") as string) == "").ForEach(
                field => SetFieldDefaultValue(field, false));
        }

        public void Copy(MCallFollowupTask source)
        {
            // Takes over the task's id, mobile id and its new, changed and deleted flags, so this
            // object ends up with the same identity and save state as the task.
            this.id = source.id;
            this.name__v = source.name__v;
            this.mobile_id__v = source.mobile_id__v;
            this.status__v = source.status__v;
            this.complete__v = source.complete__v;
            this.UploadTimeStamp = source.UploadTimeStamp;
            this.systemmodstamp__v = source.systemmodstamp__v;
            this.due_date__v = source.due_date__v;
            this.global_id__sys = source.global_id__sys;
            this.detail_group__v = source.detail_group__v;
            this.assigned_to__v = source.assigned_to__v;
            this.description__v = source.description__v;
            this.account__v = source.account__v;
            this.product__v = source.product__v;
            this.CustomFields = source.CustomFields;
            this.IsChanged_vod = source.IsChanged_vod;
            this.IsNew_vod = source.IsNew_vod;
            this.IsDeleted = source.IsDeleted;

            this.complete__v = source.complete__v;
        }

        public void Copy(MCallFollowupTaskTemplate source)
        {
            // Copies only the template settings. The id, mobile_id__v, status and the new, changed
            // and deleted flags stay as they were, so this object keeps its own identity.
            this.name__v = source.name__v;
            this.created_by__v = source.created_by__v;
            this.detail_group__v = source.detail_group__v;
            this.assigned_to__v = source.assigned_to__v;
            this.description__v = source.description__v;
            this.product__v = source.product__v;
            this.due_date__v = source.due_date__v;
            this.language__v = source.language__v;
            this.account__v = source.account__v;
            this.assign_to_creator__v = source.assign_to_creator__v;
            this.user__v = source.user__v;
            this.days_before_due__v = source.days_before_due__v;
            this.default_task__v = source.default_task__v;
            this.CustomFields = source.CustomFields;
        }
    }
}
