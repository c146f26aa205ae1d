/*
 * Turns the index__v records for one account and one object type into horizontal bar charts. The
 * row view model queries the matching records in its constructor, wraps each in a bar-chart view
 * model, sorts them by label and fixes ColSpan. Assigning NumColumns afterwards lays the charts
 * out in BarCharts as rows of one or two. Each bar-chart view model reads its limits, average and
 * score from its record when it is created. It computes the fill width, fill colour and
 * average-marker offset only when IsLoaded turns true, using ChartWidth and AvgStackPanelWidth,
 * which must be set first. Two converters map a numeric value to opposite visibilities around a
 * threshold of 25.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Services.Interfaces;

namespace SeltaVo.ViewModel.Account.KOLProfile
{
    public class VMKOLProfileIndexrecordType : VMBase
    {
        private string _accountId;
        private ObjectType _recType;
        private int _numColumns;
        private int _colSpan = 1;
        /// <summary>
        /// Each tuple is one layout row; Item2 is null when the row holds a single chart.
        /// </summary>
        private List<Tuple<VMKOLProfileIndexrecordTypeBarChart, VMKOLProfileIndexrecordTypeBarChart>> _barCharts;

        /// <summary>
        /// Every chart built from the queried records, in label order; it is filled only during
        /// construction, and update reads it to rebuild the rows.
        /// </summary>
        private List<VMKOLProfileIndexrecordTypeBarChart> _allBarCharts = new List<VMKOLProfileIndexrecordTypeBarChart>();

        public ObjectType RecType
        {
            get => _recType;
            set
            {
                _recType = value;
                RaisePropertyChanged("RecType");
            }
        }

        public int NumColumns
        {
            get => _numColumns;
            set
            {
                _numColumns = value;
                RaisePropertyChanged("NumColumns");
                // Assigning NumColumns is what fills BarCharts; until the first assignment
                // BarCharts stays empty even when HasIndexCharts is true.
                update();
            }
        }

        public List<Tuple<VMKOLProfileIndexrecordTypeBarChart, VMKOLProfileIndexrecordTypeBarChart>> BarCharts
        {
            get
            {
                // Created on first read so that update can call Clear on it before any list has
                // been assigned.
                if (_barCharts == null)
                {
                    _barCharts = new List<Tuple<VMKOLProfileIndexrecordTypeBarChart, VMKOLProfileIndexrecordTypeBarChart>>();
                }

                return _barCharts;
            }
            set
            {
                _barCharts = value;
                RaisePropertyChanged("BarCharts");
            }
        }

        /// <summary>
        /// Raises no change notification, and needs none, because the chart list is only built in
        /// the constructor.
        /// </summary>
        public bool HasIndexCharts => _allBarCharts.Count > 0;

        public VMKOLProfileIndexrecordType(ObjectType objectType, String acctId)
        {
            _recType = objectType;
            _accountId = acctId;
            getIndexRows();

            // _numColumns is still 0 here, since nothing has assigned NumColumns yet, so
            // construction always ends with ColSpan 2; later NumColumns changes do not touch
            // ColSpan.
            if (NumColumns < 2)
            {
                ColSpan = 2;
            }
            else
            {
                ColSpan = 1;
            }
        }

        private void getIndexRows()
        {
            // No charts are built, and HasIndexCharts stays false, when index__v has no describe
            // result, the account id is null or empty, or there is no object type.
            if (MetadataProvider.GetDescribeObjectResult("index__v") != null)
            {
                if (!String.IsNullOrEmpty(_accountId) && _recType != null)
                {
                    var queryBuilder = new StringBuilder();
                    // Single quotes are doubled in both values so they stay inside the quoted
                    // literals of the filter; a null type id appends nothing, giving
                    // object_type__v=''.
                    queryBuilder.Append("account__v='").Append(_accountId.Replace("'", "''")).Append("'").Append(" and object_type__v='").Append(_recType.id?.Replace("'", "''")).Append("'");
                    var objList = DataServiceUtils.GetObjectsByQuery("index__v", queryBuilder.ToString()).ToList().OrderBy(x => x.name__v).ToList();
                    foreach (SObject sObj in objList)
                    {
                        _allBarCharts.Add(new VMKOLProfileIndexrecordTypeBarChart(sObj));
                    }
                    // OrderBy is stable, so the earlier name__v order decides the order of charts
                    // that share a label.
                    _allBarCharts = _allBarCharts.OrderBy(x => x.ChartLabel).ToList();
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows of chart pairs, then assigns them as a new list instance so BarCharts
        /// is raised.
        /// </summary>
        private void update()
        {
            BarCharts.Clear();
            // With one column or fewer, the charts are dealt alternately into two lists, with c1
            // taking items 0, 2, 4 and c2 taking items 1, 3, 5. With charts A to E the rows become
            // (A,B), (C,D), (E,null).
            if (NumColumns <= 1)
            {
                List<VMKOLProfileIndexrecordTypeBarChart> c1 = new List<VMKOLProfileIndexrecordTypeBarChart>();
                List<VMKOLProfileIndexrecordTypeBarChart> c2 = new List<VMKOLProfileIndexrecordTypeBarChart>();
                
                foreach (var barChart in _allBarCharts)
                {
                    if (c1.Count > c2.Count)
                    {
                        c2.Add(barChart);
                    }
                    else
                    {
                        c1.Add(barChart);
                    }
                }

                for (int i = 0; i < c1.Count; i++)
                {
                    var c1Item = c1[i];
                    // c2 is never longer than c1 and is at most one shorter, so only the last row
                    // can lack a second chart.
                    var c2Item = c2.Count >= i + 1 ? c2[i] : null;
                    BarCharts.Add(new Tuple<VMKOLProfileIndexrecordTypeBarChart, VMKOLProfileIndexrecordTypeBarChart>(c1Item, c2Item));
                }
            }
            else
            {
                // With two or more columns, every chart gets its own row with a null partner.
                foreach (var barChart in _allBarCharts)
                {
                    BarCharts.Add(new Tuple<VMKOLProfileIndexrecordTypeBarChart, VMKOLProfileIndexrecordTypeBarChart>(barChart, null));
                }
            }
            BarCharts = new List<Tuple<VMKOLProfileIndexrecordTypeBarChart, VMKOLProfileIndexrecordTypeBarChart>>(BarCharts);
        }

        public int ColSpan
        {
            get => _colSpan;
            set
            {
                _colSpan = value;
                RaisePropertyChanged("ColSpan");
            }
        }
    }

    public class VMKOLProfileIndexrecordTypeBarChart : VMBase
    {
        private SObject _sObj;
        /// <summary>
        /// ChartWidth and AvgStackPanelWidth are read only when IsLoaded turns true, so they must
        /// be set before then; changing them afterwards does not redraw.
        /// </summary>
        public double ChartWidth;
        private int _lowerLimit;
        private int _upperLimit;
        private int _avg;
        private int _value;
        public double AvgStackPanelWidth;

        private SolidColorBrush _barFilledColor;
        private string _chartLabel;
        private string _avgTextLabel;
        private double _barFilledWidth;
        private Microsoft.UI.Xaml.Thickness _avgMargin;
        public SolidColorBrush BarFilledColor
        {
            get => _barFilledColor;
            set
            {
                _barFilledColor = value;
                RaisePropertyChanged("BarFilledColor");
            }
        }

        public string ChartLabel
        {
            get => _chartLabel;
            set
            {
                _chartLabel = value;
                RaisePropertyChanged("ChartLabel");
            }
        }

        public string AvgTextLabel
        {
            get => _avgTextLabel;
            set
            {
                _avgTextLabel = value;
                RaisePropertyChanged("AvgTextLabel");
            }
        }

        public double BarFilledWidth
        {
            get => _barFilledWidth;
            set
            {
                _barFilledWidth = value;
                RaisePropertyChanged("BarFilledWidth");
            }
        }

        public Microsoft.UI.Xaml.Thickness AvgMargin
        {
            get => _avgMargin;
            set
            {
                _avgMargin = value;
                RaisePropertyChanged("AvgMargin");
            }
        }

        public VMKOLProfileIndexrecordTypeBarChart(SObject sobj)
        {
            _sObj = sobj;
            init();
        }

        public bool _isLoaded = false;
        public bool IsLoaded
        {
            get 
            { 
                return _isLoaded; 
            }
            set
            {
                // Only a change to true redraws: setting true again does nothing, while false
                // followed by true computes the bar and marker anew.
                if (_isLoaded != value)
                {
                    _isLoaded = value;
                    if (_isLoaded)
                    {
                        updateChart(calcPercent(),calcAvgPosition());
                    }
                }
            } 
        }
        private void init()
        {
            try
            {
                AvgTextLabel = MessageManager.getMessageCatalogWithDefault("AVERAGE", MessageCatalogConstants.MSG_CAT_MEDICAL, "Avg.");
                ChartLabel = _sObj.GetValue("type__v") as string;
                // ChartLabel holds the raw type__v value only until it is passed to the picklist
                // lookup and replaced by that result.
                ChartLabel = MetadataProvider.GetPicklistLabel(ChartLabel, "index__v", "type__v");
                // These are unboxing casts, so each field must hold a boxed int. Otherwise the
                // cast throws, the catch logs it, and this field and the following numeric fields
                // keep 0.
                _lowerLimit = (int)_sObj.GetValue("lower_limit__v");
                _upperLimit = (int)_sObj.GetValue("upper_limit__v");
                _avg = (int)_sObj.GetValue("average__v");
                _value = (int)_sObj.GetValue("value__v");                
                // A lower limit above the score is reset to 0, so the bar is measured from zero
                // rather than from a floor above the score.
                if (_lowerLimit > _value)
                {
                    _lowerLimit = 0;
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("init", e);
            }
        }

        /// <summary>
        /// Returns the fraction of the range covered by the score; for example, lower 0, upper 10
        /// and value 7 give 0.7, which updateChart scales by ChartWidth.
        /// </summary>
        private double calcPercent()
        {
            int steps = _upperLimit - _lowerLimit;
            return ((double)(_value - _lowerLimit)) / ((double)steps);
        }

        private double calcAvgPosition()
        {
            int steps = _upperLimit - _lowerLimit;
            int avgSteps = _avg - _lowerLimit;
            // An average below the lower limit is placed at the bar start, shifted left by half of
            // AvgStackPanelWidth.
            if (avgSteps < 0)
            {
                return 0.0 - (AvgStackPanelWidth/2.0);
            }
            // The offset centres the average panel on the average: lower 0, upper 10, average 5,
            // ChartWidth 200 and AvgStackPanelWidth 40 give 0.5 × 200 − 20 = 80.
            return (((double)avgSteps) / ((double)steps)) * ChartWidth-(AvgStackPanelWidth/2.0);
        }

        /// <summary>
        /// percent is on a 0 to 100 scale. Up to 50 the colour runs from (192,0,0) to (255,192,0),
        /// and above 50 from (255,176,0) to (0,192,80); each channel moves linearly and is
        /// truncated to a byte.
        /// </summary>
        private SolidColorBrush getFillColor(double percent)
        {
            byte c1Red = 255;
            byte c1Green = 255;
            byte c1Blue = 255;
            try
            {
                if (percent <= 50.0)
                {
                    // Example: 25 becomes 50, giving red 192 + 0.5 × 63 = 223 after truncation,
                    // green 96 and blue 0.
                    percent = percent * 2.0;
                    double c1RedStart = 192;
                    double c1RedEnd = 255;
                    c1Red = (byte)(c1RedStart + ((percent / 100.0) * (c1RedEnd - c1RedStart)));

                    double c1GreenStart = 0;
                    double c1GreenEnd = 192;
                    c1Green = (byte)(c1GreenStart + ((percent / 100.0) * (c1GreenEnd - c1GreenStart)));

                    c1Blue = 0;
                }
                else
                {
                    // Example: 75 becomes 50, giving red 255 − 0.5 × 255 = 127 after truncation,
                    // green 184 and blue 40.
                    percent = (percent - 50.0) * 2.0;

                    double c1RedStart = 0;
                    double c1RedEnd = 255;
                    c1Red = (byte)(c1RedEnd + ((percent / 100.0) * (c1RedStart - c1RedEnd)));

                    double c1GreenStart = 176;
                    double c1GreenEnd = 192;
                    c1Green = (byte)(c1GreenStart + ((percent / 100.0) * (c1GreenEnd - c1GreenStart)));

                    double c1BlueStart = 0;
                    double c1BlueEnd = 80;
                    c1Blue = (byte)(c1BlueStart + ((percent / 100.0) * (c1BlueEnd - c1BlueStart)));
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getFillColor", e);
            }
            // If anything in the try throws, the channels keep whatever was assigned so far,
            // starting from 255 each.
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, c1Red, c1Green, c1Blue));
        }

        private void updateChart(double percent, double avgLeftMargin)
        {
            // The bar is only updated when the fill is positive and the marker only when its
            // offset is positive, so a zero score or an average near the bar start leaves that
            // part's default in place.
            if(percent > 0)
            {
                // percent is a 0 to 1 fraction here, so it is scaled to the 0 to 100 range that
                // getFillColor expects.
                BarFilledColor = getFillColor(percent * 100.0);
                BarFilledWidth = percent * ChartWidth;
            }
            if(avgLeftMargin > 0)
            {
                AvgMargin = new Microsoft.UI.Xaml.Thickness(avgLeftMargin, 0, 0, 0);
            }
        }
    }

    public class InnerBarValueToVisibilityConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The bound value must be a boxed double; any other type makes this unboxing cast
            // throw.
            double barValue = (double)value;
            // The result is Visible only above 25; at exactly 25, both this converter and
            // OuterBarValueToVisibilityConverter return Collapsed.
            if (barValue > 25)
            {
                return Microsoft.UI.Xaml.Visibility.Visible;
            }
            return Microsoft.UI.Xaml.Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // A binding that writes back through this converter gets NotImplementedException.
            throw new NotImplementedException();
        }
    }

    public class OuterBarValueToVisibilityConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            double barValue = (double)value;
            // The result is Visible only below 25, the complement of
            // InnerBarValueToVisibilityConverter apart from the value 25 itself.
            if (barValue >= 25)
            {
                return Microsoft.UI.Xaml.Visibility.Collapsed;
            }
            return Microsoft.UI.Xaml.Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
