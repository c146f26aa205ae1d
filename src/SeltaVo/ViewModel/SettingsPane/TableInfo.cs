/*
 * Bindable name and optional row count for a table. Each setter raises its change notification on
 * every assignment, even when the value is unchanged, and RowCount may be null.
 */
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class TableInfo : TortenexObservableObject
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private int? _rowCount;
        public int? RowCount
        {
            get { return _rowCount; }
            set
            {
                _rowCount = value;
                RaisePropertyChanged("RowCount");
            }
        }
    }
}
