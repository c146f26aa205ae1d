/*
 * Code-behind for a remote signature page. On navigation it takes its view model from the
 * navigation parameter, makes it the DataContext, and creates a modal control bound to the view
 * model's VmTortenexModalControl. When the view model is a VMMIRemoteSignaturePage, changes to its
 * SignatureStatus start or stop two spinner storyboards, and this handler starts at most one of
 * them. Navigating away tears down the modal, and the Unloaded handler detaches handlers and calls
 * the view model's Unload. The signee tooltip holds the name only while its text block trims it.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.View.Call;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.MedicalInquiry;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// MI Remote Signature Page View.
    /// </summary>
    public sealed partial class MIRemoteSignaturePage
    {
        private VMMISignaturePage _vm;
        private VMCallReport _vmCallReport;
        private TortenexFlyout _graphicPickList;
        private Popup swapSigneePopup;
        private Popup selectShipToPopup;
        private TortenexModalControl _tortenexModal;
        private CallSignaturePageResult _CallSignaturePageResult;


        public MIRemoteSignaturePage()
        {
            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // If the parameter is not a VMMISignaturePage, the cast gives null, so the DataContext
            // and the binding source below are null.
            _vm = e.Parameter as VMMISignaturePage;
            DataContext = _vm;

            _tortenexModal = new TortenexModalControl();
            // The modal takes its DataContext from the page view model's VmTortenexModalControl
            // through a binding, so replacing that property updates the modal.
            _tortenexModal.SetBinding(DataContextProperty, new Binding()
            {
                Path = new PropertyPath("VmTortenexModalControl"),
                Source = _vm
            });

            // This subscription is made only for the remote subtype, and Page_Unloaded removes it.
            if (_vm is VMMIRemoteSignaturePage vmMIRSP)
            {
                vmMIRSP.PropertyChanged += StartStopStoryboards;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Checking for null and then clearing the field makes a later navigation away skip the
            // teardown.
            if (_tortenexModal != null)
            {
                _tortenexModal.Teardown();
                _tortenexModal = null;
            }
        }

        private void StartStopStoryboards(object sender, PropertyChangedEventArgs e)
        {
            if (_vm is VMMIRemoteSignaturePage vm && e.PropertyName == "SignatureStatus")
            {
                // Both storyboards stop first, so any status other than Connecting or InProgress
                // leaves no spinner running.
                ConnectingSpinnerStoryboard.Stop();
                RequestSpinnerStoryboard.Stop();
                if (vm.SignatureStatus == VMRemoteSignaturePage.SignatureCaptureStatus.Connecting)
                {
                    ConnectingSpinnerStoryboard.Begin();
                }
                else if (vm.SignatureStatus == VMRemoteSignaturePage.SignatureCaptureStatus.InProgress)
                {
                    RequestSpinnerStoryboard.Begin();
                }
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the view model is not the remote subtype, the next line throws and the catch
                // logs it. The Unload call and the removal of this handler are then skipped.
                TextBlockSignee.IsTextTrimmedChanged -= SigneeTextBlock_IsTextTrimmedChanged;
                (_vm as VMMIRemoteSignaturePage).PropertyChanged -= StartStopStoryboards;
                (_vm as VMMIRemoteSignaturePage).Unload();
                this.Unloaded -= Page_Unloaded;
            }
            catch (Exception ex)
            {
                Logger.WriteException("RemoteSignaturePage Unloaded", ex);
            }
        }


        private void SigneeTextBlock_IsTextTrimmedChanged(TextBlock textBlock, IsTextTrimmedChangedEventArgs args)
        {
            if (textBlock != null)
            {
                // While the name is trimmed, the tooltip carries the full SigneeName; otherwise it
                // is cleared to null.
                if (textBlock.IsTextTrimmed)
                {
                    (_vm as VMMIRemoteSignaturePage).SigneeNameTooltip = (_vm as VMMIRemoteSignaturePage).SigneeName;
                }
                else
                {
                    (_vm as VMMIRemoteSignaturePage).SigneeNameTooltip = null;
                }
            }
        }
    }
}
