/*
 * Maps a clinical_trial__v record that is tied to an account through account__v, with dates,
 * description, phase, role, sponsor, status and identifiers as properties. Every property follows
 * one pattern: the setter compares the value with its backing field and raises a change
 * notification under the property's own name only when the value really changes. FieldsToNotClone
 * extends the base class's exclusion set with clinical_trial_status__v.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Model
{
    public class MClinicalTrial : SObject
    {
        public MClinicalTrial()
        {
            // The constructor sets the object name, so every instance carries it before any
            // property is assigned.
            this.SObjName = "clinical_trial__v";
        }

        #region Fields and Properties
        private string _account__v;
        public string account__v
        {
            set
            {
                // != on strings compares their contents, not their references, so assigning an
                // equal string raises no notification.
                if (_account__v != value)
                {
                    _account__v = value;
                    RaisePropertyChanged("account__v");
                }
            }
            get { return _account__v; }
        }

        private DateTime? _date__v;
        public DateTime? date__v
        {
            set
            {
                // The nullable comparison counts null to a date, or a date to null, as a change
                // and notifies. Two DateTime values compare by ticks only, so the same ticks with
                // a different Kind raise nothing.
                if (_date__v != value)
                {
                    _date__v = value;
                    RaisePropertyChanged("date__v");
                }
            }
            get { return _date__v; }
        }

        private string _description__v;
        public string description__v
        {
            set
            {
                if (_description__v != value)
                {
                    _description__v = value;
                    RaisePropertyChanged("description__v");
                }
            }
            get { return _description__v; }
        }

        /// <summary>
        /// end_date__v and start_date__v are stored independently, and nothing here compares one
        /// with the other.
        /// </summary>
        private DateTime? _end_date__v;
        public DateTime? end_date__v
        {
            set
            {
                if (_end_date__v != value)
                {
                    _end_date__v = value;
                    RaisePropertyChanged("end_date__v");
                }
            }
            get { return _end_date__v; }
        }

        private string _external_id__v;
        public string external_id__v
        {
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
            get { return _external_id__v; }
        }

        private string _id__v;
        public string id__v
        {
            set
            {
                if (_id__v != value)
                {
                    _id__v = value;
                    RaisePropertyChanged("id__v");
                }
            }
            get { return _id__v; }
        }

        private string _phase__v;
        public string phase__v
        {
            set
            {
                if (_phase__v != value)
                {
                    _phase__v = value;
                    RaisePropertyChanged("phase__v");
                }
            }
            get { return _phase__v; }
        }

        private string _role__v;
        public string role__v
        {
            set
            {
                if (_role__v != value)
                {
                    _role__v = value;
                    RaisePropertyChanged("role__v");
                }
            }
            get { return _role__v; }
        }

        private string _sponsor__v;
        public string sponsor__v
        {
            set
            {
                if (_sponsor__v != value)
                {
                    _sponsor__v = value;
                    RaisePropertyChanged("sponsor__v");
                }
            }
            get { return _sponsor__v; }
        }

        private DateTime? _start_date__v;
        public DateTime? start_date__v
        {
            set
            {
                if (_start_date__v != value)
                {
                    _start_date__v = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
            get { return _start_date__v; }
        }

        private string _clinical_trial_status__v;
        public string clinical_trial_status__v
        {
            set
            {
                if (_clinical_trial_status__v != value)
                {
                    _clinical_trial_status__v = value;
                    RaisePropertyChanged("clinical_trial_status__v");
                }
            }
            get { return _clinical_trial_status__v; }
        }

        public override HashSet<string> FieldsToNotClone
        {
            get 
            {
                // Starts from the base set and adds the status field; HashSet.Add does nothing if
                // the field is already present.
                var fields = base.FieldsToNotClone;
                fields.Add("clinical_trial_status__v");
                return fields;
            } 
        }
        #endregion
    }
}
