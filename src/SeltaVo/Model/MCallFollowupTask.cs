/*
 * Holds a follow-up task of a call under the object name call_followup_task__v, with every
 * property stored through the base class's SetProperty. ProductKey builds or splits a combined
 * product and detail-group key through MProduct. Copy fills a task from an
 * MCallFollowupTaskTemplate and marks the task assigned when the template names an assignee.
 */
using System;

namespace SeltaVo.Model
{   
	public class MCallFollowupTask : SObject
	{
		public MCallFollowupTask()
		{
			SObjName = "call_followup_task__v";
		}

		private string _account;
		private bool _assigned;
		private string _assignedTo;
		private string _call;
		/// <summary>
		/// These four backing fields are public, so code that writes them directly goes around
		/// SetProperty.
		/// </summary>
		public bool _complete;
		public DateTime? _completionDate;
		public DateTime? _modifiedDate;
		public DateTime? _firstAssignedDate;
		private string _description;
		private DateTime? _dueDate;
		private DateTime? _lastAssignedDate;
		private DateTime? _uploadTimeStamp;
		private DateTime? _systemModStamp;
		private string _lifecycle;
		private string _state;
		private string _stateStageIdSys;
		private string _stageSys;
		private string _globalIdSys;
		private string _linkSys;
		private string _prioritySys;
		private string _product;
		private string _status;
		private string _detailGroup;
		
		public string account__v
		{
			get { return _account; }
			set { base.SetProperty(ref this._account, value); }
		}
		public bool assigned__v
		{
			get { return _assigned; }
			set { base.SetProperty(ref this._assigned, value); }
		}
		public string assigned_to__v
		{
			get { return _assignedTo; }
			set { base.SetProperty(ref this._assignedTo, value); }
		}
		public string call__v
		{
			get { return _call; }
			set { base.SetProperty(ref this._call, value); }
		}
		public bool complete__v
		{
			get { return _complete; }
			set { base.SetProperty(ref this._complete, value);}
		}
		public DateTime? completion_date__v
		{
			get { return _completionDate; }
			set { base.SetProperty(ref this._completionDate, value); }
		}
		public DateTime? modified_date__v
		{
		 	get { return _modifiedDate; }
			set { base.SetProperty(ref this._modifiedDate, value); }
		}
		public DateTime? first_assigned_date__v
		{
		 	get { return _firstAssignedDate; }
			set { base.SetProperty(ref this._firstAssignedDate, value); }
		}
		public string description__v
		{
			get { return _description; }
			set { base.SetProperty(ref this._description, value); }
		}
		public DateTime? due_date__v
		{
			get { return _dueDate; }
			set { base.SetProperty(ref this._dueDate, value); }
		}
		public DateTime? last_assigned_date__v
		{
		 	get { return _lastAssignedDate; }
			set { base.SetProperty(ref this._lastAssignedDate, value); }
		}
		public DateTime? UploadTimeStamp
		{
		 	get { return _uploadTimeStamp; }
			set { base.SetProperty(ref this._uploadTimeStamp, value); }
		}
		public DateTime? systemmodstamp__v
		{
			get { return _systemModStamp; }
			set { base.SetProperty(ref this._systemModStamp, value); }
		}
		public string lifecycle__v
		{
			get { return _lifecycle; }
			set { base.SetProperty(ref this._lifecycle, value); }
		}
		public string state__v
		{
			get { return _state; }
			set { base.SetProperty(ref this._state, value); }
		}
		public string state_stage_id__sys
		{
			get { return _stateStageIdSys; }
			set { base.SetProperty(ref this._stateStageIdSys, value); }
		}
		public string stage__sys
		{
			get { return _stageSys; }
			set { base.SetProperty(ref this._stageSys, value); }
		}
		public string global_id__sys
		{
			get { return _globalIdSys; }
			set { base.SetProperty(ref this._globalIdSys, value); }
		}
		public string link__sys
		{
			get { return _linkSys; }
			set { base.SetProperty(ref this._linkSys, value); }
		}
		public string priority__sys
		{
			get { return _prioritySys; }
			set { base.SetProperty(ref this._prioritySys, value); }
		}
		public string product__v
		{
			get { return _product; }
			set { base.SetProperty(ref this._product, value); }
		}
		public string status__v
		{
			get { return _status; }
			set { base.SetProperty(ref this._status, value); }
		}
        public string detail_group__v
        {
            get { return _detailGroup; }
            set { base.SetProperty(ref this._detailGroup, value); }
        }

        public string ProductKey
        {
            // detail_group__v and product__v here return null when unset, so either one can reach
            // MProduct.ToProductKey as null.
            get { return MProduct.ToProductKey(this.product__v, this.detail_group__v); }
            set {
                // A null key leaves both fields as they were.
                if (value != null) {
                    string[] parts = value.Split(MProduct.KeySeparator, StringSplitOptions.None);
                    // Exactly two parts set the group from the first and the product from the
                    // second; a key without the separator clears the group and becomes the product
                    // whole, and three or more parts clear the group and keep only the first part.
                    if (parts.Length == 2) {
                        this.detail_group__v = parts[0];
                        this.product__v = parts[1];
                    } else {
                        this.detail_group__v = null;
                        this.product__v = parts[0];
                    }
                }                
            }
        }

        /// <summary>
        /// Takes the custom fields, name, due date, detail group, assignee, description, account
        /// and product from the template; call, completion, status, state and the system fields
        /// keep their current values.
        /// </summary>
        public void Copy(MCallFollowupTaskTemplate source)
		{
			this.CustomFields = source.CustomFields;
			this.name__v = source.name__v;
			this.due_date__v = source.due_date__v;
			this.detail_group__v = source.detail_group__v;
			this.assigned_to__v = source.assigned_to__v;
			this.description__v = source.description__v;
            this.account__v = source.account__v;
            this.product__v = source.product__v;
			// Checked after assigned_to__v has been set above; a blank or whitespace-only assignee
			// leaves assigned__v at its current value rather than setting it to false.
			if (!String.IsNullOrWhiteSpace(this.assigned_to__v)) {
				this.assigned__v = true;
			}
		}

	}
}
