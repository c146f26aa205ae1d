/*
 * Holds one survey record on top of SObject as observable properties: open and lock flags, a date
 * range, score bounds, targeting strings such as territories, segment and account types, and
 * stored counts. Most setters compare with the current value and only write it and call
 * RaisePropertyChanged on a change. allow_anonymous_responses__v, detail_group__v and
 * target_type__v instead pass their field by reference to SetProperty. FieldsToNotClone adds
 * survey_status__v to the set inherited from SObject, and the static ValidStatus list holds two
 * status names shared across all instances. The constructor sets the object name survey__v.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Model
{
    public class MSurvey : SObject
    {
        bool _open;
        public bool open__v
        {
            get { return _open; }
            set
            {
                if (_open != value)
                {
                    _open = value;
                    RaisePropertyChanged("open__v");
                }
            }
        }

        bool _allowAnonymousResponses;
        public bool allow_anonymous_responses__v
        {
            get => _allowAnonymousResponses;
            set => SetProperty(ref _allowAnonymousResponses, value);
        }

        /// <summary>
        /// account_types__v, channels__v and territories__v hold whatever text is assigned; this
        /// class does not split or parse them.
        /// </summary>
        string _accountTypes;
        public string account_types__v
        {
            get { return _accountTypes; }
            set
            {
                if (_accountTypes != value)
                {
                    _accountTypes = value;
                    RaisePropertyChanged("account_types__v");
                }
            }
        }

        string _assignmentType;
        public string assignment_type__v
        {
            get { return _assignmentType; }
            set
            {
                if (_assignmentType != value)
                {
                    _assignmentType = value;
                    RaisePropertyChanged("assignment_type__v");
                }
            }
        }

        string _channels;
        public string channels__v
        {
            get { return _channels; }
            set
            {
                if (_channels != value)
                {
                    _channels = value;
                    RaisePropertyChanged("channels__v");
                }
            }
        }

        DateTime? _endDate;
        public DateTime? end_date__v
        {
            get { return _endDate; }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    RaisePropertyChanged("end_date__v");
                }
            }
        }

        /// <summary>
        /// expired__v is a string, while open__v and lock__v are bools, and no code here links
        /// expired__v to end_date__v or open__v.
        /// </summary>
        string _expired;
        public string expired__v
        {
            get { return _expired; }
            set
            {
                if (_expired != value)
                {
                    _expired = value;
                    RaisePropertyChanged("expired__v");
                }
            }
        }

        string _territory;
        public string territory__v
        {
            get { return _territory; }
            set
            {
                if (_territory != value)
                {
                    _territory = value;
                    RaisePropertyChanged("territory__v");
                }
            }
        }

        string _territories;
        public string territories__v
        {
            get { return _territories; }
            set
            {
                if (_territories != value)
                {
                    _territories = value;
                    RaisePropertyChanged("territories__v");
                }
            }
        }

        string _language;
        public string language__v
        {
            get { return _language; }
            set
            {
                if (_language != value)
                {
                    _language = value;
                    RaisePropertyChanged("language__v");
                }
            }
        }

        bool _lock;
        public bool lock__v
        {
            get { return _lock; }
            set
            {
                if (_lock != value)
                {
                    _lock = value;
                    RaisePropertyChanged("lock__v");
                }
            }
        }

        /// <summary>
        /// The max and min scores are longs compared before storing, and no setter checks that min
        /// is at most max. For example, setting min_score__v to 10 while max_score__v is 5 stores
        /// both as given.
        /// </summary>
        long _maxScore;
        public long max_score__v
        {
            get { return _maxScore; }
            set
            {
                if (_maxScore != value)
                {
                    _maxScore = value;
                    RaisePropertyChanged("max_score__v");
                }
            }
        }

        long _minScore;
        public long min_score__v
        {
            get { return _minScore; }
            set
            {
                if (_minScore != value)
                {
                    _minScore = value;
                    RaisePropertyChanged("min_score__v");
                }
            }
        }

        string _product;
        public string product__v
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }

        string _detail_group__v;
        public string detail_group__v
        {
            get { return _detail_group__v; }
            set { SetProperty(ref _detail_group__v, value); }
        }

        /// <summary>
        /// This is a string rather than a bool, so any on or off meaning depends on the text stored
        /// in it.
        /// </summary>
        string _enable_employee_comment__v;
        public string enable_employee_comment__v
        {
            get { return _enable_employee_comment__v; }
            set
            {
                if (_enable_employee_comment__v != value)
                {
                    _enable_employee_comment__v = value;
                    RaisePropertyChanged("enable_employee_comment__v");
                }
            }
        }

        /// <summary>
        /// Region__c and region__v have separate backing fields and notify under their own names;
        /// setting one does not update the other.
        /// </summary>
        string _region;
        public string Region__c
        {
            get { return _region; }
            set
            {
                if (_region != value)
                {
                    _region = value;
                    RaisePropertyChanged("Region__c");
                }
            }
        }

        string _regionvod;
        public string region__v
        {
            get { return _regionvod; }
            set
            {
                if (_regionvod != value)
                {
                    _regionvod = value;
                    RaisePropertyChanged("region__v");
                }
            }
        }

        /// <summary>
        /// Response_Count_vod__c and Target_Count_vod__c are plain stored counts, and nothing here
        /// computes them from responses or targets.
        /// </summary>
        long _responseCount;
        public long Response_Count_vod__c
        {
            get { return _responseCount; }
            set
            {
                if (_responseCount != value)
                {
                    _responseCount = value;
                    RaisePropertyChanged("Response_Count_vod__c");
                }
            }
        }

        string _segment;
        public string segment__v
        {
            get { return _segment; }
            set
            {
                if (_segment != value)
                {
                    _segment = value;
                    RaisePropertyChanged("segment__v");
                }
            }
        }

        /// <summary>
        /// The start and end dates are stored independently, and nothing here checks that the start
        /// comes before the end.
        /// </summary>
        DateTime? _startDate;
        public DateTime? start_date__v
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }

        /// <summary>
        /// Compared before storing, like its neighbours; this is the one field that
        /// FieldsToNotClone adds below.
        /// </summary>
        string _survey_status__v;
        public string survey_status__v
        {
            get { return _survey_status__v; }
            set
            {
                if (_survey_status__v != value)
                {
                    _survey_status__v = value;
                    RaisePropertyChanged("survey_status__v");
                }
            }
        }

        string _targetType;
        public string target_type__v
        {
            get { return _targetType; }
            set { SetProperty(ref _targetType, value); }
        }

        long _targetCount;
        public long Target_Count_vod__c
        {
            get { return _targetCount; }
            set
            {
                if (_targetCount != value)
                {
                    _targetCount = value;
                    RaisePropertyChanged("Target_Count_vod__c");
                }
            }
        }

        bool _zvodQuestions;
        public bool zvod_Questions_vod__c
        {
            get { return _zvodQuestions; }
            set
            {
                if (_zvodQuestions != value)
                {
                    _zvodQuestions = value;
                    RaisePropertyChanged("zvod_Questions_vod__c");
                }
            }
        }

        bool _zvodSegments;
        public bool zvod_Segments_vod__c
        {
            get { return _zvodSegments; }
            set
            {
                if (_zvodSegments != value)
                {
                    _zvodSegments = value;
                    RaisePropertyChanged("zvod_Segments_vod__c");
                }
            }
        }

        bool _zvodTargets;
        public bool zvod_Targets_vod__c
        {
            get { return _zvodTargets; }
            set
            {
                if (_zvodTargets != value)
                {
                    _zvodTargets = value;
                    RaisePropertyChanged("zvod_Targets_vod__c");
                }
            }
        }

        /// <summary>
        /// Reads the base set on every access and adds survey_status__v to it. Because HashSet.Add
        /// ignores a name already present, repeated reads leave the name in the set only once, even
        /// if the base hands back the same set each time.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                var retVal = base.FieldsToNotClone;
                retVal.Add("survey_status__v");
                return retVal;
            }
        }

        /// <summary>
        /// A static list shared by all MSurvey instances, holding two status names. No code here
        /// checks survey_status__v against it.
        /// </summary>
        public static List<string> ValidStatus = new List<string> { "pending__v", "saved__v" };

        /// <summary>
        /// Sets the object name survey__v on each instance; scores and counts start at 0, flags at
        /// false and strings and dates at null.
        /// </summary>
        public MSurvey()
        {
            SObjName = "survey__v";
        }
    }
}
