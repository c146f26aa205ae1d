using System.Collections.ObjectModel;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Survey
{
    /// <summary>
    /// Provides a ViewModel interface to allow users to input a object_link__v value for a survey link field. Implements autocomplete to find matching objects
    /// </summary>
    public class VMSurveyLinkLabel : VMLinkLabel
    {
        string _territory = null;
        string _accountId = null;

        public VMSurveyLinkLabel(string accountId, string territory, string fieldName) : base(fieldName)
        {
            _territory = territory;
            _accountId = accountId;
            // The table is set before Init runs, which lets initialization work against survey__v.
            Table = "survey__v";
            Init();
        }

        internal override ObservableCollection<GenericObjectSummary> QuerySurveyFieldsToGenericObjectSummaries(string predicate)
        {
            // Candidates are limited to surveys valid for the account and territory given at
            // construction. The user's typed predicate narrows the list further.
            return SurveyUtils.QueryValidSurveysForAccount(_accountId, false, _territory, predicate);
        }
    }
}
