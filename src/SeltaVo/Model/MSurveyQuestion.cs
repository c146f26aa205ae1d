/*
 * Holds one survey question record on top of SObject: text, an answer choice string, score bounds
 * as doubles, an order number, a required flag and a survey__v string. Every setter compares the
 * new value with the stored one and only writes it and calls RaisePropertyChanged on a change, so
 * a repeated assignment stays silent. The constructor sets the object name survey_question__v.
 */
namespace SeltaVo.Model
{
    public class MSurveyQuestion : SObject
    {
        string _answerChoice;
        public string answer_choice__v
        {
            get { return _answerChoice; }
            set
            {
                if (_answerChoice != value)
                {
                    _answerChoice = value;
                    RaisePropertyChanged("answer_choice__v");
                }
            }
        }

        string _externalId;
        public string external_id__v
        {
            get { return _externalId; }
            set
            {
                if (_externalId != value)
                {
                    _externalId = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        /// <summary>
        /// The scores are doubles compared with !=. Assigning NaN raises every time because NaN
        /// never equals itself, while switching between 0.0 and -0.0 raises nothing because the two
        /// compare equal.
        /// </summary>
        double _maxScore;
        public double max_score__v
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

        double _minScore;
        public double min_score__v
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

        string _question;
        public string question__v
        {
            get { return _question; }
            set
            {
                if (_question != value)
                {
                    _question = value;
                    RaisePropertyChanged("question__v");
                }
            }
        }

        /// <summary>
        /// order__v is an int that defaults to 0, and nothing here keeps it unique across
        /// questions.
        /// </summary>
        int _order;
        public int order__v
        {
            get { return _order; }
            set
            {
                if (_order != value)
                {
                    _order = value;
                    RaisePropertyChanged("order__v");
                }
            }
        }

        string _text;
        public string text__v
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    RaisePropertyChanged("text__v");
                }
            }
        }

        bool _required;
        public bool required__v
        {
            get { return _required; }
            set
            {
                if (_required != value)
                {
                    _required = value;
                    RaisePropertyChanged("required__v");
                }
            }
        }

        string _survey;
        /// <summary>
        /// Holds survey__v as a plain string, with no check against any MSurvey instance.
        /// </summary>
        public string survey__v
        {
            get { return _survey; }
            set
            {
                if (_survey != value)
                {
                    _survey = value;
                    RaisePropertyChanged("survey__v");
                }
            }
        }

        /// <summary>
        /// Sets the object name survey_question__v; required__v starts false, the scores and order
        /// start at 0, and the strings start at null.
        /// </summary>
        public MSurveyQuestion()
        {
            SObjName = "survey_question__v";
        }
    }
}
