/*
 * Holds one record of the "mc_cycle__v" object: optional start and end dates, two long thresholds,
 * a description, an external id, a pull-through flag and a status string. Each setter compares the
 * new value with the stored one and, only when they differ, stores it and then raises a change
 * notification carrying the property's name, so assigning the same value again notifies nobody.
 * The status field is also added to the set of fields that cloning skips.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Model.MCCP
{
    public class MMCCycle : SObject
    {
        public MMCCycle()
            : base()
        {
            // The base constructor runs first, so this name overrides anything the base class
            // assigned.
            this.SObjName = "mc_cycle__v";
        }

        private DateTime? _start_date__v;
        public DateTime? start_date__v
        {
            get { return _start_date__v; }
            set
            {
                // The lifted != on DateTime? treats two nulls as equal and null against a date as
                // different, so clearing a set date still raises a notification.
                if (_start_date__v != value)
                {
                    // The field is stored before the notification, so handlers that read the
                    // property see the new value.
                    _start_date__v = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }

        private DateTime? _end_date__v;
        public DateTime? end_date__v
        {
            get { return _end_date__v; }
            set
            {
                if (_end_date__v != value)
                {
                    _end_date__v = value;
                    RaisePropertyChanged("end_date__v");
                }
            }
        }

        /// <summary>
        /// Starts at 0 until assigned, and assigning 0 first raises no notification because the
        /// value does not change.
        /// </summary>
        private long _under_reached_threshold__v;
        public long under_reached_threshold__v
        {
            get { return _under_reached_threshold__v; }
            set
            {
                if (_under_reached_threshold__v != value)
                {
                    _under_reached_threshold__v = value;
                    RaisePropertyChanged("under_reached_threshold__v");
                }
            }
        }

        private long _over_reached_threshold__v;
        public long over_reached_threshold__v
        {
            get { return _over_reached_threshold__v; }
            set
            {
                if (_over_reached_threshold__v != value)
                {
                    _over_reached_threshold__v = value;
                    RaisePropertyChanged("over_reached_threshold__v");
                }
            }
        }

        private string _description__v;
        public string description__v
        {
            get { return _description__v; }
            set
            {
                // String != compares contents, so assigning an equal string held in a different
                // instance raises nothing.
                if (_description__v != value)
                {
                    _description__v = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }

        private string _external_id__v;
        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        /// <summary>
        /// Defaults to false, so only a first assignment of true raises a notification.
        /// </summary>
        private bool _calculate_pull_through__v;
        public bool calculate_pull_through__v
        {
            get { return _calculate_pull_through__v; }
            set
            {
                if (_calculate_pull_through__v != value)
                {
                    _calculate_pull_through__v = value;
                    RaisePropertyChanged("calculate_pull_through__v");
                }
            }
        }

        private string _mc_cycle_status__v;
        public string mc_cycle_status__v
        {
            get { return _mc_cycle_status__v; }
            set
            {
                if (_mc_cycle_status__v != value)
                {
                    _mc_cycle_status__v = value;
                    RaisePropertyChanged("mc_cycle_status__v");
                }
            }
        }

        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // HashSet.Add ignores a name that is already present, so the status field appears
                // once even if the base set lists it.
                HashSet<string> toReturn = base.FieldsToNotClone;
                toReturn.Add("mc_cycle_status__v");
                return toReturn;
            }
        }
    }
}
