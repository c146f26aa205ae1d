/*
 * Models a commercial insight record (commercial_insight__v) whose fields all store through
 * SetProperty. FieldsHiddenOnCall and ShouldHideFieldOnCall decide which fields a call view leaves
 * out. SelectedCallAccountBindableProperty presents account__v as a non-null string for an account
 * control. Once the status is "submitted__v", both IsEditable and IsDeleteable return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Repository;

#pragma warning disable CS1591

namespace SeltaVo.Model
{
    public class MCommercialInsight : SObject
    {
        private string _summary;
        private string _insight;
        private DateTime? _date;
        private string _source;
        private string _commercialInsightStatus;
        private string _account;
        private string _product;
        private string _detailGroup;
        private string _call;

        public MCommercialInsight()
        {
            SObjName = "commercial_insight__v";
        }

        public string summary__v
        {
            get => _summary;
            set => SetProperty(ref _summary, value);
        }

        public string insight__v
        {
            get => _insight;
            set => SetProperty(ref _insight, value);
        }

        public DateTime? date__v
        {
            get => _date;
            set => SetProperty(ref _date, value);
        }

        public string source__v
        {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        public string commercial_insight_status__v
        {
            get => _commercialInsightStatus;
            set => SetProperty(ref _commercialInsightStatus, value);
        }

        public string account__v
        {
            get => _account;
            set => SetProperty(ref _account, value);
        }

        public string product__v
        {
            get => _product;
            set => SetProperty(ref _product, value);
        }

        public string detail_group__v
        {
            get => _detailGroup;
            set => SetProperty(ref _detailGroup, value);
        }

        public string call2__v
        {
            get => _call;
            set => SetProperty(ref _call, value);
        }

        /// <summary>
        /// The field keyword refers to the property's own backing storage, so these properties use
        /// the same SetProperty path as the explicit fields above without declaring one.
        /// </summary>
        public bool? agentic_call_enabled__v
        {
            get;
            set => SetProperty(ref field, value);
        }

        public string insight_quality_agent_ran__v
        {
            get;
            set => SetProperty(ref field, value);
        }

        public string last_initiated_by__sys
        {
            get;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Lists field names never shown on a call. Examples: a field named "date__v" is hidden,
        /// while a non-attachment "summary__v" is shown.
        /// </summary>
        private static readonly IReadOnlySet<string> FieldsHiddenOnCall = new HashSet<string>
        {
            "agentic_call_enabled__v", "call2__v", "commercial_insight_status__v", "created_by__v",
            "created_date__v", "date__v", "detail_group__v", "insight_quality_agent_ran__v", "last_initiated_by__sys",
            "mobile_id__v", "modified_by__v", "modified_date__v", "name__v", "ownerid__v"
        };

        /// <summary>
        ///     Used to make the control about the SelectedCallAccount for Commercial Insights
        ///     act as a string instead of as an MCallAccount model.
        /// </summary>
        public string SelectedCallAccountBindableProperty
        {
            // Returns an empty string instead of null, so a bound control always receives text.
            get => _account ?? string.Empty;
            set
            {
                // A null from the control is ignored, leaving the current account in place. An
                // unchanged value raises nothing.
                if (value == _account || value == null) return;

                // Writes through account__v, so the stored account and this bound view always hold
                // the same value.
                account__v = value;
                RaisePropertyChanged(nameof(SelectedCallAccountBindableProperty));
            }
        }

        /// <summary> Checks to see if user can make changes to this Commercial Insight </summary>
        /// <returns> Whether or not the Commercial Insight is editable </returns>
        public override bool IsEditable()
        {
            // Exact, case-sensitive match. A null or any other status leaves the insight editable.
            return commercial_insight_status__v != "submitted__v";
        }

        public override bool IsDeleteable()
        {
            // Status shouldn't be submitted in order to be able to delete
            return base.IsDeleteable() && commercial_insight_status__v != "submitted__v";
        }

        /// <summary>
        /// Lets callers refresh the bound account control, for example after changing account__v
        /// directly.
        /// </summary>
        public void RaisePropertyChangedForSelectedCallAccount()
        {
            RaisePropertyChanged(nameof(SelectedCallAccountBindableProperty));
        }
        public static bool ShouldHideFieldOnCall(Field field)
        {
            // A null field counts as hidden, and so does any attachment field, whatever its name.
            return field is null || FieldsHiddenOnCall.Contains(field.Name) || field.IsAttachment;
        }
    }
}
