/*
 * Draws a radial relationship diagram on canvasMain: one central circle (SOI_ItemMain) with up to
 * eight SOI_ItemChild boxes around it, joined by lines and arrowheads. RefreshPage takes the VMSOI
 * from DataContext and clears the canvas. It then places each child at an angle from
 * GetPositionNumber and GetAngle, using GetCircumferencePosition and SetPointPosition, adds the
 * main circle, draws a styled line per entry, and copies the current selection into the view
 * model. Every size is recomputed from the canvas's ActualWidth and ActualHeight on each read, so
 * layout is only meaningful once the canvas has been measured. Tapping a child moves the
 * selection, updates view-model flags and asks an ancestor SOI to open its editor.
 */
using Tortenex.CrmDesktop.Common.Exceptions;
using Tortenex.CrmDesktop.Common.Features;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Shapes;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    public sealed partial class SOI_Control : UserControl
    {
        /// <summary>
        /// Assigned only in RefreshPage. ListData, the tap handlers and ClearChildSelection all
        /// read through it, so they need RefreshPage to have run with a VMSOI DataContext.
        /// </summary>
        ViewModel.VMSOI vm;

        /// <summary>
        /// Lower bound for ChildHeight; CalculateChildHeight never returns less than this.
        /// </summary>
        private const double childMinHeight = 120;
        private const int ChildNumRows = 8;
        private const int ChildNumCols = 3;
        private const double ChildWidthPercentage = .8;
        /// <summary>
        /// Both canvas dimensions are live ActualWidth and ActualHeight reads, and every geometry
        /// property below derives from them.
        /// </summary>
        public double CanvasWidth => canvasMain.ActualWidth;
        public double CanvasHeight => canvasMain.ActualHeight;

        /// <summary>
        /// ChildWidth depends on ChildDistance, which depends on ChildHeight and MainRadius.
        /// Example for a 1000x800 canvas: ChildHeight 120, MainRadius 200, ChildDistance 280, so
        /// ChildWidth = (1000 - 560) / 1.75 ≈ 251.4 and ChildActualWidth ≈ 201.1.
        /// </summary>
        public double ChildWidth => (CanvasWidth - ChildDistance * 2) / 1.75;
        public double ChildHeight => CalculateChildHeight();

        /// <summary>
        /// The drawn box uses 80% of ChildWidth; the two margin properties give the remaining 20%
        /// and half of it.
        /// </summary>
        public double ChildActualWidth => ChildWidth * ChildWidthPercentage;
        public double ChildActualWidthMargin => ChildWidth * (1 - ChildWidthPercentage);
        public double ChildActualWidthMarginHalf => ChildWidth * (1 - ChildWidthPercentage) / 2;

        /// <summary>
        /// Radius that leaves room for a child box above and below plus 30 px. For an 800-high
        /// canvas: (800 - (240 + 30)) / 2 = 265, capped by MaximumRadius 800 / 4 = 200. On a short
        /// canvas such as height 200 this goes negative, and MainRadius follows it.
        /// </summary>
        public double MinimumRadius => (CanvasHeight - (ChildHeight * 2 + 30)) / 2;
        public double MaximumRadius => CanvasHeight / 4;
        public double MainRadius => Math.Min(MinimumRadius, MaximumRadius);
        public double ChildDistance => Math.Min(MinimumChildDistance, MaximumChildDistance);

        /// <summary>
        /// Distance from the centre at which the bottom child still fits: height minus half-height
        /// minus ChildHeight. ChildDistance takes the smaller of this and 1.5 × MainRadius.
        /// </summary>
        public double MinimumChildDistance => CanvasHeight - (CanvasCenterY + ChildHeight);
        public double MaximumChildDistance => MainRadius * 1.5;

        public double CanvasCenterX => CanvasWidth / 2;
        public double CanvasCenterY => CanvasHeight / 2;

        /// <summary>
        /// Reads straight through vm, so this throws if vm is still null.
        /// </summary>
        public ObservableCollection<ViewModel.SphereOfInfluence.SOI_Affiliation> ListData => vm.listDisplay;

        /// <summary>
        /// Resolved from the service locator on first use of Value, which happens only in
        /// SOI_Child_Tapped.
        /// </summary>
        private readonly Lazy<IMetadataProvider> _metadataProvider =
                   new Lazy<IMetadataProvider>(() => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>());


        public SOI_Control()
        {
            // The Unloaded handler removes itself and clears the canvas so the child items no
            // longer hold delegates to this control.
            this.InitializeComponent();
            this.Unloaded += SOI_Control_Unloaded;
        }
        void SOI_Control_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= SOI_Control_Unloaded;

            // The same detach-and-clear that RefreshPage performs before rebuilding.
            CanvasChildrenClear();
        }

        private void CanvasChildrenClear()
        {
            if (canvasMain != null)
            {
                // Both handlers attached in GetSOI_Child are unsubscribed before the children are
                // removed, so a rebuild does not leave stale subscriptions.
                foreach (UIElement item in canvasMain.Children)
                {
                    if (item is SOI_ItemChild)
                    {
                        (item as SOI_ItemChild).ChildClickEvent -= SOI_Child_Tapped;
                        (item as SOI_ItemChild).OnChildNameTapped -= C_OnChildNameTapped;
                    }
                }
                canvasMain.Children.Clear();
            }
        }


        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {          
           // Builds the diagram when the control loads. RefreshPage can also be called later to
           // rebuild it.
           RefreshPage();
        }

        public void RefreshPage()
        {
            // With no DataContext nothing is drawn, and vm keeps its previous value.
            if (DataContext == null)
                return;

            // If DataContext is not a VMSOI, vm becomes null and the ListData read on the next
            // line throws.
            vm = DataContext as ViewModel.VMSOI;
            int count = ListData.Count;
            // Clearing happens after vm is taken, so a rebuild fully replaces the previous
            // children, lines and arrows.
            CanvasChildrenClear();

            for (int i = 0; i < count; i++)
            {
                // GetSOI_Child already sets Canvas.Left and Canvas.Top here, and also sets the
                // item's ShowText flags through GetChildPosition.
                SOI_ItemChild c = GetSOI_Child(i);
                // ZIndex 1 keeps child boxes, and the main circle below, above the lines and
                // arrows, which keep the default ZIndex 0.
                c.SetValue(Canvas.ZIndexProperty, 1);
                c.DataContext = ListData[i];

                EntranceThemeTransition entranceThemeTransition = new EntranceThemeTransition();
                // The offsets run from the child's centre back to the canvas centre, so each child
                // animates outward from the middle. Width and Height are the values GetSOI_Child
                // set.
                entranceThemeTransition.FromHorizontalOffset = CanvasCenterX - (Canvas.GetLeft(c) + c.Width / 2);
                entranceThemeTransition.FromVerticalOffset = CanvasCenterY - (Canvas.GetTop(c) + c.Height / 2);
                c.Transitions = new TransitionCollection();
                c.Transitions.Add(entranceThemeTransition);

                canvasMain.Children.Add(c);
            }
            // The main circle is added after the children and before any lines. Its ZIndex, not
            // insertion order, keeps it above the lines.
            SOI_ItemMain main = GetSOI_Main();
            canvasMain.Children.Add(main);
            main.SetValue(Canvas.ZIndexProperty, 1);

            // Second pass: one line per entry, plus optional arrowheads, using the same GetAngle
            // value that positioned the child.
            for (int i = 0; i < count; i++)
            {
                double angle = GetAngle(i);
                Point mainCirclePoint;
                Point offsetFromMainCircle;

                //  This is where we figure out where on the circumference the line and arrows should start and end, based on the staggering.
                switch (ListData[i].RelationshipStrength)
                {
                    //  If it's a normal line, we just want it from the edge of the main circle to the edge of the child, no arrows.
                    case "0__v":
                        mainCirclePoint = GetCircumferencePosition(angle, MainRadius);
                        offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance);
                        break;

                    //  If it's influenced, then the line and/or arrow may be staggered.
                    case "1__v":
                        //  If we have an arrow that needs to point at the main account, we need to add arrows that are pointing at child accounts, so that the arrows don't overlap.
                        if (ListData[i].ShowMainArrow)
                        {
                            // Moving both ends out by 5 puts the line start where GetArrowHead
                            // draws the "1__v" main arrow tip, at MainRadius + 5.
                            mainCirclePoint = GetCircumferencePosition(angle, MainRadius + 5);
                            offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance + 5);
                            break;
                        }

                        //  If we've got an arrow that's supposed to point at the child, we need to just move the top of the line up/down.
                        //  This is because the arrows stay in the middle, but the width of the influence line gets thicker.
                        else if (ListData[i].ShowChildArrow)
                        {
                            // The end at ChildDistance - 5 matches the child arrow tip radius
                            // GetArrowHead uses for "1__v".
                            mainCirclePoint = GetCircumferencePosition(angle, MainRadius);
                            offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance - 5);
                            break;
                        }

                        //  If the line width has changed, but neither arrow needs to be displayed, we need to move the whole thing further out.
                        else
                        {
                            mainCirclePoint = GetCircumferencePosition(angle, MainRadius);
                            offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance + 5);
                            break;
                        }

                    //  If it's strongly influenced, we need to stagger the circumference placement again.
                    case "2__v":

                        //  If we have an arrow that needs to point at the main account, we need to add arrows that are pointing at child accounts, so that the arrows don't overlap.
                        if (ListData[i].ShowMainArrow)
                        {
                            // Same staggering as "1__v", but by 11 px, matching the "2__v" radii
                            // in GetArrowHead.
                            mainCirclePoint = GetCircumferencePosition(angle, MainRadius + 11);
                            offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance + 11);
                            break;
                        }

                        //  If we've got an arrow that's supposed to point at the child, we need to just move the top of the line up/down.
                        //  This is because the arrows stay in the middle, but the width of the influence line gets thicker.
                        else if (ListData[i].ShowChildArrow)
                        {
                            mainCirclePoint = GetCircumferencePosition(angle, MainRadius);
                            offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance - 11);
                            break;
                        }

                        //  If the line width has changed, but neither arrow needs to be displayed, we need to move the whole thing further out.
                        else
                        {
                            mainCirclePoint = GetCircumferencePosition(angle, MainRadius);
                            offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance + 11);
                            break;
                        }
                    
                    
                    //  There was something wrong - just default to drawing a normal line between the main and the child.
                    default:
                        mainCirclePoint = GetCircumferencePosition(angle, MainRadius);
                        offsetFromMainCircle = GetCircumferencePosition(angle, ChildDistance);
                        break;
                }


                // Both ends lie on the same ray from the canvas centre at this angle, so the line
                // is always radial.
                Line line = new Line()
                {
                    X1 = mainCirclePoint.X,
                    Y1 = mainCirclePoint.Y,
                    X2 = offsetFromMainCircle.X,
                    Y2 = offsetFromMainCircle.Y
                };

                //  Lines without influence are faint, influenced lines use the alert colour.
                if (ListData[i].Influence == "no_influence__v" || string.IsNullOrEmpty(ListData[i].Influence))
                {
                    line.Stroke = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundFaint);
                }
                else
                {
                    line.Stroke = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundAlert);
                }

                //  Change line thickness based on strength.
                switch (ListData[i].RelationshipStrength)
                {
                    //  Normal line.
                    case "0__v":
                        // These thickness values match the StrokeThickness GetArrowHead gives each
                        // arrowhead for the same strength.
                        line.StrokeThickness = 2;
                        break;

                    //  Influenced.
                    case "1__v":
                        line.StrokeThickness = 6;
                        break;

                    //  Strongly influenced.
                    case "2__v":
                        line.StrokeThickness = 10;
                        break;

                    //  Normal line.
                    default:
                        line.StrokeThickness = 2;
                        break;
                }

                // Lines are added after the main circle but sit under it because of ZIndex.
                canvasMain.Children.Add(line);

                //  Add arrows as required.
                if (ListData[i].ShowMainArrow)
                    canvasMain.Children.Add(GetArrowHead(i, true));
                if (ListData[i].ShowChildArrow)
                    canvasMain.Children.Add(GetArrowHead(i, false));
            }

            // Syncs the view model with whichever child on the rebuilt canvas reports IsSelected.
            // If none does, the selection is cleared.
            if (GetSelectedChild() == null)
            {
                vm.IsChildSelected = false;
                vm.SetSelectedContent(null);
            }
            else
            {
                vm.IsChildSelected = true;
                vm.SetSelectedContent(GetSelectedDataContext());
            }
        }


        /// <summary>
        /// Makes a square of side 2 × MainRadius with CornerRadius equal to MainRadius, so it
        /// renders as a circle centred on the canvas centre.
        /// </summary>
        private SOI_ItemMain GetSOI_Main()
        {
            SOI_ItemMain main = new SOI_ItemMain
            {
                Width = MainRadius * 2,
                Height = MainRadius * 2,
                CornerRadius = new CornerRadius(MainRadius)
            };
            Canvas.SetLeft(main, CanvasCenterX - MainRadius);
            Canvas.SetTop(main, CanvasCenterY - MainRadius);

            return main;
        }
        /// <summary>
        /// Each new child is subscribed to both tap handlers. CanvasChildrenClear relies on that
        /// pairing when it unsubscribes.
        /// </summary>
        private SOI_ItemChild GetSOI_Child(int ind)
        {
            SOI_ItemChild c = new SOI_ItemChild();
            c.ChildClickEvent += SOI_Child_Tapped;
            c.OnChildNameTapped += C_OnChildNameTapped;

            // Width and Height are set only when the computed sizes are non-negative, which can
            // fail on a very short canvas. Otherwise the item keeps its own defaults.
            if (ChildActualWidth >= 0)
            {
                c.Width = ChildActualWidth;
            }
            if (ChildHeight >= 0)
            {
                c.Height = ChildHeight;
            }

            // The returned point is already the box's top-left corner, adjusted by
            // SetPointPosition for the child's slot.
            Point childPosition = GetChildPosition(ind);
            Canvas.SetLeft(c, childPosition.X);
            Canvas.SetTop(c, childPosition.Y);

            return c;
        }

        /// <summary>
        /// Forwards a name tap to the nearest SOI ancestor by handing its Button_Click a new Button
        /// tagged "btnSOI" that carries the child's DataContext. Nothing happens if there is no SOI
        /// ancestor.
        /// </summary>
        private void C_OnChildNameTapped(object sender, RoutedEventArgs e)
        {
            SOI soi = (sender as FrameworkElement).GetAncestorsOfType<SOI>().FirstOrDefault();
            if (soi != null)
            {
                Button b = new Button();
                b.Tag = "btnSOI";
                b.DataContext = (sender as FrameworkElement).DataContext;
                soi.Button_Click(b, e);
            }
        }

        private double CalculateChildHeight()
        {
            // Splits the canvas height into ChildNumRows rows. Example: 800 / 8 = 100, which is
            // below 120, so 120 is returned.
            double h = CanvasHeight / ChildNumRows;
            return (h > childMinHeight) ? h : childMinHeight;
        }

        /// <summary>
        /// Builds a filled triangle. Its tip lies on the line at the same radius the line uses for
        /// that end. Its two base corners are `width` px from the tip, at ±25° around a direction:
        /// outward toward the child for a main arrow, so the tip points at the main circle, and
        /// turned 180° toward the centre for a child arrow, so the tip points at the child.
        /// </summary>
        Polygon GetArrowHead(int ind, bool isMain)
        {
            Polygon p = new Polygon();
            p.Stroke = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundAlert);
            double width = 0;
            double radius = 0;

            switch (ListData[ind].RelationshipStrength)
            {
                //  Normal line, normal arrowheads.
                case "0__v":
                    p.StrokeThickness = 2;
                    // Base length shrinks as strength grows (15, 10, 4) while StrokeThickness
                    // grows (2, 6, 10). The stroke outline therefore carries more of the arrow's
                    // visible size at higher strengths.
                    width = 15;
                    radius = isMain ? MainRadius : ChildDistance;
                    break;

                //  Influenced, with arrows getting a little bigger.
                case "1__v":
                    p.StrokeThickness = 6;
                    width = 10;
                    radius = isMain ? MainRadius + 5 : ChildDistance - 5;
                    break;

                //  Strongly Influenced, with bigger arrows still.
                case "2__v":
                    p.StrokeThickness = 10;
                    width = 4;
                    radius = isMain ? MainRadius + 11 : ChildDistance - 11;
                    break;

                //  Something has gone wrong, default to a normal line with a normal arrowhead.
                //  Normal line, normal arrowheads.
                default:
                    p.StrokeThickness = 2;
                    width = 15;
                    radius = isMain ? MainRadius : ChildDistance;
                    break;
            }

            p.Fill = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundAlert);
            double pAngle = 25;

            double angle = GetAngle(ind);
            Point pMain = GetCircumferencePosition(angle, radius);
            // Example: angle 270 for a main arrow keeps 270. For a child arrow, AdjustAngle(270,
            // 180) gives 90.
            double angleChild = isMain ? angle : AdjustAngle(angle, 180);

            Point pAngle1 = GetCircumferencePosition(angleChild + pAngle, width, pMain.X, pMain.Y);
            Point pAngle2 = GetCircumferencePosition(angleChild - pAngle, width, pMain.X, pMain.Y);

            p.Points.Add(pMain);
            p.Points.Add(pAngle1);
            p.Points.Add(pAngle2);

            return p;
        }

        /// <summary>
        /// A -1 x and y make the overload fall back to the canvas centre.
        /// </summary>
        Point GetCircumferencePosition(double angle, double radius)
        {
            return GetCircumferencePosition(angle, radius, -1, -1);
        }

        /// <summary>
        /// Angle is in degrees from the +X axis. Because screen Y grows downward, angles increase
        /// clockwise: 0 is right, 90 below, 270 above. Any negative x or y is replaced by the
        /// centre coordinate, so a real negative origin cannot be passed.
        /// </summary>
        Point GetCircumferencePosition(double angle, double radius, double x, double y)
        {
            Point p = new Point(0, 0);

            if (x < 0) x = CanvasCenterX;
            if (y < 0) y = CanvasCenterY;
            p.X = x + radius * Math.Cos(angle * Math.PI / 180.0);
            p.Y = y + radius * Math.Sin(angle * Math.PI / 180.0);

            return p;
        }

        double AdjustAngle(double angle, double adjust)
        {
            // Normalises the angle into [0, 360). Example: 270 + 180 = 450 gives 90, and -30 gives
            // 330.
            angle += adjust;

            if (angle >= 360)
            {
                angle = angle % 360;
            }
            else if (angle < 0)
            {
                while (angle < 0) angle += 360;
            }

            return angle;
        }

        /// <summary>
        /// Maps slot numbers 1–8, counted clockwise from the top, to multiples of 45°: 1 gives 270
        /// (top), 3 gives 0 (right), 5 gives 90 (bottom), 7 gives 180 (left). Any other slot number
        /// gives 0.
        /// </summary>
        double GetAngle(int ind)
        {
            int angleNumber = 0;
            switch (GetPositionNumber(ind))
            {
                case 1:
                    angleNumber = 6;
                    break;
                case 2:
                    angleNumber = 7;
                    break;
                case 3:
                    angleNumber = 0;
                    break;
                case 4:
                    angleNumber = 1;
                    break;
                case 5:
                    angleNumber = 2;
                    break;
                case 6:
                    angleNumber = 3;
                    break;
                case 7:
                    angleNumber = 4;
                    break;
                case 8:
                    angleNumber = 5;
                    break;
            }

            return 45 * angleNumber;
        }

        Point GetChildPosition(int ind)
        {
            // Starts from the point on the ChildDistance circle at this item's angle, then turns
            // it into a top-left corner for the box.
            Point p = GetCircumferencePosition(GetAngle(ind), ChildDistance);

            if (ListData != null && ListData.Count > 0)
            {
                int pos = GetPositionNumber(ind);
                SetPointPosition(ref p, pos);

                // All four flags are reset first, so exactly one is set for slots 1–8.
                ListData[ind].ShowTextBottom = false;
                ListData[ind].ShowTextLeft = false;
                ListData[ind].ShowTextRight = false;
                ListData[ind].ShowTextTop = false;

                // The flag chosen points toward the outside of the diagram: top for slot 1, right
                // for slots 2–4, bottom for 5, left for 6–8.
                if (pos == 1)
                    ListData[ind].ShowTextTop = true;
                else if (pos == 2 || pos == 3 || pos == 4)
                    ListData[ind].ShowTextRight = true;
                else if (pos == 5)
                    ListData[ind].ShowTextBottom = true;
                else if (pos == 6 || pos == 7 || pos == 8)
                    ListData[ind].ShowTextLeft = true;
            }

            return p;
        }

        /// <summary>
        /// Spreads 1–8 items over the eight slots. Example: 3 items map to slots 1, 4 and 6, which
        /// are angles 270, 45 and 135; 4 items use 1, 3, 5 and 7. For more than eight items no case
        /// matches, so every index gets slot 1 and the boxes stack at the top.
        /// </summary>
        int GetPositionNumber(int ind)
        {
            // counting starts from top - clockwise

            int position = 1;
            if (ListData != null && ListData.Count > 0)
            {
                switch (ListData.Count)
                {
                    case 1:
                        position = 1;
                        break;
                    case 2:
                        switch (ind)
                        {
                            case 0:
                                position = 1;
                                break;
                            case 1:
                                position = 5;
                                break;
                        }
                        break;
                    case 3:
                        switch (ind)
                        {
                            case 0:
                                position = 1;
                                break;
                            case 1:
                                position = 4;
                                break;
                            case 2:
                                position = 6;
                                break;
                        }
                        break;
                    case 4:
                        switch (ind)
                        {
                            case 0:
                                position = 1;
                                break;
                            case 1:
                                position = 3;
                                break;
                            case 2:
                                position = 5;
                                break;
                            case 3:
                                position = 7;
                                break;
                        }
                        break;
                    case 5:
                        switch (ind)
                        {
                            case 0:
                                position = 1;
                                break;
                            case 1:
                                position = 2;
                                break;
                            case 2:
                                position = 3;
                                break;
                            case 3:
                                position = 5;
                                break;
                            case 4:
                                position = 7;
                                break;
                        }
                        break;
                    case 6:
                        switch (ind)
                        {
                            case 0:
                                position = 1;
                                break;
                            case 1:
                                position = 2;
                                break;
                            case 2:
                                position = 3;
                                break;
                            case 3:
                                position = 4;
                                break;
                            case 4:
                                position = 5;
                                break;
                            case 5:
                                position = 7;
                                break;
                        }
                        break;
                    case 7:
                        switch (ind)
                        {
                            case 0:
                                position = 1;
                                break;
                            case 1:
                                position = 2;
                                break;
                            case 2:
                                position = 3;
                                break;
                            case 3:
                                position = 4;
                                break;
                            case 4:
                                position = 5;
                                break;
                            case 5:
                                position = 6;
                                break;
                            case 6:
                                position = 7;
                                break;
                        }
                        break;
                    case 8:
                        switch (ind)
                        {
                            case 0:
                                position = 1;
                                break;
                            case 1:
                                position = 2;
                                break;
                            case 2:
                                position = 3;
                                break;
                            case 3:
                                position = 4;
                                break;
                            case 4:
                                position = 5;
                                break;
                            case 5:
                                position = 6;
                                break;
                            case 6:
                                position = 7;
                                break;
                            case 7:
                                position = 8;

                                break;
                        }
                        break;
                }
            }

            return position;
        }

        /// <summary>
        /// Converts an anchor point on the circle into the box's top-left corner so the box sits
        /// outside the circle. Slot 1 is centred horizontally and raised by half its height plus
        /// 55. Slot 3 puts its left edge on the point and centres vertically. Slot 7 puts its right
        /// edge on the point. Slot 5 is centred with its top 5 px above the point. The diagonal
        /// slots are nudged 8 px and shifted 15 px vertically.
        /// </summary>
        void SetPointPosition(ref Point p, int ind)
        {
            switch (ind)
            {
                case 1:
                    p.X -= ChildActualWidth / 2;
                    p.Y -= ChildHeight / 2 + 55;
                    break;

                case 2:
                    p.X -= 13 - 5;
                    p.Y -= ChildHeight / 2 + 15;
                    break;

                case 3:
                    p.Y -= ChildHeight / 2;
                    break;

                case 4:
                    p.X -= 13 - 5;
                    p.Y -= ChildHeight / 2 - 15;
                    break;

                case 5:
                    p.X -= ChildActualWidth / 2;
                    p.Y -= 5;
                    break;

                case 6:
                    p.X -= ChildActualWidth - (13 - 5);
                    p.Y -= ChildHeight / 2 - 15;
                    break;

                case 7:
                    p.X -= ChildActualWidth;
                    p.Y -= ChildHeight / 2;
                    break;

                case 8:
                    p.X -= ChildActualWidth - (13 - 5);
                    p.Y -= ChildHeight / 2 + 15;
                    break;
            }
        }

        /// <summary>
        /// Taps from anything other than an SOI_ItemChild are ignored. The previous selection,
        /// which may be the sender itself, is cleared before the sender is marked. The handler
        /// assumes the child's DataContext is an SOI_Affiliation.
        /// </summary>
        private void SOI_Child_Tapped(object sender, RoutedEventArgs e)
        {
            SOI_ItemChild sender_c = sender as SOI_ItemChild;

            if (sender_c != null)
            {
                SOI_ItemChild selected_c = GetSelectedChild();
                if (selected_c != null)
                {
                    selected_c.IsSelected = false;

                    vm.IsChildSelected = false;
                    vm.SetSelectedContent(null);
                }

                sender_c.IsSelected = true;

                vm.IsChildSelected = true;                
                vm.SetSelectedContent(GetSelectedDataContext());

                // In territory, order creation depends on the account having a DefaultOrderType.
                // The call button depends on the metadata provider returning a "record_call__v"
                // layout action for the account's object type. With a null account,
                // IsAbleToShowCallBtn keeps its previous value.
                if (!(sender_c.DataContext as ViewModel.SphereOfInfluence.SOI_Affiliation).IsOutofTerritory)
                {
                    Model.MAccount account = (sender_c.DataContext as ViewModel.SphereOfInfluence.SOI_Affiliation).AccountPersonLocation.Account;
                    if (account != null && account.DefaultOrderType != null)
                    {
                        vm.CanCreateOrder = true;
                    }
                    else
                    {
                        vm.CanCreateOrder = false;
                    }
                    if (account != null)
                    {
                        vm.IsAbleToShowCallBtn = _metadataProvider.Value.GetDescribeLayoutAction("account__v",
                            account.object_type__v,
                            "record_call__v") != null;
                    }

                    if (sender != null && sender is FrameworkElement)
                    {
                        IEnumerable<DependencyObject> deps = (sender as FrameworkElement).GetAncestors();
                        if (deps != null && deps.Count() > 0)
                        {
                            // The editor is opened with false as its last argument for
                            // in-territory items. The out-of-territory branch below passes true
                            // instead.
                            DependencyObject soi = deps.Where(x => x is SOI).FirstOrDefault();
                            if (soi != null)
                            {
                                (soi as SOI).RunSOI_Edit(sender_c.DataContext as ViewModel.SphereOfInfluence.SOI_Affiliation, sender_c.SOIEditPlacementTarget, false);
                            }
                        }
                    }
                }
                else
                {
                    // Out of territory, order creation is always off and IsAbleToShowCallBtn is
                    // left unchanged.
                    vm.CanCreateOrder = false;
                    if (sender != null && sender is FrameworkElement)
                    {
                        IEnumerable<DependencyObject> deps = (sender as FrameworkElement).GetAncestors();
                        if (deps != null && deps.Count() > 0)
                        {
                            DependencyObject soi = deps.Where(x => x is SOI).FirstOrDefault();
                            if (soi != null)
                            {
                                (soi as SOI).RunSOI_Edit(sender_c.DataContext as ViewModel.SphereOfInfluence.SOI_Affiliation, sender_c.SOIEditPlacementTarget, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection both on the canvas and in the view model, even when no child was
        /// selected.
        /// </summary>
        public void ClearChildSelection()
        {
            SOI_ItemChild selected_c = GetSelectedChild();
            if (selected_c != null)
            {
                selected_c.IsSelected = false;
            }

            vm.IsChildSelected = false;
            vm.SetSelectedContent(null);
        }

        /// <summary>
        /// Returns null when no child is selected.
        /// </summary>
        public ViewModel.SphereOfInfluence.SOI_Affiliation GetSelectedDataContext()
        {
            SOI_ItemChild selected_c = GetSelectedChild();
            if (selected_c != null)
                return (selected_c).DataContext as ViewModel.SphereOfInfluence.SOI_Affiliation;

            return null;
        }

        /// <summary>
        /// Null before the first RefreshPage, after Unloaded, or if the canvas holds no
        /// SOI_ItemMain.
        /// </summary>
        public UserControl UserControlForMainAccount
        {
            get
            {
                UserControl u = null;
                if (canvasMain != null && canvasMain.Children != null)
                {
                    u = canvasMain.Children.Where(x => x is SOI_ItemMain).FirstOrDefault() as UserControl;
                }
                return u;
            }

        }

        /// <summary>
        /// Returns the first child in canvas order whose IsSelected is true. Canvas order is the
        /// ListData order, since children are added first.
        /// </summary>
        private SOI_ItemChild GetSelectedChild()
        {
            SOI_ItemChild r = null;
            foreach (UIElement item in canvasMain.Children)
            {
                if (item is SOI_ItemChild)
                {
                    if ((item as SOI_ItemChild).IsSelected)
                    {
                        r = item as SOI_ItemChild;
                        break;
                    }
                }
            }
            return r;
        }
    }

}
