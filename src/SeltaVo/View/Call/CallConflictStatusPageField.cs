/*
 * Shows a conflict indicator for a call report: a warning icon when HasConflict is true and a
 * success icon when it is false. Both icons are bound to the same property through opposite
 * converters, so exactly one is visible at a time. Pressing the warning icon opens the
 * multi-channel calendar for the call's account.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.Call
{
    class CallConflictStatusPageField:TortenexPageField
    {
        /// <summary>
        /// Read from the parent page's data context on each access; null when that context is not a
        /// call report.
        /// </summary>
        internal VMCallReport CallData
        {
            get { return Parent.ParentPage.DataContext as VMCallReport; }
        }
        public CallConflictStatusPageField(DescribeFieldConfig ctrl)
            : base(ctrl)
        {
        }
        public override FrameworkElement CreateControl()
        {
            var dock = new StackPanel();
            dock.Name = "ConflictStatus";
            var img = new Image();
            img.Width = img.Height = 24.0;
            img.Source = SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-generic-warning.svg"); // Warning icon
            img.HorizontalAlignment = HorizontalAlignment.Left;
            img.VerticalAlignment = VerticalAlignment.Center;
            img.Margin = new Thickness(4, 0, 0, 0);
            // Only the warning icon reacts to pointer presses; the success icon has no handler.
            img.PointerPressed += new Microsoft.UI.Xaml.Input.PointerEventHandler(control_PointerPressed);

            var binding = new Binding();
            // The binding source is captured once here, so a later change of data context does not
            // rebind the icons.
            binding.Source = CallData;
            binding.Path = new PropertyPath("HasConflict");
            binding.Converter = new BooleanToVisibilityConverter();
            img.SetBinding(UIElement.VisibilityProperty, binding);

            dock.Children.Add(img);
            var img1 = new Image();
            img1.Width = img1.Height = 24.0;
            img1.Source = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-dea-status-yes.svg")); // Success icon
            img1.HorizontalAlignment = HorizontalAlignment.Left;
            img1.VerticalAlignment = VerticalAlignment.Center;
            img1.Margin = new Thickness(4, 0, 0, 0);

            var binding1 = new Binding();
            binding1.Source = CallData;
            binding1.Path = new PropertyPath("HasConflict");
            binding1.Converter = new InvertedBooleanToVisibilityConverter();
            img1.SetBinding(UIElement.VisibilityProperty, binding1);

            dock.Children.Add(img1);
            return dock;
        }
        private void control_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Nothing happens when the call has no account; otherwise the view model builder
            // creates a view model from the account's id, object name and object type, and that
            // view model is passed to the navigation.
            if (CallData.Account != null)
            {
                CallData.NavigationService.Navigate(
                    "MultiChannelCalendar",
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(CallData.Account.id, CallData.Account.SObjName, CallData.Account.object_type__v));
            }
        }

    }
}
