using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.ViewModels;
using Tortenex.CrmDesktop.Common.ViewModels.Survey;

namespace SeltaVo.ViewModel.Survey
{
    /// <summary>
    /// Represents a question in the survey
    /// </summary>
    public class SurveyQuestionItem : TortenexObservableObject
    {
        /// <summary>
        /// The provider is resolved from the service locator when the item is constructed, so a
        /// registered IMetadataProvider must exist before any question is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Indicates whether or not the user can edit this question
        /// </summary>
        private bool _isEditable;
        /// <summary>
        /// All the answer choices that are related to the question
        /// </summary>
        private ObservableCollection<AnswerChoice> _answerChoices = new ObservableCollection<AnswerChoice>();
        /// <summary>
        /// This question is editable if the user hasnt answered it yet (not part of an existing response). For example, if the user answered a survey offline, then 
        /// when the user comes back online, he goes into the survey again, the restored answers should not be editable. However, any new questions added to the survey - are editable
        /// </summary>
        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        /// <summary>
        /// The survey question line data from the database related to this question
        /// </summary>
        public SeltaVo.Model.MSurveyQuestion SurveyQuestionData { get; set; }

        /// <summary>
        /// The response to the question from the database, if the user saved the survey with responses intentionally or auto-save created one
        /// </summary>
        public SeltaVo.Model.MQuestionResponse QuestionResponseData { get; set; }

        /// <summary>
        /// Defaults to true, so each item shows a divider unless the caller turns it off.
        /// </summary>
        public bool HasDividerLine { get; set; } = true;

        /// <summary>
        /// The list of possible answer choices for this question
        /// </summary>
        public ObservableCollection<AnswerChoice> AnswerChoices
        {
            get { return _answerChoices; }
            set { SetProperty(ref _answerChoices, value); }
        }

        private string _todayLabel;
        public string TodayLabel
        {
            get
            {
                // Each label is looked up once and then cached. The literal text is only the
                // fallback when the catalog has no entry.
                return _todayLabel ??= SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_TODAY, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Today");
            }
        }
        
        private string _clearButtonLabel;
        public string ClearButtonLabel
        {
            get
            {
                return _clearButtonLabel ??= SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CLEAR, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Clear");
            }
        }
        
        private string _doneButtonLabel;
        public string DoneButtonLabel
        {
            get
            {
                return _doneButtonLabel ??= SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DONE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Done");
            }
        }
        
        private decimal? _numberValue;
        public decimal? NumberValue
        {
            get => _numberValue; set => SetProperty(ref _numberValue, value);
        }
        
        private decimal _minimum;
        public decimal Minimum
        {
            get => _minimum; set => SetProperty(ref _minimum, value);
        }
        
        private decimal _maximum;
        public decimal Maximum
        {
            get => _maximum; set => SetProperty(ref _maximum, value);
        }
        
        private int _maximumDecimalPlaces;
        public int MaximumDecimalPlaces
        {
            get => _maximumDecimalPlaces; set => SetProperty(ref _maximumDecimalPlaces, value);
        }
        
        private bool _showDecimalError;
        public bool ShowDecimalError
        {
            get => _showDecimalError; set => SetProperty(ref _showDecimalError, value);
        }
        
        private string _fieldLabel;
        public string FieldLabel
        {
            get => _fieldLabel; set => SetProperty(ref _fieldLabel, value);
        }

        /// <summary>
        /// Starts as an empty string rather than null, so bindings show nothing until validation
        /// sets a message.
        /// </summary>
        private string _errorMessage = string.Empty;
        /// <summary>
        /// The message to display when this question is an invalid response
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage; set => SetProperty(ref _errorMessage, value);
        }

        public bool IsDataReusableForUpdateResponse { get; set; }

        private string _questionObjectTypeApiName = null;
        /// <summary>
        /// If SurveyQuestionData is available (not a plain response question - can't get the question associated with it) - SurveyQuestionData.object_type__v
        /// Since thats an ID, convert it to the api name in metadata, for example "checkbox__v"
        /// </summary>
        public string QuestionObjectTypeApiName
        {
            get
            {
                // The type name is resolved once and cached, so a question whose data is assigned
                // after the first read keeps the earlier result until the setter is used. If
                // neither data object is set, the getter returns null and tries again on the next
                // read.
                if (_questionObjectTypeApiName == null)
                {
                    // Question data is preferred over response data. A response-only question
                    // falls back to the response's type__v. Both are looked up under the
                    // survey_question__v object.
                    if (SurveyQuestionData is not null)
                    {
                        _questionObjectTypeApiName = _metadataProvider.GetObjectTypeApiNameById(SurveyQuestionData.object_type__v, "survey_question__v");
                    }
                    else if (QuestionResponseData is not null)
                    {
                        _questionObjectTypeApiName = _metadataProvider.GetObjectTypeApiNameById(QuestionResponseData.type__v, "survey_question__v");
                    }
                }
                return _questionObjectTypeApiName;
            }
            set
            {
                // Assigning the cache directly replaces the metadata lookup. The dependent
                // properties are raised by name because they are not notified on their own.
                _questionObjectTypeApiName = value;
                RaisePropertyChanged("QuestionObjectTypeApiName");
                RaisePropertyChanged("ShowFieldData");
                RaisePropertyChanged("DescriptionSpan");
            }
        }

        public bool IsDescription
        {
            get
            {
                // This compares against the same API name that QuestionNumber checks, so the two
                // stay consistent.
                return QuestionObjectTypeApiName == "description__v";
            }
        }

        private bool _isRequired = false;
        /// <summary>
        /// Is the question a required response?
        /// </summary>
        public bool IsRequired
        {
            get => _isRequired;
            // This setter raises a change notification every time, even when the value is the
            // same. The SetProperty-based properties behave differently.
            set { _isRequired = value; RaisePropertyChanged("IsRequired"); }
        }

        private string _surveyQuestionText;
        /// <summary>
        /// This is the question text
        /// </summary>
        public string SurveyQuestionText
        {
            get => _surveyQuestionText;
            set { _surveyQuestionText = value; RaisePropertyChanged("SurveyQuestionText"); }
        }

        private long _order = 0;
        /// <summary>
        /// The order this question is in the survey
        /// </summary>
        public long Order
        {
            get => _order;
            set { _order = value; RaisePropertyChanged("Order"); }
        }

        /// <summary>
        /// Starts empty, so an unnumbered question shows no number rather than null.
        /// </summary>
        private string _questionNumber = "";

        public string QuestionNumber
        {
            get
            {
                // Description items show no number, whatever value was assigned, so the number
                // column stays blank for them.
                if (QuestionObjectTypeApiName == "description__v")
                {
                    return "";
                }
                return _questionNumber;
            }
            set { _questionNumber = value; RaisePropertyChanged("QuestionNumber"); }
        }

    }
}
