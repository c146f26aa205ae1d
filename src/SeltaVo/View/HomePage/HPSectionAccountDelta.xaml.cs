/*
 * Home-page widget that lists account deltas, which are accounts added to or dropped from the
 * user's set. It builds the list columns, renders each row with an icon and text cells, and
 * handles taps on rows. `InitList` sets up the header columns and the row generator.
 * `ListItemContentGenerator` must add cells in the same column order as the headers. A tap on a
 * row looks up the account's newest delta. If that delta is an add, the widget saves its scroll
 * position and sort through `AddNavigationParameter`, then navigates to the account. If it is a
 * drop, a removal popup is shown instead. `RestoreSettings` and `myList_Loaded` put back the saved
 * sort and scroll position when the user returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPSectionAccountDelta : UserControl, IHomePageWidget
    {
        private readonly IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();

        public HPSectionAccountDelta()
        {
            // `_hpData` must exist before `InitList` runs, because its labels and Enable flags
            // decide which columns are created; the back-reference lets the data object reach this
            // widget.
            _hpData = new HPDataAccountDelta();
            _hpData.HomePageWidget = this;
            _hpTile = new HPZoomTileAccountDelta();
            
            // `InitializeComponent` creates `myList`, so it has to run before `InitList` touches
            // `myList.MainData`.
            this.InitializeComponent();

            InitList();

        }

        private SeltaVo.ViewModel.HomePage.HPDataAccountDelta _hpData;

        private HPZoomTileAccountDelta _hpTile;

	    private Microsoft.UI.Xaml.Controls.AppBar _bottomAppBar;

        /// <summary>
        /// One flyout instance is reused for every dropped-account popup; its content is replaced
        /// on each tap.
        /// </summary>
        private Flyout myFlyout = SeltaVo.View.Utility.ViewUtils.GetTortenexFlyout();
        /// <summary>
        /// Applies a scroll position saved by `RestoreSettings` once the list has loaded. It then
        /// resets the value to 0 so that a later reload does not jump back to the same position.
        /// </summary>
        private void myList_Loaded(object sender, RoutedEventArgs e)
        {
            if (myList.MainData.LastVerticalScrollPosition > 0)
            {
                this.myList.VerticalScrollPosition = myList.MainData.LastVerticalScrollPosition;
                this.myList.MainData.LastVerticalScrollPosition = 0;
            }
        }

        private void InitList()
        {

            myList.MainData.LabelEmptyData = _hpData.LabelNone;
            // The first column has no header text and a fixed width of 50; it holds the add/drop
            // icon drawn in column 0 by `ListItemContentGenerator`.
            myList.MainData.DataHeader.Add(new GenListView.LvHeaderColumn(null, GenListView.LvColumnHeaderType.Text, typeof(MAccountDelta), "", "isadd__v", new GridLength(50)));

            myList.MainData.DataHeader.Add(new GenListView.LvHeaderColumn(null, GenListView.LvColumnHeaderType.Text, typeof(MAccountDelta), _hpData.LabelColAccount, "name__v", new GridLength(1, GridUnitType.Star)));
            // Optional columns are added only when enabled, so the column count ranges from 4
            // (neither option) to 6 (both), and row cells must follow the same flags.
            if (_hpData.EnableParentAccount)
            {
                myList.MainData.DataHeader.Add(new GenListView.LvHeaderColumn(null, GenListView.LvColumnHeaderType.Text, typeof(MAccountDelta), _hpData.LabelColParentAccount, "parent_account__v", new GridLength(1, GridUnitType.Star)));
            }
            if (_hpData.EnableAccountIdentifier)
            {
                myList.MainData.DataHeader.Add(new GenListView.LvHeaderColumn(null, GenListView.LvColumnHeaderType.Text, typeof(MAccountDelta), _hpData.LabelColAccountIdentifier, "account_identifier__v", new GridLength(1, GridUnitType.Star)));
            }

            myList.MainData.DataHeader.Add(new GenListView.LvHeaderColumn(null, GenListView.LvColumnHeaderType.Text, typeof(MAccountDelta), _hpData.LabelColType, "object_type__v", new GridLength(1, GridUnitType.Star)));
            myList.MainData.DataHeader.Add(new GenListView.LvHeaderColumn(null, GenListView.LvColumnHeaderType.Text, typeof(MAccountDelta), _hpData.LabelColDateChanged, "modifieddate__v", new GridLength(1, GridUnitType.Star)));

            // The date column is always added last, so Count() - 1 points at it. For example, with
            // both options on it is index 5, with neither it is index 3. Passing false sorts
            // newest first.
            myList.MainData.SetPrimarySort(myList.MainData.DataHeader.Count() - 1, false);
            myList.MainData.SetSecondarySort(myList.MainData.DataHeader.Count() - 1, false);

            myList.MainData.ConverterListItem = new GenListView.ListItemContentGenerator(ListItemContentGenerator);
        }

        /// <summary>
        /// Reapplies the sort and scroll position that `AddNavigationParameter` stored under the
        /// same keys; a null map, or missing keys, leaves the defaults from `InitList` in place.
        /// Only the primary sort is restored from the saved list data.
        /// </summary>
        public void RestoreSettings(Dictionary<string, object> mapParam)
        {
            if (mapParam == null)
            {
                return;
            }

            object val = null;
            if (mapParam.TryGetValue("LvMainData", out val))
            {
                if (val is GenListView.LvMainData mainData)
                {
                    myList.MainData.SetPrimarySort(mainData.SortColumnPrimary, mainData.SortPrimaryAscend);
                }
            }

            if (mapParam.TryGetValue("VerticalScrollPosition", out val))
            {
                // The value is stored as a double by `AddNavigationParameter`, and only when it is
                // above 0; it is applied later in `myList_Loaded`.
                this.myList.MainData.LastVerticalScrollPosition = (double)val;
            }
        }

        private string GetPreparedString(string str)
        {
            if (str == null)
                return "";

            return str;
        }

        /// <summary>
        /// Builds one row grid for the list. Cells are added in header order with an increasing
        /// column index: column 0 is the icon, then name, the optional parent account and
        /// identifier, then type label and date. If the row is not an `MAccountDelta`, or the
        /// DataContext is not an `HPDataAccountDelta`, an empty grid with only the tap handler is
        /// returned.
        /// </summary>
        public Grid ListItemContentGenerator(object rowData, GenListView.LvMainData mainData)
        {
            Grid grid = mainData.GetGrid();
            // Each row grid gets its own tap handler, which reads the row back from the grid's
            // DataContext.
            grid.Tapped += HyperlinkButton_Click;
            grid.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
            MAccountDelta maccountDelta = rowData as MAccountDelta;
            HPDataAccountDelta hpInst = this.DataContext as HPDataAccountDelta;
            // The last sync time is read once per row. If it cannot be converted, the current time
            // is used, so any dated row modified before now counts as stale.
            DateTime? nullable = LocalizationUtils.convertDBStringToLocalDateTime(_metadataDbService.GetLastSyncTimestamp());
            if (!nullable.HasValue)
                nullable = new DateTime?(DateTime.Now);
            if (maccountDelta != null && hpInst != null)
            {
                ObjectType objectType = null;
                hpInst.mapAccountRecordTypes.TryGetValue(maccountDelta.object_type__v, out objectType);
                int gridCol = 0;
                // The icon is drawn only when the record type is known; the index still starts at
                // 1 below, so column 0 stays reserved either way.
                if (objectType != null)
                {
                    Uri uri = MAccount.GetAccountIconUri(maccountDelta.object_type__v, false);
                    // A row is stale when it changed before the last sync. For example, modified
                    // at 09:00 with a sync at 10:00 gives isStale true, and the icon is faded to
                    // 0.4 opacity.
                    bool isStale = maccountDelta.modifieddate__v.HasValue && nullable.HasValue && maccountDelta.modifieddate__v.GetValueOrDefault() < nullable.GetValueOrDefault();
                    Grid icon = this.GetIcon(uri, maccountDelta.isadd__v, isStale);
                    Grid element = ViewUtils.GetUiGen(icon, gridCol, mainData) as Grid;
                    element.Margin = new Thickness(16.0, 0.0, 0.0, 0.0);
                    element.VerticalAlignment = VerticalAlignment.Center;
                    grid.Children.Add(element);
                }
                int num = gridCol + 1;
                if (!string.IsNullOrEmpty(maccountDelta.name__v))
                    grid.Children.Add(this.GetTextBlock(maccountDelta.name__v, num++, mainData));
                if (_hpData.EnableParentAccount)
                    grid.Children.Add(this.GetTextBlock(maccountDelta.parent_account__v, num++, mainData));
                if (_hpData.EnableAccountIdentifier)
                    grid.Children.Add(this.GetTextBlock(maccountDelta.account_identifier__v, num++, mainData));
                // An unknown record type still gets an empty type cell, which keeps the date in
                // its own column.
                string label = objectType == null ? "" : objectType.Label;
                grid.Children.Add(this.GetTextBlock(label, num++, mainData));
                // A missing modifieddate__v leaves the date cell empty.
                nullable = maccountDelta.modifieddate__v;
                DateTime date = nullable.GetValueOrDefault();
                string str = LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern;
                string dateString = LocalizationUtils.DateToString(date, str);
                // The value is read again so that the time string and the HasValue check both use
                // the row's date rather than the sync fallback.
                nullable = maccountDelta.modifieddate__v;
                DateTime dt = nullable.GetValueOrDefault();
                string shortTimePattern = LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern;
                string str1 = LocalizationUtils.DateToString(dt, shortTimePattern);
                string text = nullable.HasValue ? dateString + " " + str1 : "";
                grid.Children.Add(this.GetTextBlock(text, num++, mainData));
            }
            return grid;
        }

        /// <summary>
        /// Wraps the shared text-block helper and applies the widget's text style, black foreground
        /// and vertical centring to every text cell.
        /// </summary>
        private TextBlock GetTextBlock(string text, int gridCol, object tagData)
        {
            TextBlock uiTextBlock = SeltaVo.View.Utility.ViewUtils.GetUiTextBlock(text, gridCol, tagData);
            uiTextBlock.Style = Application.Current.Resources["SFProTextRegular14"] as Style;
            uiTextBlock.Foreground = Application.Current.Resources["TextBlack"] as SolidColorBrush;
            uiTextBlock.VerticalAlignment = VerticalAlignment.Center;
            return uiTextBlock;
        }

        /// <summary>
        /// Common 40 by 40 container, left-aligned and vertically centred, used by every icon
        /// builder.
        /// </summary>
        private Grid GetIconGrid()
        {
            return new Grid()
            {
                Width = 40.0,
                Height = 40.0,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Picks an add or drop bitmap and layers it over a coloured glyph. The glyph is silver
        /// when stale, otherwise green for add and red for drop. If the bitmap cannot be created,
        /// the grid is returned empty.
        /// </summary>
        private Grid GetBusinessIcon(bool isAdd, bool isStale)
        {
            Grid grid = this.GetIconGrid();
            BitmapImage image = null;
            Uri uriSource;
            if (isAdd)
            {
                uriSource = new Uri("ms-appx:///CRMDesktopResources/Assets/icon_bus_account_add.scale-100.png");
            }
            else
            {
                uriSource = new Uri("ms-appx:///CRMDesktopResources/Assets/icon_bus_account_drop.scale-100.png");
            }
            try
            {
                image = new BitmapImage(uriSource);
            }
            catch
            {
                // not handled here
            }

            if (image != null)
            {
                TextBlock background = new TextBlock();
                background.FontFamily = new FontFamily("Segoe UI Symbol");
                background.FontSize = 28.667;
                background.Foreground = isStale ? ColorUtils.ColorSilver : (isAdd ? ColorUtils.ColorGreen : ColorUtils.ColorRed);
                background.Text = "\ue0d4";
                Image image1 = new Image();
                image1.Source = image;
                image1.Stretch = Stretch.None;
                grid.Children.Add(background);
                grid.Children.Add(image1);
            }
            return grid;
        }

        /// <summary>
        /// Same coloured background glyph as the business icon, with a smaller white glyph on top
        /// that depends on `isAdd`.
        /// </summary>
        private Grid GetPersonIcon(bool isAdd, bool isStale)
        {
            Grid grid = this.GetIconGrid();
            TextBlock background = new TextBlock();
            background.FontFamily = new FontFamily("Segoe UI Symbol");
            background.FontSize = 28.667;
            background.Foreground = isStale ? ColorUtils.ColorSilver : (isAdd ? ColorUtils.ColorGreen : ColorUtils.ColorRed);
            background.Text = "\ue0d4";
            TextBlock textBlock = new TextBlock();
            textBlock.FontFamily = new FontFamily("Segoe UI Symbol");
            textBlock.FontSize = 14.667;
            textBlock.Foreground = ColorUtils.ColorWhite;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = new Thickness(0.0, 3.0, 0.0, 0.0);
            textBlock.Text = !isAdd ? "\ue1e0" : "\ue1e2";
            grid.Children.Add(background);
            grid.Children.Add(textBlock);
            return grid;
        }

        /// <summary>
        /// Layers a 32 by 32 record-type SVG, centred, with a 16 by 16 plus or minus badge at the
        /// bottom right. If the type SVG cannot be created, an empty 40 by 40 grid is returned.
        /// </summary>
        private Grid GetIcon(Uri uri, bool isAdd, bool isStale)
        {
            Grid grid = this.GetIconGrid();
            SvgImageSource svgImageSource = null;
            try
            {
                svgImageSource = new SvgImageSource(uri);
            }
            catch
            {
                // not handled here
            }
            if (svgImageSource != null)
            {
                RelativePanel relativePanel = new RelativePanel();
                Image image1 = new Image();
                image1.Source = svgImageSource;
                image1.Width = 32.0;
                image1.Height = 32.0;
                if (isStale)
                {
                    image1.Opacity = 0.4;
                }

                relativePanel.Children.Add(image1);
                SvgImageSource svgImageSource2 =  null;
                if (isAdd)
                {
                   svgImageSource2 = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-add-plus.svg"));
                }
                else
                {
                    svgImageSource2 = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-drop-minus.svg"));

                }

                Image image2 = new Image();
                image2.Source = svgImageSource2;
                image2.Width = 16.0;
                image2.Height = 16.0;
                relativePanel.Children.Add(image2);
                RelativePanel.SetAlignBottomWithPanel(image2, true);
                RelativePanel.SetAlignRightWithPanel(image2, true);
                RelativePanel.SetAlignVerticalCenterWithPanel(image1, true);
                RelativePanel.SetAlignHorizontalCenterWithPanel(image1, true);
                grid.Children.Add(relativePanel);
            }
            return grid;
        }

        /// <summary>
        /// Handles taps on row grids. The decision uses the newest delta for the same account in
        /// `ListData`, not only the tapped row. For example, if the tapped row is a drop but a
        /// later add exists, the user is taken to the account. If no match is found, the tapped
        /// row's own `isadd__v` decides.
        /// </summary>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            Grid gridSender = sender as Grid;
            if (gridSender != null)
            {
                MAccountDelta row = gridSender.DataContext as MAccountDelta;
                if (row != null)
                {
                    _hpData.CurrentRow = row;
                    // Clears the shared flyout first, so it never shows a previous row's popup.
                    this.myFlyout.Content = null;
                    bool flag = row.isadd__v;
                    // Sorting by modifieddate__v descending puts the newest entry first; rows with
                    // no date sort after dated ones.
                    MAccountDelta maccountDelta = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.OfType<MAccountDelta>(this._hpData.ListData), (t => t.modifieddate__v)), (t => t.account__v == row.account__v));
                    if (maccountDelta != null)
                        flag = maccountDelta.isadd__v;
                    if (flag)
                    {
                        INavigationService service = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
                        // Scroll and sort state are saved before navigating so that
                        // `RestoreSettings` can restore them on return.
                        this.AddNavigationParameter(service);
                        VMBase parameter = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(row.account__v, "account__v", null, eObjectState.Default, null);
                        service.Navigate("account__v", parameter);
                    }
                    else
                    {
                        this.myFlyout.Content = new PopupAccountDeltaRemoved(this.RelatedVM);
                        FlyoutBase.SetAttachedFlyout(gridSender, this.myFlyout);
                        FlyoutBase.ShowAttachedFlyout(gridSender);
                    }
                }
            }
        }

        public string Identifier => this.GetType().Name;

        public IHomePageVM RelatedVM => _hpData;

        public UserControl TileUI => _hpTile;

        public UserControl SectionUI => this;

        /// <summary>
        /// Stores the current list state under the key "HPSectionAccountDelta". The scroll offset
        /// is added only when positive, and the whole list data object is stored for its sort
        /// settings. A null service does nothing.
        /// </summary>
        public void AddNavigationParameter(INavigationService service)
        {
            if (service == null)
            {
                return;
            }
            Dictionary<string, object> mapParam = new Dictionary<string, object>();
            double verticalScrollPosition = this.myList.VerticalScrollPosition;
            if (verticalScrollPosition > 0.0)
                mapParam.Add("VerticalScrollPosition", verticalScrollPosition);
            mapParam.Add("LvMainData", this.myList.MainData);
            service.AddParameter("HPSectionAccountDelta", mapParam);
        }

        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
        {
          get => this._bottomAppBar;
          set => this._bottomAppBar = value;
        }
    }
}
