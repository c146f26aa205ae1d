/*
 * View models for a custom record panel. VMCustomMCInfo holds label/value pairs, a header row and
 * related-list rows, plus a total count that drives a "showing X of Y" label. VMMCRelatedListInfo
 * is a row with one or two columns, and VMMCFieldData is a label/value pair; every setter raises a
 * change only when the value differs.
 */
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Data.Helpers;
using SeltaVo.Navigation;
using Microsoft.UI.Xaml;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMCustomMCInfo : TortenexObservableObject
    {
        ObservableCollection<VMMCFieldData> _fieldData = new ObservableCollection<VMMCFieldData>();
        public ObservableCollection<VMMCFieldData> FieldData { get { return _fieldData; } }

        private int _totalCount;

        /// <summary>
        /// The count line appears only when more than seven related records exist: a count of 8
        /// shows it, 7 hides it.
        /// </summary>
        public bool ShowRecordCount { get { return this.TotalCount > 7; } }

        public VMMCRelatedListInfo HeaderInfo { get { return _HeaderInfo; } }

        VMMCRelatedListInfo _HeaderInfo = new VMMCRelatedListInfo();

        public ObservableCollection<VMMCRelatedListInfo> RelatedData { get { return _RelatedData; } }

        ObservableCollection<VMMCRelatedListInfo> _RelatedData = new ObservableCollection<VMMCRelatedListInfo>();

        public int TotalCount
        {
            get { return _totalCount; }
            // Also raises the two properties derived from this count, since they have no setters
            // of their own.
            set
            {
                if (_totalCount != value)
                {
                    _totalCount = value;
                    RaisePropertyChanged("TotalCount");
                    RaisePropertyChanged("ShowRecordCount");
                    RaisePropertyChanged("RecordCountLabel");
                }
            }
        }

        public string RecordCountLabel
        {
            get
            {
                // Uses the catalog text, or the fallback pattern if there is none. For example, 7
                // loaded related rows and a TotalCount of 12 give "Showing 7 of 12". The row count
                // is read when the label is evaluated, and the label is re-notified only from the
                // TotalCount setter.
                return string.Format(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_SHOWING_X_OF_Y,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Showing {0} of {1}"),
                             this.RelatedData.Count, this.TotalCount);
            }
        }
    }

    public class VMMCRelatedListInfo : TortenexObservableObject
    {
        string _column1;
        string _column2;
        bool _hasTwoColumns;
        bool _OffBackColor;

        public string Column1
        {
            get { return _column1; }
            set
            {
                if (_column1 != value)
                {
                    _column1 = value;
                    RaisePropertyChanged("Column1");
                }
            }
        }

        public string Column2
        {
            get { return _column2; }
            set
            {
                if (_column2 != value)
                {
                    _column2 = value;
                    // Any change to Column2, even to an empty string, marks the row as two-column;
                    // nothing in this class sets the flag back to false.
                    this._hasTwoColumns = true;
                    RaisePropertyChanged("Column2");
                    RaisePropertyChanged("HasTwoColumns");
                }
            }
        }

        public bool HasTwoColumns
        {
            get { return _hasTwoColumns; }
        }

        public bool OffBackColor
        {
            get { return _OffBackColor; }
            set
            {
                if (_OffBackColor != value)
                {
                    _OffBackColor = value;
                    RaisePropertyChanged("OffBackColor");
                }
            }
        }
    }

    public class VMMCFieldData : TortenexObservableObject
    {
        string _label;
        string _value;

        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    RaisePropertyChanged("Label");
                }
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }
    }
}
