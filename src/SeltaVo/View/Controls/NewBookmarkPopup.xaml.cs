/*
 * A popup for naming a new bookmark. The constructor fills the title from object metadata, sets
 * the button captions from the message catalog, anchors the popup to the app's XamlRoot and sizes
 * everything to the window. Save and Cancel taps are only passed on as events, so subscribers must
 * read BookmarkName and hide the popup themselves.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// User control for a popup to name and save a new bookmark
    /// </summary>
    public sealed partial class NewBookmarkPopup : UserControl
    {
        /// <summary>
        /// Dependency property for the popup bool.
        /// </summary>
        public static readonly DependencyProperty DisplayPopupProperty =
            DependencyProperty.Register(
                "DisplayPopup",
                typeof(bool),
                typeof(NewBookmarkPopup),
                new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for the bookmark name.
        /// </summary>
        public static readonly DependencyProperty BookmarkNameProperty =
            DependencyProperty.Register(
                "BookmarkName",
                typeof(string),
                typeof(NewBookmarkPopup),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Resolved in a field initializer, so it runs before the constructor body for every
        /// instance, and the service locator must already be set up when the control is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public NewBookmarkPopup()
        {
            this.InitializeComponent();

            // If no metadata comes back, the title keeps whatever text the XAML gives it.
            var onBookmarkObjectMetadata = _metadataProvider.GetDescribeObjectResult("bookmark__v", null);
            if (onBookmarkObjectMetadata != null)
            {
                txtTitle.Text = onBookmarkObjectMetadata.Label;
            }

            btnCancel.Content = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            btnSave.Content = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_SAVE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            
            // A WinUI 3 Popup needs a XamlRoot before it can open, so it is tied to the app's root
            // here.
            popupMain.XamlRoot = App.XamlRoot;
            // The window size is read only once here; PopupMain_OnOpened reads it again each time
            // the popup opens.
            Height = App.Window.Bounds.Height;
            Width = App.Window.Bounds.Width;
        }

        public event EventHandler<EventArgs> SaveButtonClicked;
        public event EventHandler<EventArgs> CancelButtonClicked;

        public bool DisplayPopup
        {
            get { return (bool)this.GetValue(DisplayPopupProperty); }
            set { this.SetValue(DisplayPopupProperty, value);}
        }

        public string BookmarkName
        {
            get { return (string)this.GetValue(BookmarkNameProperty);}
            set { this.SetValue(BookmarkNameProperty, value); }
        }

        #region User Control Events
        
        private void mainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus goes to the input box as the grid loads, so the user can type the
            // name at once.
            txtInput.Focus(FocusState.Keyboard);
        }

        private void btnCancel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // With no subscribers the tap does nothing.
            if (CancelButtonClicked != null)
            {
                CancelButtonClicked(this, new EventArgs());
            }
        }

        private void btnSave_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (SaveButtonClicked != null)
            {
                SaveButtonClicked(this, new EventArgs());
            }
        }

        private void PopupMain_OnOpened(object sender, object e)
        {
            // Each opening re-reads the window bounds, so the modal overlay covers the window even
            // if it was resized after construction.
            popupMain.Width = ModalGrid.Width = App.Window.Bounds.Width;
            popupMain.Height = ModalGrid.Height = App.Window.Bounds.Height;
        }
        #endregion
    }
}
