/*
 * Holds one suggestion feedback record as ten string properties on top of SObject. Each property
 * stores into its own field and then calls RaisePropertyChanged under its own name. No setter
 * compares with the old value and no property reads another, so they can be set in any order. The
 * constructor sets the object name suggestion_feedback__v.
 */
namespace SeltaVo.Model
{
    public class MSuggestionFeedback : SObject
    {
        string _suggestion__v;
        public string suggestion__v
        {
            get { return _suggestion__v; }
            set { _suggestion__v = value; RaisePropertyChanged("suggestion__v"); }
        }

        string _account__v;
        public string account__v
        {
            get { return _account__v; }
            set { _account__v = value; RaisePropertyChanged("account__v"); }
        }

        string _activity_execution_type__v;
        public string activity_execution_type__v
        {
            get { return _activity_execution_type__v; }
            set { _activity_execution_type__v = value; RaisePropertyChanged("activity_execution_type__v"); }
        }

        /// <summary>
        /// call2__v and call_objective__v are plain strings, and nothing here ties them to the
        /// suggestion__v or account__v values.
        /// </summary>
        string _call2__v;
        public string call2__v
        {
            get { return _call2__v; }
            set { _call2__v = value; RaisePropertyChanged("call2__v"); }
        }

        string _call_objective__v;
        public string call_objective__v
        {
            get { return _call_objective__v; }
            set { _call_objective__v = value; RaisePropertyChanged("call_objective__v"); }
        }

        /// <summary>
        /// The four dismiss feedback slots are independent strings, and nothing orders, requires or
        /// validates them against each other.
        /// </summary>
        string _dismissfeedback1__v;
        public string dismissfeedback1__v
        {
            get { return _dismissfeedback1__v; }
            set { _dismissfeedback1__v = value; RaisePropertyChanged("dismissfeedback1__v"); }
        }

        string _dismissfeedback2__v;
        public string dismissfeedback2__v
        {
            get { return _dismissfeedback2__v; }
            set { _dismissfeedback2__v = value; RaisePropertyChanged("dismissfeedback2__v"); }
        }

        string _dismissfeedback3__v;
        public string dismissfeedback3__v
        {
            get { return _dismissfeedback3__v; }
            set { _dismissfeedback3__v = value; RaisePropertyChanged("dismissfeedback3__v"); }
        }

        string _dismissfeedback4__v;
        public string dismissfeedback4__v
        {
            get { return _dismissfeedback4__v; }
            set { _dismissfeedback4__v = value; RaisePropertyChanged("dismissfeedback4__v"); }
        }

        string _sent_email__v;
        public string sent_email__v
        {
            get { return _sent_email__v; }
            set { _sent_email__v = value; RaisePropertyChanged("sent_email__v"); }
        }

        /// <summary>
        /// Sets the object name suggestion_feedback__v on each new instance; every other property
        /// stays null until assigned.
        /// </summary>
        public MSuggestionFeedback()
        {
            SObjName = "suggestion_feedback__v";
        }
    }
}
