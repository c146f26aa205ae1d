/*
 * Shows the sync page as a single full-window popup. The page is built once, on first access to
 * Instance, and becomes the Child of SyncPopup. The popup's IsOpen is two-way bound to the view
 * model's PopupOpen. The inner border is sized to the window when the page loads, when the window
 * resizes, and whenever PopupOpen turns true.
 */
#region Usings

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using System;
using System.ComponentModel;
using SeltaVo.ViewModel;
using Windows.System;

#endregion

namespace SeltaVo.View.Controls
{
    public sealed partial class SyncWindow : Page
    {
        public Popup SyncPopup { get; set; }

        /// <summary>
        /// Lazy builds the page on the first read of Instance; in its default thread-safe mode only
        /// one instance is created.
        /// </summary>
        private static Lazy<SyncWindow> _instance = new Lazy<SyncWindow>(() => new SyncWindow());
        public static SyncWindow Instance
        {
            get { return _instance.Value; }
        }

        private SyncWindow()
        {
            InitializeComponent();

            SyncPopup = new Popup
            {
                XamlRoot = App.XamlRoot,
                Child = this,
            };

            var viewModel = VMSyncWindow.Instance;

            VMSyncWindow.Instance.PropertyChanged += Instance_PropertyChanged;
            DataContext = viewModel;
            SyncPopup.DataContext = viewModel;

            // The binding has no Source, so PopupOpen resolves against the popup's DataContext set
            // just above.
            var binding = new Microsoft.UI.Xaml.Data.Binding
            {
                Path = new PropertyPath("PopupOpen"),
                Mode = BindingMode.TwoWay
            };
            SyncPopup.SetBinding(Popup.IsOpenProperty, binding);

            Loaded += SyncWindow_Loaded;
            App.Window.SizeChanged += OnSizeChanged;
            Unloaded += SyncWindow_Unloaded;
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Layout is refreshed only on opening; a change to false leaves the size as it is.
            if (e.PropertyName == "PopupOpen" && VMSyncWindow.Instance.PopupOpen)
                setLayout();
        }

        private void OnSizeChanged(object sender, WindowSizeChangedEventArgs args)
        {
            setLayout();
        }

        public void SyncWindow_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Removing before adding keeps one subscription each, since the constructor subscribed
            // already and Unloaded removes both.
            VMSyncWindow.Instance.PropertyChanged -= Instance_PropertyChanged;
            VMSyncWindow.Instance.PropertyChanged += Instance_PropertyChanged;
            App.Window.SizeChanged -= OnSizeChanged;
            App.Window.SizeChanged += OnSizeChanged;
            setLayout();
        }

        private void setLayout()
        {
            border.Width = App.Window.Bounds.Width;
            border.Height = App.Window.Bounds.Height;
        }

        private void TextBoxKeyUp(object sender, KeyRoutedEventArgs e)
        {
            // The PasswordBox control itself is the command parameter, and Execute runs only when
            // CanExecute returns true.
            if (e.Key.Equals(VirtualKey.Enter) && ButtonOKAuth.Command.CanExecute(PasswordBox))
            {
                ButtonOKAuth.Command.Execute(PasswordBox);
            }
        }

        private void SyncWindow_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (VMSyncWindow.Instance != null)
            {
                VMSyncWindow.Instance.PropertyChanged -= Instance_PropertyChanged;
            }
            App.Window.SizeChanged -= OnSizeChanged;
        }

        private void PasswordBox_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            //Set the password to an empty string everytime when the password box is loaded to make sure that the previous password is not shown.
            PasswordBox.Password = string.Empty;
        }
    }
}
