/*
 * Summarises a profile section's records as a horizontal bar chart of category counts. The
 * constructor reads the brush, visibility, object name and records from the section view model and
 * groups the records into categories chosen by object name. It keeps at most six rows, sizes them,
 * and picks a scale whose columns just cover the largest value. Bar widths and printed numbers are
 * produced separately by UpdateChart, which needs ChartWidth set beforehand and uses the upper
 * limit fixed by the scale step. Labels, numbers and widths all come from enumerating the same
 * _dataRows dictionary, so their positions line up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Services.Interfaces;

namespace SeltaVo.ViewModel.Account.KOLProfile
{
    public class VMKOLProfileRelatedInfoSummaryChart : VMBase
    {
        double _gridRowHeight;
        public double GridRowHeight
        {
            get
            {
                return _gridRowHeight;
            }
            set
            {
                SetProperty(ref _gridRowHeight, value);
            }
        }
        public double ChartWidth { get; set; }
        SolidColorBrush _moduleColorBrush;
        public SolidColorBrush ModuleColorBrush
        {
            get => _moduleColorBrush;
            set
            {
                _moduleColorBrush = value;
                RaisePropertyChanged("ModuleColorBrush");
            }
        }

        Visibility _relatedInfoSummaryChartVisibility;
        public Visibility RelatedInfoSummaryChartVisibility
        {
            get
            {
                return _relatedInfoSummaryChartVisibility;
            }
            set
            {
                _relatedInfoSummaryChartVisibility = value;
                RaisePropertyChanged("RelatedInfoSummaryChartVisibility");
            }
        }

        VMKOLProfileSection _vmProfileSection;

        /// <summary>
        /// MAX_ROWS caps the visible rows; MAX_COLUMNS is both the number of scale columns and the
        /// largest value handled by the finest scale step.
        /// </summary>
        const int MAX_ROWS = 6;
        const int MAX_COLUMNS = 10;
        /// <summary>
        /// This is the key for records with no usable value. Because it is a space rather than
        /// empty, it passes the label filters and shows as a row with a blank label.
        /// </summary>
        const string NO_VALUE_KEY = " ";

        int _upperLimit;
        int _scaleUnit;
        int _rowHeight = 50;

        /// <summary>
        /// Maps each category label to its record count, or to its total score for focus areas;
        /// initChartData rebuilds it from the sorted, trimmed rows.
        /// </summary>
        Dictionary<string, int> _dataRows = new Dictionary<string, int>();

        List<string> _scaleLabels = new List<string>();
        public List<string> ScaleLabels
        {
            get
            {
                return _scaleLabels;
            }
            set
            {
                SetProperty(ref _scaleLabels, value);
            }
        }

        ObservableCollection<string> _rowLabels = new ObservableCollection<string>();
        public ObservableCollection<string> RowLabels
        {
            get
            {
                return _rowLabels;
            }
            set
            {
                SetProperty(ref _rowLabels, value);
            }
        }

        ObservableCollection<string> _rowDataNumbers = new ObservableCollection<string>();
        public ObservableCollection<string> RowDataNumbers
        {
            get
            {
                return _rowDataNumbers;
            }
            set
            {
                SetProperty(ref _rowDataNumbers, value);
            }
        }

        ObservableCollection<double> _barRowWidths = new ObservableCollection<double>();
        public ObservableCollection<double> BarRowWidths
        {
            get
            {
                return _barRowWidths;
            }
            set
            {
                SetProperty(ref _barRowWidths, value);
            }
        }

        ObservableCollection<GridLength> _rowHeights = new ObservableCollection<GridLength>();
        public ObservableCollection<GridLength> RowHeights
        {
            get
            {
                return _rowHeights;
            }
            set
            {
                SetProperty(ref _rowHeights, value);
            }
        }

        ObservableCollection<GridLength> _rowWidths = new ObservableCollection<GridLength>();
        public ObservableCollection<GridLength> RowWidths
        {
            get
            {
                return _rowWidths;
            }
            set
            {
                SetProperty(ref _rowWidths, value);
            }
        }

        public Action StartAnimationStoryboardAction { get; set; }

        public VMKOLProfileRelatedInfoSummaryChart(VMKOLProfileSection profileSectionVm)
        {
            _vmProfileSection = profileSectionVm;
            init();
        }

        private void init()
        {
            ModuleColorBrush = _vmProfileSection.ModuleColorBrush;
            RelatedInfoSummaryChartVisibility = _vmProfileSection.RelatedInfoSummaryChartVisibility;
            initChartData();
            // Order matters: the scale needs the final _dataRows, and setRowData later relies on
            // the _upperLimit that the scale sets.
            setChartScale();
            setRowLabels();
        }

        /// <summary>
        /// Appends one number and one width per labelled row, so ChartWidth must be set before this
        /// is called.
        /// </summary>
        public void UpdateChart()
        {
            setRowData();
        }

        private void initChartData()
        {
            RowHeights.Clear();
            _dataRows.Clear();
            foreach (SObject sObj in _vmProfileSection.SObjs)
            {
                // Each supported object type maps a record to one category label; for any other
                // object name no rows are added.
                if ("publication__v".Equals(_vmProfileSection.ObjName))
                {
                    addDataRow(getPicklistLabel("publication__v", "publication_type__v", sObj));
                }
                else if ("clinical_trial__v".Equals(_vmProfileSection.ObjName))
                {
                    try
                    {
                        var lbl = NO_VALUE_KEY;
                        var startDt = sObj.GetValue("start_date__v");
                        // Clinical trials are grouped by start year; a missing or non-DateTime
                        // start date falls under the blank key.
                        if (startDt != null && startDt is DateTime)
                        {
                            lbl = ((DateTime)startDt).Year.ToString();
                        }
                        addDataRow(lbl);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                else if ("event_attendee__v".Equals(_vmProfileSection.ObjName))
                {
                    addDataRow(getPicklistLabel("event_attendee__v", "position__v", sObj));
                }
                else if ("focus_area__v".Equals(_vmProfileSection.ObjName))
                {
                    try
                    {
                        string focusAreaLbl = sObj.GetValue("focus_name__v") as string;
                        // The score field must hold a boxed long; anything else throws and the
                        // record is skipped. The value is then narrowed to int.
                        long totalScore = (long)sObj.GetValue("total_focus_score__v");
                        addFocusAreaDataRow(string.IsNullOrEmpty(focusAreaLbl) ? NO_VALUE_KEY : focusAreaLbl, (int)totalScore);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                else if ("company_collaboration__v".Equals(_vmProfileSection.ObjName))
                {
                    addDataRow(getPicklistLabel("company_collaboration__v", "relationship_strength__v", sObj));
                }
                else if ("position__v".Equals(_vmProfileSection.ObjName))
                {
                    addDataRow(getPicklistLabel("position__v", "institution_type__v", sObj));
                }

            }
            // Rows are sorted with the largest counts first and ties in label order. With more
            // than six categories the top five stay and the rest are summed into one Other row:
            // counts 9,7,5,4,3,2,2,1 become 9,7,5,4,3 and Other 5.
            var sortedDataRows = _dataRows.OrderByDescending(x => x.Value).ThenBy(x => x.Key).ToList();
            if (sortedDataRows.Count > MAX_ROWS)
            {
                int otherCount = 0;
                for (int i = 5; i < sortedDataRows.Count; i++)
                {
                    otherCount += sortedDataRows[i].Value;
                }
                sortedDataRows.RemoveRange(5, (sortedDataRows.Count - 5));
                // If a real category already carries the "Other" label, the two counts are merged below.
                sortedDataRows.Add(new KeyValuePair<string, int>(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_OTHER, MessageCatalogConstants.MSG_CAT_VIEW, "Other"), otherCount));
            }
            _dataRows.Clear();
            foreach (KeyValuePair<string, int> sortedld in sortedDataRows)
            {
                _dataRows[sortedld.Key] = (_dataRows.TryGetValue(sortedld.Key, out var existingCount) ? existingCount : 0) + sortedld.Value;
            }

            // Six zero-height rows are always created, followed by a 32-pixel row when there is
            // any data. The first rowCount rows then get the chosen height, so three rows give
            // 78,78,78,0,0,0,32.
            for (var i = 0; i < MAX_ROWS; i++)
            {
                RowHeights.Add(new GridLength(0));
            }

            var rowCount = _dataRows.Count;
            if (rowCount > 0)
            {
                RowHeights.Add(new GridLength(32, GridUnitType.Pixel));
            }
            // The per-row heights keep the total near 230 pixels whatever the count: 1 × 232, 2 ×
            // 116, 3 × 78 = 234, 6 × 38 = 228. With no rows, neither height changes.
            switch (rowCount)
            {
                case 1:
                    _rowHeight = 232;
                    GridRowHeight = 144;
                    break;
                case 2:
                    _rowHeight = 116;
                    GridRowHeight = 72;
                    break;
                case 3:
                    _rowHeight = 78;
                    GridRowHeight = 48;
                    break;
                case 4:
                    _rowHeight = 58;
                    GridRowHeight = 32;
                    break;
                case 5:
                    _rowHeight = 46;
                    GridRowHeight = 28;
                    break;
                case 6:
                    _rowHeight = 38;
                    GridRowHeight = 24;
                    break;
            }
            for (var i = 0; i < rowCount; i++)
            {
                RowHeights[i] = new GridLength(_rowHeight);
            }
        }

        /// <summary>
        /// Returns the picklist label for the field's value. It falls back to the raw value when no
        /// label is found, and to the blank key when both are empty or the lookup throws.
        /// </summary>
        private string getPicklistLabel(string objName, string fldName, SObject sobj)
        {
            var lbl = NO_VALUE_KEY;
            try
            {                
                string fldValue= sobj.GetValue(fldName) as string;
                string fldLabel = MetadataProvider.GetPicklistLabel(fldValue, objName, fldName);
                if (!String.IsNullOrEmpty(fldLabel))
                {
                    fldValue = fldLabel;
                }
                if (!string.IsNullOrEmpty(fldValue))
                {
                    lbl = fldValue;
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getPicklistLabel",e);
            }
            return lbl;
        }

        private void addDataRow(string rowLabel)
        {
            if (_dataRows.ContainsKey(rowLabel))
            {
                _dataRows[rowLabel] = _dataRows[rowLabel] + 1;
            }
            else
            {
                _dataRows.Add(rowLabel, 1);
            }
        }

        /// <summary>
        /// Focus areas carry their own total score instead of a count; a repeated name keeps the
        /// score of its first record.
        /// </summary>
        private void addFocusAreaDataRow(string rowLabel, int totalFocusScore)
        {
            if (!_dataRows.ContainsKey(rowLabel))
            {
                _dataRows.Add(rowLabel, totalFocusScore);
            }
        }

        private void setRowLabels()
        {
            foreach (KeyValuePair<string, int> dataRow in _dataRows)
            {
                // This uses the same filter as setRowData, so each label lines up with the number
                // and width added for the same row.
                if (!string.IsNullOrEmpty(dataRow.Key))
                {
                    RowLabels.Add(dataRow.Key);
                }
            }
        }

        private void setRowData()
        {
            try
            {
                foreach (KeyValuePair<string, int> dataRow in _dataRows)
                {
                    if (!string.IsNullOrEmpty(dataRow.Key))
                    {
                        RowDataNumbers.Add(dataRow.Value.ToString());
                        // Bars are scaled against the end of the last visible scale column and
                        // span the chart width less 279 pixels: value 7, limit 8 and ChartWidth
                        // 679 give 0.875 × 400 = 350.
                        double percent = ((double)dataRow.Value) / (double)_upperLimit;
                        double barWidth = percent * (ChartWidth - 279);
                        BarRowWidths.Add(barWidth);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("setRowData", e);
            }
        }

        private void setChartScale()
        {
            // maxvalue starts at 0, so with no rows or only zero values no scale labels or columns
            // are created and _upperLimit stays 0.
            int maxvalue = 0;
            foreach (KeyValuePair<string, int> dataRow in _dataRows)
            {
                var val = dataRow.Value;
                if (val > maxvalue)
                {
                    maxvalue = val;
                }
            }

            if (maxvalue > 0)
            {
                // Each tier picks a step. The upper limits set here are always replaced below,
                // because the first column always passes when maxvalue is above 0.
                if (maxvalue <= MAX_COLUMNS)
                {
                    _scaleUnit = 2;
                    _upperLimit = 20;
                }
                else if (maxvalue <= 25)
                {
                    _scaleUnit = 5;
                    _upperLimit = 50;
                }
                else if (maxvalue <= 100)
                {
                    _scaleUnit = 10;
                    _upperLimit = 100;
                }
                else if (maxvalue <= 250)
                {
                    _scaleUnit = 50;
                    _upperLimit = 500;
                }
                else if (maxvalue <= 1000)
                {
                    _scaleUnit = 100;
                    _upperLimit = 1000;
                }
                else if (maxvalue <= 2500)
                {
                    _scaleUnit = 500;
                    _upperLimit = 5000;
                }
                else if (maxvalue <= 10000)
                {
                    _scaleUnit = 1000;
                    _upperLimit = 10000;
                }


                // Eleven labels, from 0 to 10 steps, mark the boundaries of the ten columns.
                for (var i = 0; i <= MAX_COLUMNS; i++)
                {
                    ScaleLabels.Add((i * _scaleUnit).ToString());
                }

                // Column i is shown only while the largest value exceeds its start, and
                // _upperLimit ends at the end of the last shown column. With maxvalue 7 and step
                // 2, columns 1 to 4 show, the labels read 0,2,4,6,8, labels 5 to 10 are blanked,
                // and _upperLimit is 8.
                for (var i = 1; i <= MAX_COLUMNS; i++)
                {
                    if (maxvalue > _scaleUnit * (i-1))
                    {
                        RowWidths.Add(new GridLength(1, GridUnitType.Star));
                        _upperLimit = _scaleUnit * i;
                    }
                    else
                    {
                        RowWidths.Add(new GridLength(0));
                        ScaleLabels[i] = string.Empty;
                    }
                }
            }
        }

    }
}
