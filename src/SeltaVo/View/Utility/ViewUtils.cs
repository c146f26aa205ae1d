using System;
using System.Collections.Generic;
using System.Linq;


using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.UI.Text;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using System.Data.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;
using SeltaVo.View.Controls;
using Windows.Storage.Streams;
using Windows.Graphics.Display;
using SeltaVo.ViewModel;
using System.Web;
using SeltaVo.Services;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Sync;

using SeltaVo.Model;

using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.Metadata;
using System.Net;
using Tortenex.CrmDesktop.Common.Features;
using Windows.ApplicationModel.Core;
using Microsoft.UI.Xaml.Shapes;
using Tortenex.CrmDesktop.Services;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Colors = Microsoft.UI.Colors;
using Tortenex.CrmDesktop.SynoTor;

using Tortenex.CrmDesktop.Common;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Utility
{
    class ViewUtils
    {

        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        /// <summary>
        /// Measure the size of the given text
        /// </summary>
        /// <param name="text">the text</param>
        /// <param name="textFormat">the textformat of the text</param>
        /// <returns>Size \ the size of the text</returns>
        public static Size MeasureTextSize(string text, CanvasTextFormat textFormat, float limitedToWidth = 0, float limitedToHeight = 0)
        {
            // Sizes come from DrawBounds, the inked area, so leading and trailing spaces add
            // nothing and an empty string measures zero; 0 limits mean unconstrained.
            CanvasTextLayout textLayout = new CanvasTextLayout(CanvasDevice.GetSharedDevice(), text, textFormat, limitedToWidth, limitedToHeight);

            double width = textLayout.DrawBounds.Width;
            double height = textLayout.DrawBounds.Height;

            return new Size(width, height);
        }

        /// <summary>
        /// Recursively find a UI control in tree
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        /// <param name="ctrlName"></param>
        /// <returns></returns>
        public static T FindChildControl<T>(DependencyObject control, string ctrlName) where T : DependencyObject
        {
            int childNumber = VisualTreeHelper.GetChildrenCount(control);
            for (int i = 0; i < childNumber; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(control, i);
                FrameworkElement fe = child as FrameworkElement;//To find the control by name
                // The search stops at the first child that is not a FrameworkElement and returns
                // null, skipping its remaining siblings.
                if (fe == null) return null;

                if (child is T && fe.Name == ctrlName)
                {
                    return (T)child;
                }
                else
                {
                    // Depth-first: a match deep under an earlier child wins over a shallower one
                    // under a later sibling.
                    T obj = FindChildControl<T>(child, ctrlName);

                    if (obj != null)
                        return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// Check whether the object has the possibility of a button with the 
        /// given action type and recordtype id
        /// </summary>
        /// <param name="sobjectName"></param>
        /// <param name="actionType"></param>
        /// <param name="recordTypeId"></param>
        /// <returns></returns>
        public static bool HasButtonOnLayout(
            string sobjectName,
            string actionType,
            string recordTypeId
            )
        {
            return MetadataProvider.GetDescribeLayoutAction(sobjectName, recordTypeId, actionType) != null;
        }

        /// <summary>
        /// Add a row deginition for the given grid.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="height"></param>
        /// <param name="unitType"></param>
        /// <returns></returns>
        public static RowDefinition AddRowDefinition(Grid grid, double height, GridUnitType unitType)
        {
            RowDefinition rowDef = GetRowDefinition(height, unitType);
            grid.RowDefinitions.Add(rowDef);
            return rowDef;
        }

        /// <summary>
        /// Add a Column deginition for the given grid.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="width"></param>
        /// <param name="unitType"></param>
        /// <returns></returns>
        public static ColumnDefinition AddColumnDefinition(Grid grid, double width, GridUnitType unitType)
        {
            ColumnDefinition columnDef = GetColumnDefinition(width, unitType);
            grid.ColumnDefinitions.Add(columnDef);
            return columnDef;
        }

        /// <summary>
        /// Creates a grid row definition for the given height of the given unit type.
        /// </summary>
        /// <param name="height">the height</param>
        /// <param name="unitType">the unit type</param>
        /// <returns>the row definition</returns>
        public static RowDefinition GetRowDefinition(double height, GridUnitType unitType)
        {
            return new RowDefinition { Height = new GridLength(height, unitType) };
        }

        /// <summary>
        /// Creates a grid column definition for the given width of the given unit type.
        /// </summary>
        /// <param name="height">the width</param>
        /// <param name="unitType">the unit type</param>
        /// <returns>the Column definition</returns>
        public static ColumnDefinition GetColumnDefinition(double width, GridUnitType unitType)
        {
            return new ColumnDefinition { Width = new GridLength(width, unitType) };
        }

        /// <summary>
        /// Generate a tortenex flyout control
        /// </summary>
        /// <returns></returns>
        public static Flyout GetTortenexFlyout()
        {
            Flyout flyout = new Flyout();
            flyout.AreOpenCloseAnimationsEnabled = false;
            // Throws KeyNotFoundException if the application resources lack SunriseFlyoutStyle.
            flyout.FlyoutPresenterStyle = (Style)Application.Current.Resources["SunriseFlyoutStyle"];
            return flyout;
        }

        internal static FrameworkElement GetSeparatorLine()
        {
            Rectangle sepLine = new Rectangle() { Height = 1 };
            sepLine.Fill = new SolidColorBrush(Colors.LightGray);
            sepLine.Margin = new Thickness(2);
            sepLine.HorizontalAlignment = HorizontalAlignment.Stretch;

            return sepLine;
        }

        internal static int GetVerticalPageWidth()
        {
            // Subtract out the left Scroll Bar and bordering
            int pageWidth = 1000;
            
            try
            {
                // 220 is removed for the left scroll bar and border; a 1220 wide window gives
                // 1000.
                pageWidth = Convert.ToInt32(App.Window.Bounds.Width - 220);
            }
            catch
            {
                //return default above if cannot calc page
            }

            return pageWidth;
        }

        internal static int GetFiveTileWidth()
        {
            // With pageWidth 1000 this gives 1000 / 5 - 15 = 185; integer division truncates.
            return GetVerticalPageWidth() / 5 - 15;
        }

        internal static int GetThreeTitleWidthBig()
        {
            // Despite the name this divides by 4: 1000 gives 220.
            return GetVerticalPageWidth() / 4 - 30;
        }

        internal static int GetThreeTitleWidthSmall()
        {
            // Divides by 6: 1000 gives 151.
            return GetVerticalPageWidth() / 6 - 15;
        }

        internal static int GetTileHeight()
        {
            // Taller tiles only when account__v has an account_identifier__v field in metadata.
            if (MetadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null)
                return 80;

            return 60;
        }

        internal static int GetThreeTileWidth()
        {
            return GetVerticalPageWidth() / 3 - 15;
        }

        internal static int GetFullTileWidth()
        {
            return GetVerticalPageWidth() - 15;
        }


        public static Windows.Foundation.Rect GetElementRect(FrameworkElement element)
        {
            // Transforming to null gives window coordinates of the element's top left corner.
            Windows.Foundation.Rect elementRect = new Windows.Foundation.Rect(element.TransformToVisual(null).TransformPoint(new Windows.Foundation.Point()),
                    new Windows.Foundation.Size(element.ActualWidth, element.ActualHeight));
            return elementRect;
        }


        public static Windows.Foundation.Size GetCurrentDisplaySize()
        {
            DisplayInformation dispInfo = DisplayInformation.GetForCurrentView();

            // Converts raw pixels to view pixels; a 2560 wide screen at scale 2.0 gives 1280.
            double x = dispInfo.ScreenWidthInRawPixels / dispInfo.RawPixelsPerViewPixel;
            double y = dispInfo.ScreenHeightInRawPixels / dispInfo.RawPixelsPerViewPixel;

            Windows.Foundation.Size wXr = new Windows.Foundation.Size(x, y);

            switch (dispInfo.CurrentOrientation)
            {
                case DisplayOrientations.Landscape:
                case DisplayOrientations.LandscapeFlipped:
                    // Raw dimensions may not follow the current orientation, so the longer side is
                    // forced to width in landscape and to height in portrait.
                    wXr = new Windows.Foundation.Size(Math.Max(wXr.Width, wXr.Height), Math.Min(wXr.Width, wXr.Height));
                    break;
                case DisplayOrientations.Portrait:
                case DisplayOrientations.PortraitFlipped:
                    wXr = new Windows.Foundation.Size(Math.Min(wXr.Width, wXr.Height), Math.Max(wXr.Width, wXr.Height));
                    break;
                default:
                    break;
            }


            return wXr;
        }


        /// <summary>
        /// Get correct pluralized text for display based on passed count
        /// </summary>
        /// <param name="count">number attribute for view</param>
        /// <returns>string</returns>
        public static string CountText(int count)
        {
            if (count == 1)
                return MessageManager.getMessageCatalogWithDefault("ONE_ROW", MessageCatalogConstants.MSG_CAT_TABLET, "1 row");
            else
                return MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", count.ToString());
        }

        /// <summary>
        /// Enable scrollviewer snap points
        /// Used when changing slides for MyInsights Tiles
        /// </summary>
        /// <param name="dependencyObject"></param>
        public static void EnableScrollViewerSnapPoints(DependencyObject dependencyObject)
        {
            ScrollViewer scrollViewer = GetScrollViewer(dependencyObject);
            if (scrollViewer != null)
            {
                scrollViewer.HorizontalSnapPointsType = SnapPointsType.MandatorySingle;
                scrollViewer.VerticalSnapPointsType = SnapPointsType.MandatorySingle;
            }
        }

        public static void EnableScrollViewerVerticalSnapPoints(DependencyObject dependencyObject)
        {
            ScrollViewer scrollViewer = GetScrollViewer(dependencyObject);
            if (scrollViewer != null)
            {
                scrollViewer.VerticalSnapPointsType = SnapPointsType.MandatorySingle;
            }
        }

        public static void SetScrollViewerVerticalOffset(DependencyObject dependencyObject, double verticalOffset)
        {
            ScrollViewer scrollViewer = GetScrollViewer(dependencyObject);
            if (scrollViewer != null)
            {
                // Passing null for horizontal offset and zoom leaves them unchanged.
                scrollViewer.ChangeView(null, verticalOffset, null);
            }
        }

        public static double GetScrollViewerVerticalOffset(DependencyObject dependencyObject)
        {
            double verticalOffset = 0;
            ScrollViewer scrollViewer = GetScrollViewer(dependencyObject);
            if (scrollViewer != null)
            {
                verticalOffset = scrollViewer.VerticalOffset;
            }
            return verticalOffset;
        }

        public static void EnableScrollViewerHorizontalSnapPoints(DependencyObject dependencyObject)
        {
            ScrollViewer scrollViewer = GetScrollViewer(dependencyObject);
            if (scrollViewer != null)
            {
                scrollViewer.HorizontalSnapPointsType = SnapPointsType.MandatorySingle;
            }
        }

        public static ScrollViewer GetScrollViewer(DependencyObject dependencyObject)
        {
            ScrollViewer scrollViewer = null;
            if (dependencyObject is ScrollViewer)
            {
                scrollViewer = dependencyObject as ScrollViewer;
            }
            else
            {
                // Only the first visual child is searched, and its name scope must contain an
                // element named ScrollViewer; a control with no children makes GetChild throw.
                FrameworkElement child = VisualTreeHelper.GetChild(dependencyObject, 0) as FrameworkElement;
                if (child != null)
                {
                    scrollViewer = child.FindName("ScrollViewer") as ScrollViewer;
                }
            }
            return scrollViewer;
        }

        public static int GetScrollerDataIndex(DependencyObject dependencyObject, int dataCount)
        {
            int dataIndex = 0;
            var scrollViewer = GetScrollViewer(dependencyObject);
            if (scrollViewer != null)
            {
                double offset = scrollViewer.HorizontalOffset;
                // dataCount of 0 gives an infinite segment size, so the offset rounds to index 0.
                double segmentSize = (scrollViewer.ExtentWidth / dataCount);

                // Get the index here
                dataIndex = (int)Math.Round((offset / segmentSize));

                //Reduce the dataIndex by one.
                //This is done to handle the case when the current cache has just
                //initialized and the accounts are not shifted from the right.
                //With this change, we are accounting for the case which we load 
                //the last few account by shifting all of them towards the right.
                //So the dataIndex will me minimum 0 and even then the cache will
                //contains the valid accounts.
                if (dataIndex > 0)
                {
                    dataIndex -= 1;
                }
            }

            return dataIndex;
        }

        /// <summary>
        /// Tell if the button is defined for the layout
        /// </summary>
        /// <param name="oName"></param>
        /// <param name="recType"></param>
        /// <param name="buttonName"></param>
        /// <returns></returns>
        public static bool IsButtonDefinedForLayout(String oName, String recType, string buttonName)
        {
            bool buttonIsDefined = false;

            var pageConfig = DescribePageBuilder.CreatePageConfig(oName, recType);

            var describeLayoutActions = pageConfig.DescribeLayoutActions;
            foreach (var describeLayoutAction in describeLayoutActions)
            {
                // Exact, case-sensitive match; a layout action with a null Name throws here.
                if (describeLayoutAction.Name.Equals(buttonName))
                {
                    buttonIsDefined = true;
                    break;
                }
            }

            return buttonIsDefined;
        }

        internal static double ComputeDistance(Windows.Foundation.Point point1, Windows.Foundation.Point point2)
        {
            return System.Math.Sqrt((point1.X - point2.X) * (point1.X - point2.X) + (point1.Y - point2.Y) * (point1.Y - point2.Y));
        }

        /// <summary>
        /// constructs GUI with data
        /// </summary>
        public static FrameworkElement GetUiGen(FrameworkElement elem, int gridCol, object tagData)
        {
            elem.Tag = tagData;
            Grid.SetColumn(elem, gridCol);
            return elem;
        }
        //overload with no tagdata
        public static FrameworkElement GetUiGen(FrameworkElement elem, int gridCol)
        {
            return GetUiGen(elem, gridCol, null);
        }


        /// <summary>
        /// constructs TextBlock GUI with data
        /// </summary>
        public static TextBlock GetUiTextBlock(string text, int gridCol, object tagData)
        {
            TextBlock tb = GetUiTextBlock(text);
            tb.Tag = tagData;
            Grid.SetColumn(tb, gridCol);
            return tb;
        }
        //overload with no tagdata
        public static TextBlock GetUiTextBlock(string text, int gridCol)
        {
            return GetUiTextBlock(text, gridCol, null);
        }
        //overload with no cols/tag data
        public static TextBlock GetUiTextBlock(string text)
        {
            return new TextBlock
            {
                Margin = new Thickness(15, 0, 0, 0),
                Text = string.IsNullOrEmpty(text) ? "" : text
            };
        }
        /// <summary>
        /// constructs HyperlinkButton GUI with data
        /// </summary>
        public static HyperlinkButton GetUiHyperlinkButton(string text, RoutedEventHandler clickEventHandler, int gridCol, object tagData)
        {
            HyperlinkButton hlb = GetUiHyperlinkButton(text, clickEventHandler);
            hlb.Tag = tagData;
            Grid.SetColumn(hlb, gridCol);
            return hlb;
        }
        //overloaded with no tagdata
        public static HyperlinkButton GetUiHyperlinkButton(string text, RoutedEventHandler clickEventHandler, int gridCol)
        {
            return GetUiHyperlinkButton(text, clickEventHandler, gridCol, null);
        }
        //overloaded with no cols/tag
        public static HyperlinkButton GetUiHyperlinkButton(string text, RoutedEventHandler clickEventHandler)
        {
            HyperlinkButton newLink = new HyperlinkButton();
            newLink.Content = text;
            newLink.Margin = new Thickness(15, 0, 0, 0);
            newLink.VerticalAlignment = VerticalAlignment.Center;
            newLink.Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style;
            // A handler is attached only when there is visible text, so an empty link is never
            // clickable.
            if (clickEventHandler != null && !String.IsNullOrEmpty(text))
            {
                newLink.Click += clickEventHandler;
            }
            return newLink;
        }



        /// <summary>
        /// handles launching a HTML link that is logged in to Salesforce
        /// </summary>
        /// <param name="targetUrl">the URL to take the user to</param>
        /// <param name="sourceControl">the base TortenexView UI element used for error handling</param>
        public async static void GoToSFDC(string targetUrl, UIElement sourceControl)
        {
            // make sure we are logged in, ask for a session ID
            await CommFunc.getLoginSessionId();
            string eSessionId = CommFunc.SfdcSessionId;
            string eSalesforceUrl = CommFunc.SfdcUrl;

            // A null target opens the home page after sign-in.
            if (targetUrl == null)
                targetUrl = "home/home.jsp";

            if (!string.IsNullOrEmpty(eSessionId) && !string.IsNullOrEmpty(eSalesforceUrl))
            {
                // Strips the host so only the path is appended after eSalesforceUrl below.
                targetUrl = targetUrl.Replace(eSalesforceUrl, "");

                // targetURL should be relative (no server info)
                if (targetUrl.StartsWith("/"))
                    targetUrl = targetUrl.Substring(1);

                targetUrl = Uri.EscapeDataString(targetUrl);

                // frontdoor.jsp signs the browser in with the session id and then redirects to
                // retURL.
                string URL = eSalesforceUrl + "/secur/frontdoor.jsp?sid=" + eSessionId + "&retURL=" + eSalesforceUrl + "/" + targetUrl;

                Windows.System.LauncherOptions options = new Windows.System.LauncherOptions();
                options.DesiredRemainingView = Windows.UI.ViewManagement.ViewSizePreference.UseNone;
                // Not awaited; a launch failure is not reported here.
                Windows.System.Launcher.LaunchUriAsync(new Uri(URL), options);
            }
            else if (!String.IsNullOrEmpty(CommFunc.ConnectionErrorMsg))
            {
                // Shown only when there is no session and an error message exists; with neither,
                // nothing happens.
                TortenexFlyout connectionError = new TortenexFlyout();
                connectionError.Placement = PlacementMode.Top;
                var errorMessageBlock = new TextBlock() { Text = CommFunc.ConnectionErrorMsg, Style = Application.Current.Resources["FlyoutTitle"] as Style, Margin = new Thickness(5) };
                connectionError.PlacementTarget = sourceControl as FrameworkElement;
                connectionError.Content = errorMessageBlock;
                connectionError.BorderBrush = Application.Current.Resources["ColorF"] as SolidColorBrush;
                connectionError.IsOpen = true;
            }
        }

        /// <summary>
        /// handles launching a HTML link that is NOT logged in to Salesforce
        /// May also be used to just open a new link
        /// </summary>
        /// <param name="targetUrl">the URL to take the user to</param>
        public async static void GoToWeb(string targetUrl)
        {
            // HtmlEncode followed by HtmlDecode below returns the original string, so the Uri is
            // built from targetUrl as passed; a relative or invalid string throws
            // UriFormatException.
            targetUrl = System.Net.WebUtility.HtmlEncode(targetUrl) ;

            Windows.System.LauncherOptions options = new Windows.System.LauncherOptions();
            options.DesiredRemainingView = Windows.UI.ViewManagement.ViewSizePreference.UseNone;
            Windows.System.Launcher.LaunchUriAsync(new Uri(System.Net.WebUtility.HtmlDecode(targetUrl)), options);
        }

        /// <summary>
        /// Enumerates through the Visual Tree and finds child objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Yields parents before their descendants; a match's own children are still
                // searched.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }


        /// <summary>
        /// Return System Title Bar Height 
        /// </summary>
        public static double GetSystemTitleBarHeight( bool roundUp = true )
        {
            // Default height when the view or its title bar cannot be read.
            double height = 28;
            try
            {
                CoreApplicationViewTitleBar titleBar = CoreApplication.GetCurrentView().TitleBar;

                //Needed to ensure application doesn't crash if the title bar is null. 
                if (titleBar != null)
                {
                    height = titleBar.Height;
                }
            }
            catch (Exception)
            { //do nothing - default above
            }

            // Ceiling avoids fractional pixel offsets at scaled DPI, for example 31.5 becomes 32.
            if (!roundUp) return height;
            return Math.Ceiling(height);
        }


        /// <summary>
        /// Modals should be a 4 to 9ish scale to the window dimensions (we define 3 widths based on our max width 840
        /// but the max width is never really used.  So our width is actually 700 or 380. And heights are some arbitrary
        /// size related to the width uniquness to product to accomidate our canned content.  Use procentages to rebuilt
        /// if we sense a dimension change.
        /// </summary>
        /// <param name="whichModal"></param>
        /// <returns></returns>
        public static Rect SunriseStyleModalDimensions(int whichModal)
        {
            double wwidth = App.Window.Bounds.Width;
            double wheight = App.Window.Bounds.Height;

            // Modal 3 fills the window, with 24 on each side and extra room below the title bar.
            if (whichModal == 3)
            {
                return new Rect
                {
                    X = 24,
                    Y = ViewUtils.GetSystemTitleBarHeight(),
                    Width = wwidth - 48,
                    Height = (wheight - 40) - ViewUtils.GetSystemTitleBarHeight()
                };
            }

            // Base dimensions the fixed modal sizes are designed against, so sizes scale with the
            // window.
            double baseWith = 1024;
            double baseHeight = 768;                        
            double wWidth;
            double wHeight;

            switch (whichModal)
            {
                case 0:
                    wWidth = 380;
                    wHeight = 432;
                    break;
                case 1:
                    wWidth = 700;
                    wHeight = 432;
                    break;
                case 2:
                    wWidth = 840;
                    wHeight = 432;
                    break;
                default:
                    wWidth = 380;
                    wHeight = 432;
                    break;
            }

            // At a 2048 x 1536 window, modal 1 is 1400 x 864, centred at X 324 and Y 336.
            double mWidth = (wwidth * wWidth) / baseWith;           
            double mHeight = (wheight * wHeight) / baseHeight;
            double mX = (wwidth - mWidth) / 2;
            double mY = (wheight - mHeight) / 2;

            return new Rect()
            {
                X = mX,
                Y = mY,
                Width = mWidth,
                Height = mHeight
            };
        }
    }
}
