/*
 * An InfoBar whose view-error button either runs a caller-supplied callback or opens a modal
 * listing the record errors of its data context.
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

namespace SeltaVo.View.Controls
{
    [WinRT.GeneratedBindableCustomProperty()]
    public sealed partial class ValidationErrorInfoBar
      : global::Microsoft.UI.Xaml.Controls.InfoBar
    {
        /// <summary>
        /// When set, the callback replaces the default behaviour entirely and the modal is not
        /// shown.
        /// </summary>
        public Action<ValidationErrorInfoBar>? OnViewErrorButton_Click;

        public ValidationErrorInfoBar()
        {
            InitializeComponent();
        }

        private void ViewErrorButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (OnViewErrorButton_Click != null)
            {
                OnViewErrorButton_Click(this);
                return;
            }
            var cr = DataContext as IRecordErrorSupport;

            var record = cr;
            // Nothing opens unless the DataContext implements IRecordErrorSupport and has at least
            // one error.
            if (record == null || record.RecordErrors == null || record.RecordErrors.Count <= 0)
            {
                return;
            }

            // A record errors view model is taken from the service locator, filled with this
            // record's errors and passed to the root view model's ShowModal.
            VMViewRecordErrors results = CommonServiceLocator.ServiceLocator.Current.GetInstance<VMViewRecordErrors>();
            results.UpdateRecordErrors(record.RecordErrors);
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(results);
        }
    }
}
