namespace Tortenex.CrmDesktop.Views.Controls
{
    using System;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.Reactive.Linq;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using ReactiveUI;
    using WinRT;
    /// <summary>
    /// MessageTemplatesControl
    /// </summary>
    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
    public partial class MessageTemplatesControl : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        private global::Tortenex.CrmDesktop.ViewModels.Interfaces.IMessageTemplatesControlVM _mtDC;
        private IDisposable _isNoMessagesForDefaultLanguageChanged;
        private IDisposable _isClosedDisposable;

        /// <summary>
        /// MessageTemplatesControl
        /// </summary>
        public MessageTemplatesControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// UserControl_Loaded
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LanguageSelector.Flyout.Opening += LanguagesFlyout_Opening;

        }

        /// <summary>
        /// UserControl_Unloaded
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LanguageSelector.Flyout.Opening -= LanguagesFlyout_Opening;

            this.Loaded -= UserControl_Loaded;
            this.Unloaded -= UserControl_Unloaded;

            _isNoMessagesForDefaultLanguageChanged?.Dispose();
            _isNoMessagesForDefaultLanguageChanged = null;
            _isClosedDisposable?.Dispose();
            _isClosedDisposable = null;

        }

        /// <summary>
        /// LanguagesFlyout_Opening
        /// </summary>
        private void LanguagesFlyout_Opening(object sender, object e)
        {
            var flyout = (MenuFlyout)sender;
            if (flyout != null && _mtDC != null)
            {
                flyout.Items.Clear();
                foreach (var LangInfoDC in _mtDC.Languages)
                {
                    flyout.Items.Add(CreateMenuFlyoutItem(LangInfoDC));
                }
            }
        }

        /// <summary>
        /// CreateMenuFlyoutItem
        /// </summary>
        private MenuFlyoutItem CreateMenuFlyoutItem(global::Tortenex.CrmDesktop.ViewModels.Interfaces.ILanguageInfo langInfo)
        {
            if (langInfo == null)
            {
                return null;
            }

            var flyoutItem = new MenuFlyoutItem
            {
                Text = langInfo.DisplayName,
                Command = langInfo.SelectCmd,
                CommandParameter = langInfo,
                Icon = langInfo.IsChecked
                    ? new ImageIcon
                    {
                        Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage
                        {
                            UriSource = new Uri("ms-appx:///CRMDesktopResources/Images/MediaLibrary/Checkmark.png")
                        },
                    }
                    : null,
            };
            var expandedItemStyle = Microsoft.UI.Xaml.Application.Current.Resources["LanguageTextStyle"] as Microsoft.UI.Xaml.Style;
            flyoutItem.Style = expandedItemStyle;
            return flyoutItem;
        }

        /// <summary>
        /// UserControl_OnDataContextChanged
        /// </summary>
        private void UserControl_OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            var dataContext = DataContext as global::Tortenex.CrmDesktop.ViewModels.Interfaces.IMessageTemplatesControlVM;
            if (dataContext != null)
            {
                _mtDC = dataContext;
                _isNoMessagesForDefaultLanguageChanged?.Dispose();
                _isNoMessagesForDefaultLanguageChanged = dataContext.WhenAnyValue(dc => dc.IsNoMessagesForDefaultLanguage)
                    .Where(IsNoMessagesForDefaultLanguage => IsNoMessagesForDefaultLanguage is true)
                    .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        AutoOpenLanguagesMenu();
                    });
                _isClosedDisposable?.Dispose();
                _isClosedDisposable = dataContext.WhenAnyValue(dc => dc.IsClosed)
                    .Where(x => x is true)
                    .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        AutoCloseLanguagesMenu();
                    });
            }
        }

        /// <summary>
        /// AutoOpenLanguagesMenu
        /// </summary>
        private void AutoOpenLanguagesMenu()
        {
            if (LanguageSelector.Visibility != Microsoft.UI.Xaml.Visibility.Visible)
            {
                return;
            }
            System.Threading.SynchronizationContext.Current.Post(state =>
            {
                var options = new FlyoutShowOptions
                {
                    ShowMode = FlyoutShowMode.Standard,
                };
                LanguageSelector.Flyout.ShowAt(LanguageSelector, options);
            }, null);
        }

        private void AutoCloseLanguagesMenu()
        {
            System.Threading.SynchronizationContext.Current.Post(state =>
            {
                LanguageSelector.Flyout.Hide();
            }, null);
        }
    }
}
