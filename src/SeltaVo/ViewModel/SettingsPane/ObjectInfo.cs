/*
 * Pairs an object name with its record count for display, parsing the count from text once in the
 * constructor.
 */
using System;
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class ObjectInfo : TortenexObservableObject
    {
        private string _objectName;
        public string ObjectName
        {
            get { return _objectName; }
            set { SetProperty(ref _objectName, value); }
        }

        private int _recordCount;
        public int RecordCount
        {
            get { return _recordCount; }
            set { SetProperty(ref _recordCount, value); }
        }

        public ObjectInfo(string name, string count)
        {
            _objectName = name;
            // Convert.ToInt32 returns 0 for a null count and throws FormatException for
            // non-numeric text.
            _recordCount = Convert.ToInt32(count);
        }

    }
}
