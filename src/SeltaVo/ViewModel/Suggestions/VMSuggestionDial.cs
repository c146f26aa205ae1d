/*
 * Turns a list of suggestions into a pie-style dial on a 100 by 100 canvas. The constructor counts
 * all items, then the urgent and the normal ones, and passes the normal share to SetAngle.
 * SetAngle builds Path180, the first half of the circle, and past 180 degrees also Path360, the
 * second half, on the UI thread. Views bind to TotalSuggestionsText, the two paths and
 * DialBackgroundBrush. Each setter raises a change notice, so paths built after construction still
 * reach the view.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Suggestions;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Path = Microsoft.UI.Xaml.Shapes.Path;
using System;

namespace SeltaVo.ViewModel.Suggestions
{
    class VMSuggestionDial : TortenexObservableObject
    {
        private Path _path180;
        private Path _path360;
        private string _totalSuggestionsText;


        public string TotalSuggestionsText
        {
            get { return _totalSuggestionsText; }
            set
            {
                _totalSuggestionsText = value;
                RaisePropertyChanged("TotalSuggestionsText");
            }
        }

        public  Path Path180 { 
            get { return _path180; }
            set
            {
                _path180 = value;
                RaisePropertyChanged("Path180");
            }
        }

        public Path Path360
        {
            get { return _path360; }
            set
            {
                _path360 = value;
                RaisePropertyChanged("Path360");
            }
        }

        /// <summary>
        /// Starts as the urgent brush from application resources, and is swapped for the neutral
        /// resource only when there are no urgent or normal items.
        /// </summary>
        private Brush _dialBackgroundBrush = (Application.Current.Resources["SugguestionUrgentBorderBrush"] as SolidColorBrush);

        public Brush DialBackgroundBrush
        {
            get { return _dialBackgroundBrush; }
            set
            {
                _dialBackgroundBrush = value;
                RaisePropertyChanged("DialBackgroundBrush");
            }
        }
        
        public VMSuggestionDial()
        {

        }
        public VMSuggestionDial(List<MSuggestion> SuggestionData)
        {
            // With null input nothing is set, so the text and paths stay null and the brush keeps
            // its default.
            if (SuggestionData == null) return;

            // The total counts every item, including any whose priority is neither urgent nor
            // normal; those items are left out of both shares below.
            TotalSuggestionsText = SuggestionData.Count.ToString();

            var UrgentCount = 0;
            var NormalCount = 0;
            var DegreeValue180 = 0.0;
            var DegreeValue360 = 0.0;

            foreach(var item in SuggestionData)
            {
                if(item.priority__v == "urgent__v")
                {
                    UrgentCount++;
                }
                else if(item.priority__v == "normal__v")
                {
                    NormalCount++;
                }
            }
            
            // Both shares divide by urgent plus normal only, so together they span the full 360
            // degrees. When both counts are zero the division gives NaN, which is why the zero
            // case is tested before any angle is used.
            DegreeValue180 = (double)UrgentCount / (UrgentCount + NormalCount) * 360;
            DegreeValue360 = (double)NormalCount / (UrgentCount + NormalCount) * 360;

            if(NormalCount == 0 && UrgentCount == 0)
            {
                DialBackgroundBrush = (Application.Current.Resources["ColorD"] as SolidColorBrush);
            }
            else
            {
                // The sum is rounded before the comparison so floating point error does not hide
                // the slices. Example: 1 urgent and 3 normal give 90 + 270 = 360, so SetAngle(270).
                if(Math.Round(DegreeValue360 + DegreeValue180) == 360)
                {
                    // Only the normal share is drawn, and the cast drops any fraction, so 270.6
                    // becomes 270.
                    SetAngle((int)DegreeValue360);
                }
            }
        }

        /// <summary>
        /// Builds wedges centred at (50,50) with radius 50, with angles measured clockwise from the
        /// top. When degrees is at most 180 the first wedge runs from the top to that angle;
        /// otherwise it runs to the bottom and a second wedge continues from the bottom. Example:
        /// degrees 90 gives first 0, so the arc ends at (100,50), a quarter circle from the top to
        /// the right.
        /// </summary>
        private async void SetAngle(int degrees)
        {

            ThreadingUtil.ForceOnUI(() =>
            {
                var first = 0;
                var second = 0;

                // Out-of-range values leave the existing paths untouched.
                if (degrees < 0 || degrees > 360)
                {
                    return;
                }

                if (degrees <= 180)
                {
                    // Subtracting 90 turns a clockwise-from-top angle into the angle used by
                    // cosine and sine, which is measured from the right with y growing downward.
                    first = degrees - 90;
                }
                else
                {
                    first = 90;
                    second = degrees - 90;
                }

                var angle = (Math.PI / 180) * first;
                double cos = Math.Cos(angle);

                double x = 50 + (50 * Math.Cos(angle));
                double y = 50 + (50 * Math.Sin(angle));

                Path180 = new Path();
                Path180.Fill = (Application.Current.Resources["TortenexBrandBlue"] as SolidColorBrush);

                PathFigure figure = new PathFigure { StartPoint = new Point(50, 50) };
                figure.IsClosed = true;
                var seg = new LineSegment { Point = new Point(50, 0) };
                figure.Segments.Add(seg);
                var arc = new ArcSegment();
                arc.Point = new Point(x, y);
                arc.RotationAngle = 0;
                arc.IsLargeArc = false;
                arc.SweepDirection = SweepDirection.Clockwise;
                arc.Size = new Size(50, 50);
                figure.Segments.Add(arc);

                PathGeometry geometry = new PathGeometry
                {
                    Figures = new PathFigureCollection()
                };
                geometry.Figures.Add(figure);
                Path180.Data = geometry;

                if (degrees > 180)
                {
                    // The same conversion applies to the second wedge, which starts at the bottom
                    // (50,100). Example: degrees 270 gives second 180, so the arc ends near (0,50)
                    // on the left.
                    var angle2 = (3.14 / 180) * second;
                    var x2 = 50 + (50 * Math.Cos(angle2));
                    var y2 = 50 + (50 * Math.Sin(angle2));

                    Path360 = new Path();
                    Path360.Fill = (Application.Current.Resources["TortenexBrandBlue"] as SolidColorBrush);

                    PathFigure figure2 = new PathFigure { StartPoint = new Point(50, 50) };
                    figure2.IsClosed = true;
                    var seg2 = new LineSegment { Point = new Point(50, 100) };
                    figure2.Segments.Add(seg2);
                    var arc2 = new ArcSegment();
                    arc2.Point = new Point(x2, y2);
                    arc2.RotationAngle = 0;
                    arc2.IsLargeArc = false;
                    arc2.SweepDirection = SweepDirection.Clockwise;
                    arc2.Size = new Size(50, 50);
                    figure2.Segments.Add(arc2);

                    PathGeometry geometry2 = new PathGeometry
                    {
                        Figures = new PathFigureCollection()
                    };
                    geometry2.Figures.Add(figure2);
                    Path360.Data = geometry2;
                }
            });
        }
    }
}
