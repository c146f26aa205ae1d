/*
 * Backs a territory alignment panel that shows ranked counts of one attribute for either HCO or
 * HCP records as up to six rows with bars. Init, or a choice in the attribute flyout, passes one
 * dictionary from ChartData to UpdateBarChart. UpdateBarChart clears the row lists, rebuilds them
 * one row at a time through buildChartRow, raises PropertyChanged for each list and replays the
 * optional storyboard. The row lists are read by index together, so their entries must stay in
 * step; only BarChartVisibilities is padded out to six. ChartData must be assigned before Init or
 * any selection, since neither checks it for null.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.Align
{
    public class VMTerritoryAlignmentChart : INotifyPropertyChanged
    {
        /// <summary>
        /// Width given to the bar in the first, largest row; every other bar is scaled against it.
        /// </summary>
        public const double BAR_CHART_MAX_WIDTH = 150.0;
        public Storyboard StartAnimationStoryboard { get; set; }
        public AlignmentChartsData ChartData { get; set; }

        private const string HCP_LABEL = "HCP";
        private const string HCO_LABEL = "HCO";
        private const string OTHER_LABEL = "Other";

        /// <summary>
        /// The parameterless constructor leaves this at HCO, the enum's default value.
        /// </summary>
        private TERRITORY_ALIGNMENT_CHART_TYPE _chartType;
        /// <summary>
        /// Kept so the selection handler can unsubscribe from the flyout's list box and close it;
        /// it holds the flyout from the latest ShowAttributeSelector call.
        /// </summary>
        private TortenexFlyout _attributeSelectorFlyout;
        private string _typeLabel;
        private int _count;
        private ImageSource _icon;
        private string _attributeSelectorText;
        /// <summary>
        /// Row i is made from labels[i], counts[i], colors[i], widths[i] and visibilities[i], all
        /// appended together by buildChartRow.
        /// </summary>
        private List<string> _chartAttributeLabels;
        private List<int> _chartAttributeCount;
        private List<SolidColorBrush> _rowColors;
        private List<double> _barChartWidths;
        private List<Visibility> _barChartVisibilities;

        public enum TERRITORY_ALIGNMENT_CHART_TYPE
        {
            HCO,
            HCP
        }

        public VMTerritoryAlignmentChart() { }

        public VMTerritoryAlignmentChart(TERRITORY_ALIGNMENT_CHART_TYPE chartType)
        {
            _chartType = chartType;
        }

        /// <summary>
        /// HCO charts open on the Types data and HCP charts on Specialties; the label passed along
        /// becomes the selector text.
        /// </summary>
        public void Init()
        {
            if (_chartType == TERRITORY_ALIGNMENT_CHART_TYPE.HCO)
            {
                UpdateBarChart(ChartData.Types, "Type");
            } else
            {
                UpdateBarChart(ChartData.Specialties, "Specialty");
            }
        }

        public string TypeLabel
        {
            get
            {
                return _typeLabel;
            }
            set
            {
                _typeLabel = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TypeLabel)));
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            }
        }

        public ImageSource Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon)));
            }
        }

        public string AttributeSelectorText
        {
            get
            {
                return _attributeSelectorText;
            }
            set
            {
                _attributeSelectorText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AttributeSelectorText)));
            }
        }

        /// <summary>
        /// The list is created on first read and the same instance is then cleared and refilled, so
        /// bindings only refresh because UpdateBarChart raises PropertyChanged by name afterward.
        /// </summary>
        public List<string> ChartAttributeLabels
        {
            get
            {
                if (_chartAttributeLabels == null)
                    _chartAttributeLabels = new List<string>();
                return _chartAttributeLabels;
            }
        }

        public List<int> ChartAttributeCount
        {
            get
            {
                if (_chartAttributeCount == null)
                    _chartAttributeCount = new List<int>();
                return _chartAttributeCount;
            }
        }

        public List<SolidColorBrush> RowColors
        {
            get
            {
                if (_rowColors == null)
                    _rowColors = new List<SolidColorBrush>();
                return _rowColors;
            }
        }

        public List<double> BarChartWidths
        {
            get
            {
                if (_barChartWidths == null)
                    _barChartWidths = new List<double>();
                return _barChartWidths;
            }
        }

        public List<Visibility> BarChartVisibilities
        {
            get
            {
                if (_barChartVisibilities == null)
                    _barChartVisibilities = new List<Visibility>();
                return _barChartVisibilities;
            }
        }

        /// <summary>
        /// Rows come out in descending count order, so the first row holds the largest count and
        /// sets the scale for every bar. Count ends as the sum of all counts, the Other row
        /// included.
        /// </summary>
        public void UpdateBarChart(Dictionary<string, int> values, string initialAttribute)
        {
            resetChart();
            TypeLabel = _chartType == TERRITORY_ALIGNMENT_CHART_TYPE.HCO ? HCO_LABEL : HCP_LABEL;
            AttributeSelectorText = initialAttribute;
            updateIcon();

            // With eight entries 50, 40, 30, 20, 10, 5, 3, 2 this gives rows 50 through 10 and an
            // Other row of 5 + 3 + 2 = 10. Exactly six entries take the else branch and all are
            // shown.
            if (values.Count > 6)
            {
                // More than 6 records: top 5, plus combined "Other".
                var sorted = values.ToList().OrderByDescending(x => x.Value).ToList();
                // The descending sort is stable, so these five are the same entries, in the same
                // order, as the first five of sorted.
                foreach (KeyValuePair<string, int> value in values.ToList().OrderByDescending(x => x.Value).Take(5))
                {
                    buildChartRow(value.Key, value.Value);
                }
                int otherCount = 0;
                // Sums everything past the fifth entry into the single Other row.
                for (int i = 5; i < sorted.Count; i++)
                {
                    otherCount += sorted[i].Value;
                }
                buildChartRow(OTHER_LABEL, otherCount);
            } else
            {
                foreach (KeyValuePair<string, int> value in values.ToList().OrderByDescending(x => x.Value))
                {
                    buildChartRow(value.Key, value.Value);
                }
                // only show up to 6 bar charts:
                if (values.Count < 6)
                {
                    // Padding starts from the visibility list's own length, so four built rows get
                    // two Collapsed entries and the list reaches six. The other lists stay at
                    // four.
                    for (int i = BarChartVisibilities.Count; i < 6; i++)
                    {
                        // Hide empty charts
                        BarChartVisibilities.Add(Visibility.Collapsed);
                    }
                }
            }
            
            // Raise PropertyChanged so the UI knows to update the values.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ChartAttributeLabels)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ChartAttributeCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RowColors)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(BarChartWidths)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(BarChartVisibilities)));

            // Runs after the bindings are notified, so the storyboard animates the new widths.
            startAnimation();
        }

        /// <summary>
        /// Rows with a null or empty label or a negative count are dropped without error. Any
        /// skipped row also shifts the alternating colors.
        /// </summary>
        private void buildChartRow(string label, int count)
        {
            if (!string.IsNullOrEmpty(label) && count >= 0)
            {
                ChartAttributeLabels.Add(label);
                ChartAttributeCount.Add(count);
                // The count is already in ChartAttributeCount when the width is worked out. The
                // first row therefore gets full width, and a later count of 20 against a first
                // count of 40 gives 150 * 20 / 40 = 75. The Other row gets width 0 and a collapsed
                // bar, so it shows only its label and count.
                BarChartWidths.Add(calcBarChartWidth(OTHER_LABEL.Equals(label) ? 0 : count));
                BarChartVisibilities.Add(OTHER_LABEL.Equals(label) ? Visibility.Collapsed : Visibility.Visible);
                // Accumulates through the Count setter, so the total raises a change notification
                // once per row.
                Count += count;
                // Read after this row's label is added: odd positions (1, 3, 5) get white and even
                // positions get the ColorC brush from application resources.
                RowColors.Add(ChartAttributeLabels.Count % 2 == 0 ? Application.Current.Resources["ColorC"] as SolidColorBrush : new SolidColorBrush(Colors.White));
            }
        }

        private double calcBarChartWidth(int count)
        {
            // A count of one means only the current row, the first, has been added, so it takes
            // the maximum width.
            if (ChartAttributeCount.Count > 1)
            {
                return BAR_CHART_MAX_WIDTH * ((double)count / (double)ChartAttributeCount[0]);
            }
            return BAR_CHART_MAX_WIDTH;
        }

        private void resetChart()
        {
            // Goes through the setter, so bound views see the total drop to zero before rows are
            // rebuilt.
            Count = 0;
            ChartAttributeLabels.Clear();
            ChartAttributeCount.Clear();
            BarChartWidths.Clear();
            BarChartVisibilities.Clear();
            RowColors.Clear();
        }

        private void startAnimation()
        {
            // A missing storyboard just skips the animation.
            if (StartAnimationStoryboard != null)
            {
                StartAnimationStoryboard.Begin();
            }
        }

        private void updateIcon()
        {
            if (_chartType == TERRITORY_ALIGNMENT_CHART_TYPE.HCO)
            {
                Icon = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_hco.png"));
            } else
            {
                Icon = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_hcp.png"));
            }
        }

        /// <summary>
        /// Each call builds a new list box and flyout placed above the sender and opens it. The
        /// previous flyout reference is replaced.
        /// </summary>
        public void ShowAttributeSelector(object sender)
        {
            //build menu of options here
            TortenexListBox attributePicker = new TortenexListBox();
            attributePicker.ItemsSource = new List<string>
            {
                "Segment",
                "Specialty",
                "Type"
            };
            attributePicker.SelectionChanged += Attribute_SelectionChanged;
            // Created closed and opened only once the placement target and content are all set.
            _attributeSelectorFlyout = new TortenexFlyout
            {
                Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top,
                PlacementTarget = sender as FrameworkElement,
                IsOpen = false,
                Content = attributePicker
            };
            _attributeSelectorFlyout.IsOpen = true;
        }

        private void Attribute_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            var listBox = sender as TortenexListBox;
            string selected = listBox.SelectedValue as string;

            // Any value other than Type or Segment, including a null SelectedValue, falls through
            // to Specialties.
            if (selected == "Type")
            {
                UpdateBarChart(ChartData.Types, "Type");
            }
            else if (selected == "Segment")
            {
                UpdateBarChart(ChartData.Segments, "Segment");
            }
            else
            {
                // Default to Specialty if something unexpected is selected.
                UpdateBarChart(ChartData.Specialties, "Specialty");
            }

            (_attributeSelectorFlyout.Content as TortenexListBox).SelectionChanged -= Attribute_SelectionChanged;
            // Closes only after the chart has been rebuilt for the new attribute.
            _attributeSelectorFlyout.IsOpen = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Holds one count per attribute value for each of the three attributes the chart can show.
    /// </summary>
    public class AlignmentChartsData
    {
        public Dictionary<string, int> Segments { get; set; }
        /// <summary>
        /// Specialties and Types are plain fields while Segments is a property; all three are read
        /// the same way here.
        /// </summary>
        public Dictionary<string, int> Specialties;
        public Dictionary<string, int> Types;
    }
}
