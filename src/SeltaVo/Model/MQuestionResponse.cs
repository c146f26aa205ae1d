/*
 * One response to a survey question, mapped to "question_response__v". The answer sits in typed
 * slots (text, number, decimal, date, datetime, answer choice), next to copies of the question
 * text, type, order and required flag, the score, and links to the survey question and survey
 * target. Most setters compare inline and raise RaisePropertyChanged only on a real change.
 * score__v is the exception and goes through the inherited SetProperty.
 */
using System;

namespace SeltaVo.Model
{
    public class MQuestionResponse : SObject
    {
        /// <summary>
        /// Backs answer_choice__v; the field name differs from the property, but the notification
        /// uses the property name "answer_choice__v".
        /// </summary>
        private String _answerChoices;
        private String _external_id__v;
        private DateTime? _date__v;
        private DateTime? _datetime__v;
        private int? _number__v;
        private decimal? _decimal__v;
        /// <summary>
        /// Non-nullable, so an unset order reads 0. Likewise required__v reads false when unset,
        /// which makes an unset value look the same as a real 0 or false.
        /// </summary>
        private long _order__v;
        private String _question_text__v;
        private String _type__v;
        private Boolean _required__v;
        private String _response__v;
        private String _response_hash__v;
        private String _survey_question__v;
        private String _survey_target__v;
        private String _text__v;
        /// <summary>
        /// Nullable, so a missing score stays null rather than reading 0.
        /// </summary>
        private long? _score;
        
        public MQuestionResponse()
        {
            this.SObjName = "question_response__v";
        }

        #region ExposedProperties
        /// <summary>
        /// An answer of a given type fills only its matching slot. The class does not check that
        /// type__v and the filled slot agree.
        /// </summary>
        public String answer_choice__v
        {
            get { return _answerChoices; }
            set { if (_answerChoices != value) { _answerChoices = value; RaisePropertyChanged("answer_choice__v"); } }
        }
        public String external_id__v
        {
            get { return _external_id__v; }
            set { if (_external_id__v != value) { _external_id__v = value; RaisePropertyChanged("external_id__v"); } }
        }
        public DateTime? date__v
        {
            get { return this._date__v; }
            set { if (this._date__v != value) { this._date__v = value; this.RaisePropertyChanged("date__v"); } }
        }
        public DateTime? datetime__v
        {
            get { return this._datetime__v; }
            set { if (this._datetime__v != value) { this._datetime__v = value; this.RaisePropertyChanged("datetime__v"); } }
        }
        /// <summary>
        /// Int32? is the same type as the int? backing field, so no conversion happens.
        /// </summary>
        public Int32? number__v
        {
            get { return this._number__v; }
            set { if (this._number__v != value) { this._number__v = value; this.RaisePropertyChanged("number__v"); } }
        }
        public decimal? decimal__v
        {
            get { return this._decimal__v; }
            set { if (this._decimal__v != value) { this._decimal__v = value; this.RaisePropertyChanged("decimal__v"); } }
        }
        public long order__v
        {
            get { return this._order__v; }
            set { if (this._order__v != value) { this._order__v = value; this.RaisePropertyChanged("order__v"); } }
        }
        public String question_text__v
        {
            get { return _question_text__v; }
            set { if (_question_text__v != value) { _question_text__v = value; RaisePropertyChanged("question_text__v"); } }
        }
        public String type__v
        {
            get { return this._type__v; }
            set { if (this._type__v != value) { this._type__v = value; this.RaisePropertyChanged("type__v"); } }
        }
        public Boolean required__v
        {
            get { return _required__v; }
            set { if (_required__v != value) { _required__v = value; RaisePropertyChanged("required__v"); } }
        }
        public String response__v
        {
            get { return _response__v; }
            set { if (_response__v != value) { _response__v = value; RaisePropertyChanged("response__v"); } }
        }
        public String response_hash__v
        {
            get { return _response_hash__v; }
            set { if (_response_hash__v != value) { _response_hash__v = value; RaisePropertyChanged("response_hash__v"); } }
        }
        /// <summary>
        /// Same compare-then-notify rule as the one-line setters, written out over several lines.
        /// </summary>
        public String survey_question__v
        {
            get { return _survey_question__v; }
            set
            {
                if (_survey_question__v != value)
                {
                    _survey_question__v = value;
                    RaisePropertyChanged("survey_question__v");
                }
            }
        }
        public String survey_target__v
        {
            get { return _survey_target__v; }
            set
            {
                if (_survey_target__v != value)
                {
                    _survey_target__v = value;
                    RaisePropertyChanged("survey_target__v");
                }
            }
        }
        public String text__v
        {
            get { return _text__v; }
            set { if (_text__v != value) { _text__v = value; RaisePropertyChanged("text__v"); } }
        }
        /// <summary>
        /// Goes through SetProperty instead of the inline compare used by the other properties.
        /// </summary>
        public long? score__v
        {
            get { return this._score; }
            set { SetProperty(ref this._score, value); }
        }
        #endregion

    }
}
