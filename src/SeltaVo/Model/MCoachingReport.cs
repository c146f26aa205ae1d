/*
 * Models a coaching report record (coaching_report__v) with manager, employee, status and review
 * date. Each setter stores a value and raises a change notification only when the value differs
 * from the current one, so assigning an equal value is silent.
 */
using System;
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Repository;

#pragma warning disable CS1591

namespace SeltaVo.Model
{
    /// <summary>
    ///     Model object for Coaching_Report_vod object
    /// </summary>
    public class MCoachingReport : SObject
    {
        private string _manager;
        private string _employee;
        private string _status;
        /// <summary>
        /// Nullable, so a report can have no review date. Comparing null to null counts as equal
        /// and raises nothing.
        /// </summary>
        private DateTime? _reviewDate;

        /// <summary>
        ///     Default constructor for MCoachingReport
        /// </summary>
        public MCoachingReport()
        {
            SObjName = "coaching_report__v";
        }

        public string manager__v
        {
            get => _manager;
            set
            {
                // String comparison here is by value, so assigning a new string with the same text
                // raises no notification.
                if (_manager != value)
                {
                    _manager = value;
                    RaisePropertyChanged(nameof(manager__v));
                }
            }
        }

        public string employee__v
        {
            get => _employee;
            set
            {
                if (_employee != value)
                {
                    _employee = value;
                    RaisePropertyChanged(nameof(employee__v));
                }
            }
        }

        public string coaching_report_status__v
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged(nameof(coaching_report_status__v));
                }
            }
        }

        public DateTime? review_date__v
        {
            get => _reviewDate;
            set
            {
                if (_reviewDate != value)
                {
                    _reviewDate = value;
                    RaisePropertyChanged(nameof(review_date__v));
                }
            }
        }

        /// <summary>
        ///     Collects all of the field names that shouldn't be cloned
        /// </summary>
        /// <returns>HashSet of field names</returns>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // Extends the base set with the status field. Using nameof keeps the entry spelled
                // exactly like the property.
                var fieldsToNotClone = base.FieldsToNotClone;
                fieldsToNotClone.Add(nameof(coaching_report_status__v));
                return fieldsToNotClone;
            }
        }
    }
}
