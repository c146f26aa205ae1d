/*
 * Closes an open flyout when triggered from a XAML interaction, and always returns null.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Xaml.Interactivity;
using System.Collections.Generic;

namespace SeltaVo.View.Behaviors
{
    public class CloseFlyoutAction : DependencyObject, IAction
    {
        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register(
            nameof(TargetObject), typeof(Control), typeof(CloseFlyoutAction), new PropertyMetadata(null));

        public object Execute(object sender, object parameter)
        {
            // An explicit TargetObject wins; otherwise the sender is used if it is a Control, and
            // nothing happens when there is no control or it has no XamlRoot.
            Control target = TargetObject ?? sender as Control;
            if (target != null && target.XamlRoot != null)
            {
                IReadOnlyList<Popup> popups = VisualTreeHelper.GetOpenPopupsForXamlRoot(target.XamlRoot);
                if (popups != null)
                {
                    foreach (Popup popup in popups)
                    {
                        // Only the first open popup whose child is a FlyoutPresenter is closed;
                        // other popups in the same root stay open.
                        if (popup.Child is FlyoutPresenter)
                        {
                            popup.IsOpen = false;
                            break;
                        }
                    }
                }
            }

            return null;
        }

        public Control TargetObject
        {
            get { return (Control)GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }
    }
}
