/*
 * Creates icon-plus-text buttons whose icon can spin while a sync is running. A single static
 * RotateAnimationHelper follows the auto-sync status events and starts or stops rotation on each
 * change, so only the icon from the most recent rotating button is animated. CleanUp detaches the
 * status handler and drops the helper.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using SeltaVo.View.Converter;
using SeltaVo.Sync;
using SeltaVo.Logging;
using SeltaVo.View.Controls;
using SeltaVo.Service;
using SeltaVo.Settings;
using CommonServiceLocator;

namespace SeltaVo.View.Utility
{
    public class ButtonHelper
    {
        /// <summary>
        /// Shared by every rotating button; each new rotating content replaces it.
        /// </summary>
        private static RotateAnimationHelper _rotateAnimationHelper;

        public static StackPanel CreateIconButtonContent(string text, string iconUri, bool rotateIconWhenSync = false)
        {
            StackPanel panel = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Horizontal
            };

            // The cache is tried first, and a new source is made from the URI only on a miss. A
            // null URI gives an icon with no source.
            SvgImageSource iconSource = iconUri != null ? SvgImageSourceCache.GetSvgImageSource(iconUri) : null;
            if (iconSource == null && iconUri != null)
            {
                iconSource = new SvgImageSource(new Uri(iconUri));
            }

            Image icon = new Image()
            {
                Height = 28,
                Source = iconSource,
                VerticalAlignment = VerticalAlignment.Center
            };

            if (rotateIconWhenSync)
            {
                // The rotation animates PlaneProjection.RotationZ, so the projection has to exist
                // before the helper can animate it.
                PlaneProjection projection = new PlaneProjection();
                icon.Projection = projection;

                _rotateAnimationHelper = new RotateAnimationHelper(icon);

                // Removing before adding keeps exactly one subscription, however many rotating
                // buttons are created.
                AutoSyncStatusManager.Instance.StatusChanged -= AutoSyncStatusManager_Instance_StatusChanged;
                AutoSyncStatusManager.Instance.StatusChanged += AutoSyncStatusManager_Instance_StatusChanged;
            }

            TextBlock textblock = new TextBlock()
            {
                Text = text,
                Margin = new Thickness(20, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            panel.Children.Add(icon);
            panel.Children.Add(textblock);

            // Status events only report later changes, so a sync already under way is picked up
            // here.
            if (SeltaVo.Sync.CommFunc.IsSyncing && rotateIconWhenSync)
            {
                _rotateAnimationHelper.BeginRotate();
            }

            return panel;
        }

        /// <summary>
        /// Ignored until a rotating button has been created, and again after CleanUp.
        /// </summary>
        public static void AutoSyncStatusManager_Instance_StatusChanged(object sender, AutoSyncStatusChangedEventArgs e)
        {
            if (_rotateAnimationHelper == null)
            {
                return;
            }
            if (SeltaVo.Sync.CommFunc.IsSyncing)
            {
                _rotateAnimationHelper.BeginRotate();
            }
            else
            {
                _rotateAnimationHelper.StopRotate();
            }
        }

        /// <summary>
        /// commandPath is bound one way against the button's data context, so the command comes
        /// from whatever view model the button ends up under.
        /// </summary>
        public static Button CreateIconButton(string text, string iconUri, string commandPath, bool rotateIconWhenSync = false)
        {
            Button button = new Button()
            {
                Content = CreateIconButtonContent(text, iconUri, rotateIconWhenSync),
                Style = Application.Current.Resources["SunriseButtonBaseStyle"] as Style
            };

            // set control name for automation
            AutomationProperties.SetName(button, text);

            Binding binding = new Binding { Path = new PropertyPath(commandPath), Mode = BindingMode.OneWay };
            button.SetBinding(Button.CommandProperty, binding);

            return button;
        }

        public static void CleanUp()
        {
            AutoSyncStatusManager.Instance.StatusChanged -= AutoSyncStatusManager_Instance_StatusChanged;
            _rotateAnimationHelper = null;
        }
    }
}
