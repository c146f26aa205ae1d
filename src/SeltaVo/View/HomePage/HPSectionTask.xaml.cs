/*
 * Lists tasks as a home page section. The constructor builds its HPDataTask view model and zoom
 * tile, then sets up a four-column list whose rows are drawn by ListItemContentGenerator. Each row
 * grid and each name hyperlink send their taps to HyperlinkButton_Click. That handler maps the
 * tapped column back to its header field and navigates to the task, the contact's account or the
 * related record. Before each navigation, AddNavigationParameter records this section's identifier
 * and the section itself as navigation parameters.
 */
using CommonServiceLocator;
using System;
using SeltaVo.Metadata;
using SeltaVo.Service;
using static SeltaVo.View.Controls.GenListView;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPSectionTask : IHomePageWidget
    {
        /// <summary>
        /// This view model's HomePageWidget points back at this instance, and
        /// AddNavigationParameter reads the section identifier through it.
        /// </summary>
        private HPDataTask _hpData;
        private HPZoomTileTask _hpTile;

        public HPSectionTask()
        {
            _hpData = new HPDataTask();
            _hpData.HomePageWidget = this;

            _hpTile = new HPZoomTileTask();
            InitializeComponent();
            // InitList must run after InitializeComponent because it configures myList, which only
            // exists once the XAML has loaded.
            InitList();
        }

        private void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
        }

        private void InitList()
        {
            myList.MainData.LabelEmptyData = _hpData.LabelNone;

            // Columns are added in index order 0 to 3 (due date, subject, name, related to).
            // ListItemContentGenerator places cells by these indexes and HyperlinkButton_Click
            // looks headers up by them, so reordering these calls breaks both. The date column is
            // fixed at 120 pixels and the other three share the remaining width equally.
            myList.MainData.DataHeader.Add(new LvHeaderColumn(null, LvColumnHeaderType.Text, typeof(Model.MTask),
                VMHomePage.Label_HOME_TASKS_COL_DUEDATE, "ActivityDate", new Microsoft.UI.Xaml.GridLength(120, Microsoft.UI.Xaml.GridUnitType.Pixel)));
            myList.MainData.DataHeader.Add(new LvHeaderColumn(null, LvColumnHeaderType.Text, typeof(Model.MTask),
                VMHomePage.Label_HOME_TASKS_COL_SUBJECT, "Subject", new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star)));
            myList.MainData.DataHeader.Add(new LvHeaderColumn(null, LvColumnHeaderType.Text, typeof(Model.MTask),
                VMHomePage.Label_HOME_TASKS_COL_NAME, "WhoName", new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star)));
            myList.MainData.DataHeader.Add(new LvHeaderColumn(null, LvColumnHeaderType.Text, typeof(Model.MTask),
                VMHomePage.Label_HOME_TASKS_COL_RELATEDTO, "WhatName", new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star)));
            // Both the primary and the secondary sort use column 0, the due date.
            myList.MainData.SetPrimarySort(0, true);
            myList.MainData.SetSecondarySort(0, true);

            // ListItemContentGenerator builds every row's content in place of a default template.
            myList.MainData.ConverterListItem = ListItemContentGenerator;
        }

        /// <summary>
        /// Returns an empty string for null and the input unchanged otherwise.
        /// </summary>
        private string GetPreparedString(string str)
        {
            if (str == null)
            {
                return "";
            }
            return str;
        }

        /// <summary>
        /// Builds one row from a grid supplied by mainData: column 0 is always added, and columns 1
        /// to 3 depend on which task fields are filled. If rowData is not an MTask, the grid comes
        /// back with no children but is still wired for taps.
        /// </summary>
        public Microsoft.UI.Xaml.Controls.Grid ListItemContentGenerator(Object rowData, LvMainData mainData)
        {
            Microsoft.UI.Xaml.Controls.Grid aGrid = mainData.GetGrid();
            aGrid.Margin = new Microsoft.UI.Xaml.Thickness(0, 10, 0, 0);
            // A transparent brush, unlike a missing background, keeps the empty parts of the row
            // hit-testable, so Tapped fires anywhere on the row.
            aGrid.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            // A row tap arrives with the grid as sender, which HyperlinkButton_Click treats as
            // opening the task itself.
            aGrid.Tapped += HyperlinkButton_Click;
            Model.MTask aModel = rowData as Model.MTask;
            if (aModel != null)
            {
                Microsoft.UI.Xaml.Controls.TextBlock aTb;
                // The date cell is added even when there is no date (as blank text), so column 0
                // exists on every row. The "d" format renders a short date.
                if (aModel.ActivityDate.HasValue)
                {
                    aTb = GetTextBlock(
                        Localization.LocalizationUtils.DateToString(aModel.ActivityDate.Value, "d"),
                        0, mainData);               
                }
                else
                {
                    aTb = GetTextBlock("", 0, mainData);
                }
                // For overdue tasks only the date text is recoloured red.
                if (aModel.IsStatusOverDue)
                    aTb.Foreground = Microsoft.UI.Xaml.Application.Current.Resources["Red"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                aGrid.Children.Add(aTb);

                // The subject is plain text, not a link, and an empty subject leaves column 1
                // empty.
                if (!String.IsNullOrEmpty(aModel.Subject))
                {
                    aGrid.Children.Add(GetTextBlock(aModel.Subject, 1, mainData));
                }
                if (!String.IsNullOrEmpty(aModel.WhoName))
                {
                    aGrid.Children.Add(
                            ViewUtils.GetUiHyperlinkButton(
                           aModel.WhoName, HyperlinkButton_Click,
                           2, mainData));
                }
                // Column 3 becomes a link only when both WhatId and WhatName are present. A
                // missing id or a missing name shows the italic grey not-available label instead.
                if (!String.IsNullOrEmpty(aModel.WhatId))
                {
                    if (!String.IsNullOrEmpty(aModel.WhatName))
                    {
                        aGrid.Children.Add(
                            ViewUtils.GetUiHyperlinkButton(
                           aModel.WhatName, HyperlinkButton_Click,
                           3, mainData));
                    }

                    else
                    {
                        aTb = GetTextBlock(VMHomePage.Label_HOME_TASKS_NOT_AVAILABLE, 3, mainData);
                        aTb.FontStyle = Windows.UI.Text.FontStyle.Italic;
                        aTb.Foreground = Microsoft.UI.Xaml.Application.Current.Resources["LightestTextGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                        aGrid.Children.Add(aTb);
                    }
                    
                }
                else
                {
                    aTb = GetTextBlock(VMHomePage.Label_HOME_TASKS_NOT_AVAILABLE, 3, mainData);
                    aTb.FontStyle = Windows.UI.Text.FontStyle.Italic;
                    aTb.Foreground = Microsoft.UI.Xaml.Application.Current.Resources["LightestTextGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                    aGrid.Children.Add(aTb);
                }
            }

            return aGrid;
        }

        /// <summary>
        /// Applies the section's text style, black colour and vertical centring on top of
        /// ViewUtils.GetUiTextBlock. Callers that need another colour override Foreground
        /// afterwards.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.TextBlock GetTextBlock(String text, int gridCol, Object tagData)
        {
            Microsoft.UI.Xaml.Controls.TextBlock aTb = ViewUtils.GetUiTextBlock(text, gridCol, tagData);
            aTb.Style = Microsoft.UI.Xaml.Application.Current.Resources["SFProTextRegular14"] as Microsoft.UI.Xaml.Style;
            aTb.Foreground = Microsoft.UI.Xaml.Application.Current.Resources["TextBlack"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
            aTb.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center;
            return aTb;
        }

        /// <summary>
        /// For a hyperlink, its grid column selects the header, and that header's Field picks the
        /// target. For example, a click in column 2 finds DataHeader[2].Field "WhoName" and opens
        /// the account__v view for ContactAccountId. For a grid sender with an MTask DataContext,
        /// the task itself opens.
        /// </summary>
        private void HyperlinkButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Microsoft.UI.Xaml.Controls.HyperlinkButton aBtn = sender as Microsoft.UI.Xaml.Controls.HyperlinkButton;
            if (aBtn != null)
            {
                Int32 aCol = Microsoft.UI.Xaml.Controls.Grid.GetColumn(aBtn);
                LvMainData aLvMainData = aBtn.Tag as LvMainData;
                Model.MTask aRow = aBtn.DataContext as Model.MTask;
                // Nothing happens unless the button's Tag is the list data and its DataContext is
                // a task.
                if (aLvMainData != null && aRow != null)
                {
                    LvHeaderColumn aCl = aLvMainData.DataHeader[aCol];
                    INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                    if (aCl.Field.Equals("Subject"))
                    {
                        AddNavigationParameter(navigationService);
                        ViewModel.VMBase aOp = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(aRow.id, "Task", aRow.object_type__v, eObjectState.Normal, null);
                        navigationService.Navigate("Task", aOp);
                    }
                    else if (aCl.Field.Equals("WhoName"))
                    {
                        AddNavigationParameter(navigationService);
                        ViewModel.VMBase aOp = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(aRow.ContactAccountId, "account__v", null, eObjectState.Normal, null);
                        navigationService.Navigate("account__v", aOp);
                    }
                    else if (aCl.Field.Equals("WhatName"))
                    {
                        AddNavigationParameter(navigationService);
                        // Both the view name and the object type come from the task's
                        // RelatedObject, so the related record may be of any type.
                        ViewModel.VMBase aOp = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(aRow.WhatId, aRow.RelatedObject, null, eObjectState.Normal, null);
                        navigationService.Navigate(aRow.RelatedObject, aOp);
                    }
                }
            }
            else
            {
                Microsoft.UI.Xaml.Controls.Grid aGrid = sender as Microsoft.UI.Xaml.Controls.Grid;
                if (aGrid != null)
                {
                    Model.MTask aRow = aGrid.DataContext as Model.MTask;
                    if (aRow != null)
                    {

                        INavigationService service = ServiceLocator.Current.GetInstance<INavigationService>();
                        AddNavigationParameter(service);
                        ViewModel.VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(aRow.id, "Task", aRow.object_type__v, eObjectState.Normal, null);
                        service.Navigate("Task", vm);
                    }
                }
            }
        }

        #region IHomePageWidget Members

        public String Identifier => GetType().Name;
        public IHomePageVM RelatedVM => _hpData;
        public Microsoft.UI.Xaml.Controls.UserControl TileUI => _hpTile;
        public Microsoft.UI.Xaml.Controls.UserControl SectionUI => this;
        /// <summary>
        /// Runs before every navigation in this class. It stores the section identifier under
        /// NavigateToHomePageSection and this instance under "Test"; a null service adds nothing.
        /// </summary>
        public void AddNavigationParameter(INavigationService service)
        {
            if (service != null)
            {
                // The identifier is read through _hpData.HomePageWidget, which the constructor set
                // to this, so it equals this class's type name.
                service.AddParameter(HomePageUtils.NavigateToHomePageSection, _hpData.HomePageWidget.Identifier);
                service.AddParameter("Test", this);
            }
        }
        private Microsoft.UI.Xaml.Controls.AppBar _bottomAppBar;
        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
        {
            get => _bottomAppBar;
            set => _bottomAppBar = value;
        }

        #endregion
    }
}
