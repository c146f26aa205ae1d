/*
 * An error pill that wraps a popup. IsOpen forwards to the popup, ResizeGrid stretches the popup's
 * grid to the window width, and a tap opens a modal with the record errors of a VMBase data
 * context.
 */
using System;
using System.CodeDom.Compiler;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using WinRT;
using Windows.System;

namespace SeltaVo.View.Controls
{
    [WinRT.GeneratedBindableCustomProperty()]
    public sealed partial class ValidationErrorPill
      : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        public ValidationErrorPill()
        {
            InitializeComponent();
            //must set XamlRoot to something or popup crashes when displayed in WinUI3
            popup.XamlRoot = App.XamlRoot; 
        }

        /// <summary>
        /// Passes straight through to the popup, so the control keeps no open state of its own.
        /// </summary>
        public bool IsOpen
        {
            get => popup.IsOpen;
            set => popup.IsOpen = value;
        }

        /// <summary>
        /// Width is applied only when this is called, so a later window size change takes effect
        /// only after another call.
        /// </summary>
        public void ResizeGrid()
        {
            PopupGrid.Width = App.Window.Bounds.Width;
        }

        private void popup_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Taps are ignored unless the DataContext is a VMBase with at least one record error.
            if (DataContext is not VMBase vm || vm.RecordErrors == null || vm.RecordErrors.Count <= 0)
                return;

            // The errors view model is filled from the data context and shown through the root
            // view model's ShowModal.
            VMViewRecordErrors results = CommonServiceLocator.ServiceLocator.Current.GetInstance<VMViewRecordErrors>();
            results.UpdateRecordErrors(vm.RecordErrors);
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(results);
        }
    }
}
