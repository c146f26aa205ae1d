/*
 * Record class for the myinsights_data__v object, with one string field whose setter raises a
 * change notification only when the value differs.
 */
namespace SeltaVo.Model
{
    public class MMyInsightsData : SObject
    {
        public MMyInsightsData()
        {
            SObjName = "myinsights_data__v";
        }

        private string _html_report__v;
        public string html_report__v { get { return _html_report__v; } set { if (_html_report__v != value) { _html_report__v = value; RaisePropertyChanged("html_report__v"); } } }
    }
}
