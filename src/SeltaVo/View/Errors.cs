/*
 * Shows a list of errors from a view model, with column header buttons that sort the list and show
 * an arrow for the sort direction. The constructor creates the view model, makes it the data
 * context and binds its error collection to the list. Each header click either flips the direction
 * or resets it, redraws the arrows, then puts the view model's sorted result in the list. Arriving
 * on the page clears the arrows, reloads the header labels from the message catalog and opens the
 * bottom app bar. While the page is loaded, closing that bar reopens it.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using CommonServiceLocator;
using Windows.Storage.Streams;
using SeltaVo.Settings;
using CommunityToolkit.WinUI.Helpers;
using SeltaVo.View.Controls;
using System.Net.Mail;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Windowing;
using Tortenex.CrmDesktop.ValroNor;
using WinRT;

namespace SeltaVo.View
{
    public sealed partial class Errors : Page, IModalPage
    {
        /// <summary>
        /// The view model is created in the constructor, so the title label can be read whenever
        /// the page exists.
        /// </summary>
        public string GetTitle(object parameter)
        {
            return _vmErrors.TitleLabel;
        }

        SeltaVo.Service.INavigationService _navigationService;

        SeltaVo.ViewModel.VMErrors _vmErrors;

        /// <summary>
        /// Name of the last clicked header button, empty until the first click; comparing against
        /// it decides whether a click flips or resets the direction.
        /// </summary>
        private String _columnSelected = "";
        /// <summary>
        /// Starts false, but the first click on any column sets it to true, so a new column always
        /// starts ascending.
        /// </summary>
        private bool _isAscend;

        public Errors()
        {
            // data context
            this.DataContext = _vmErrors = new SeltaVo.ViewModel.VMErrors();

            // Named XAML elements such as errorListView are only assigned inside
            // InitializeComponent, so the binding below must come after this call.
            this.InitializeComponent();
            _navigationService = ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();

            // bind the data to UI
            errorListView.ItemsSource = _vmErrors.Errors;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Only the arrows are cleared; the selected column, the direction and the sorted
            // source are kept, so clicking the same header after returning flips the old
            // direction.
            clearSortIndicator();
            fetchMessages();
            OpenBottomAppBar();
        }

        private void columnClicked(object sender, RoutedEventArgs e)
        {
            // Example: clicking idBtn twice sorts ascending with ▲ and then descending with ▼, and
            // clicking typeBtn next resets to ascending on that column.
            bool sameColumn = ((Button)sender).Name.Equals(_columnSelected);

            // save the column selected
            _columnSelected = ((Button)sender).Name;

            // check ascending/descending
            if (sameColumn)
            {
                _isAscend = !_isAscend;
            }
            else
            {
                _isAscend = true;
            }
            // Arrows are updated before sorting, so they reflect the new state even if the name
            // matches no case below.
            updateBtnContent();

            // sort
            switch (((Button)sender).Name)
            {
                case "objectBtn":
                    errorListView.ItemsSource = _vmErrors.sort(SeltaVo.ViewModel.VMErrors.ErrorColumn.OBJECT, _isAscend);
                    break;
                case "idBtn":
                    errorListView.ItemsSource = _vmErrors.sort(SeltaVo.ViewModel.VMErrors.ErrorColumn.ID, _isAscend);
                    break;
                case "typeBtn":
                    errorListView.ItemsSource = _vmErrors.sort(SeltaVo.ViewModel.VMErrors.ErrorColumn.TYPE, _isAscend);
                    break;
                case "operationBtn":
                    errorListView.ItemsSource = _vmErrors.sort(SeltaVo.ViewModel.VMErrors.ErrorColumn.OPERATION, _isAscend);
                    break;
                case "errorBtn":
                    errorListView.ItemsSource = _vmErrors.sort(SeltaVo.ViewModel.VMErrors.ErrorColumn.ERROR, _isAscend);
                    break;
            }
        }

        private void updateBtnContent()
        {
            // set the sort arrow
            String content = _isAscend ? "▲ " : "▼ ";

            // clear all the sort indicator
            clearSortIndicator();


            // All arrows were just cleared, so at most one header shows an arrow; an empty or
            // unknown column name leaves them all blank.
            switch (_columnSelected)
            {
                case "objectBtn":
                    objectBtnSorter.Text = content;
                    break;
                case "idBtn":
                    idBtnSorter.Text = content;
                    break;
                case "typeBtn":
                    typeBtnSorter.Text = content;
                    break;
                case "operationBtn":
                    operationBtnSorter.Text = content;
                    break;
                case "errorBtn":
                    errorBtnSorter.Text = content;
                    break;
            }
        }

        private void clearSortIndicator()
        {
            objectBtnSorter.Text = "";
            idBtnSorter.Text = "";
            typeBtnSorter.Text = "";
            operationBtnSorter.Text = "";
            errorBtnSorter.Text = "";
        }

        private void fetchMessages()
        {
            // The labels are fetched on every navigation, not once in the constructor, so each
            // visit reads the catalog again.
            objectBtnText.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_OBJECT, MessageCatalogConstants.MSG_CAT_TABLET, "Object");
            idBtnText.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ID, MessageCatalogConstants.MSG_CAT_TABLET, "id");
            typeBtnText.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_TYPE, MessageCatalogConstants.MSG_CAT_COMMON, "Type");
            operationBtnText.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_OPERATION, MessageCatalogConstants.MSG_CAT_TABLET, "Operation");
            errorBtnText.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Error");
        }

        // ================    automatically expand the bottom bar    ================
        private void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {
            if (BottomAppBar != null)
            {
                // The handler is attached on Loaded and removed on Unloaded, so it is active only
                // while the page is in the tree and is not added twice when the page is loaded
                // again.
                BottomAppBar.Closing += BottomAppBar_Closing;
            }
        }

        private void pageRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            if (BottomAppBar != null)
            {
                BottomAppBar.Closing -= BottomAppBar_Closing;
            }
        }

        /**
         * Expand the bottom app bar when the user attempts to close it.
         */
        private void BottomAppBar_Closing(object sender, object e)
        {

            // Reopening from inside the Closing handler is what keeps the bar expanded.
            OpenBottomAppBar();
        }
        private void OpenBottomAppBar()
        {
            if (BottomAppBar != null)
            {

                // IsSticky stops the bar from closing by light dismiss, and IsOpen shows it;
                // without a bottom bar nothing happens.
                this.BottomAppBar.IsOpen = true;
                this.BottomAppBar.IsSticky = true;
            }
        }

    }
}
