/*
 * List-row view model for a survey target. It holds the account name, record type, end date, alert
 * flag and MSurveyTarget, and derives the caption, title, user-or-account kind and icon from them.
 * Setters whose value feeds a derived property also raise change for that property.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Survey
{
    public class SurveyItem : TortenexObservableObject
    {
        private string _accountName = string.Empty;
        private string _recordTypeName = string.Empty;
        private string _endDate = string.Empty;
        private MSurveyTarget _surveyTargetData;

        public string AccountName
        {
            get { return _accountName; }
            set
            {
                // Title depends on AccountName, so it is re-notified only when SetProperty returns
                // true.
                if (SetProperty(ref _accountName, value)) OnPropertyChanged(nameof(Title));
            }
        }

        public MSurveyTarget SurveyTargetData
        {
            get
            {
                return _surveyTargetData;
            }
            set
            {
                // IsUserSurvey and Title both read the target, so both are re-notified.
                if (SetProperty(ref _surveyTargetData, value))
                {
                    OnPropertyChanged(nameof(IsUserSurvey));
                    OnPropertyChanged(nameof(Title));
                }
            }
        }
        public string RecordTypeName
        {
            get
            {
                return _recordTypeName;
            }
            set
            {
                if (SetProperty(ref _recordTypeName, value))
                    OnPropertyChanged(nameof(CaptionText));
            }
        }

        public string EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (SetProperty(ref _endDate, value))
                    OnPropertyChanged(nameof(CaptionText));
            }
        }

        public string CaptionText
        {
            get
            {
                // Joins only the parts that pass IsSomething, so "A" and "B" give "A, B", and "A"
                // with an empty date gives "A".
                return string.Join(", ", new string[] { RecordTypeName, EndDate }.Where(x => x.IsSomething()));
            }
        }

        private bool _isAlertRow;
        public bool IsAlertRow
        {
            get
            {
                return _isAlertRow;
            }
            set
            {
                SetProperty(ref _isAlertRow, value);
            }
        }

        public bool IsAccountSurvey
        {
            get { return !IsUserSurvey; }
        }

        public bool IsUserSurvey
        {
            get
            {
                // A row is a user survey when the target's object type id resolves to
                // user_survey__v on survey_target__v; with no target it is an account survey.
                return (SurveyTargetData == null) ? false :
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectTypeApiNameById(
                    SurveyTargetData.object_type__v, "survey_target__v", ObjectTypeFilter.ignoreFilter) == "user_survey__v";
            }
        }

        public SvgImageSource ImageSource
        {
            get
            {
                // Builds the resource key from two flags: a user row with an alert gives
                // UserSurveyTargetAlertIcon, and an account row without one gives
                // AccountSurveyTargetIcon.
                string selectedKey = ((IsUserSurvey) ? "User" : "Account") + "SurveyTarget" + (IsAlertRow ? "Alert" : String.Empty) + "Icon";
                return App.Current.Resources[selectedKey] as SvgImageSource;
            }
        }

        public string Title
        {
            // Account rows show AccountName, and user rows show name__v from the target.
            get { return IsAccountSurvey ? AccountName : SurveyTargetData.name__v; }
        }
    }
}
