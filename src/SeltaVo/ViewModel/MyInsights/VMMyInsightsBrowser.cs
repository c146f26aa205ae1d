/*
 * Hosts a MyInsights report in a WebView2 and answers the messages the page posts back. Navigation
 * results drive IsError. Each incoming web message is checked and then handed to a new
 * RequestProcessor, built from the entry point, a translator from the service locator, the
 * report's HTML report and the current object. The processor runs the request and writes its
 * answer to the same web view. Subclasses can change the entry point and how the processor is set
 * up.
 */
using System;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Model.Log;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel.MyInsights
{
    public class VMMyInsightsBrowser : TortenexObservableObject
    {
        protected SObject _currentObject;
        protected OrderReport _htmlReport;
        private bool _isError;
        private string _reportsError;

        public WebView2 Webview { get; set; }

        public virtual EntryPoints EntryPoint { get; set; }

        public OrderReport HtmlReport
        {
            get { return _htmlReport; }
            set { _htmlReport = value; }
        }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                RaisePropertyChanged(nameof(IsError));
            }
        }

        public string ReportsError
        {
            get
            {
                // The error text is looked up once in the message catalog and then reused; the
                // literal is only the fallback.
                if (string.IsNullOrEmpty(_reportsError))
                {
                    _reportsError = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_ORDERS_REPORT_ERROR, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "No report found", new string [] {});
                }
                return _reportsError;
            }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand<CoreWebView2NavigationCompletedEventArgs>  NavigationCompletedCommand
        {
            // Each read builds a new command object around the same handler.
            get { return new CommunityToolkit.Mvvm.Input.RelayCommand<CoreWebView2NavigationCompletedEventArgs>(navigationCompleted); }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand<CoreWebView2WebMessageReceivedEventArgs> ScriptNotifyCommand
        {
            get { return new CommunityToolkit.Mvvm.Input.RelayCommand<CoreWebView2WebMessageReceivedEventArgs>(scriptNotify); }
        }

        private void navigationCompleted(CoreWebView2NavigationCompletedEventArgs args)
        {
            // A failed navigation sets IsError, and a later successful one clears it.
            IsError = !args.IsSuccess;
        }

        protected bool validateScriptNotifyRequest(CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Without a report nothing is processed, so a message that arrives before HtmlReport
            // is set is dropped.
            if (e == null || _htmlReport == null)
            {
                return false;
            }
            // Empty messages and those that RequestProcessor.IsValidRequest rejects return false.
            if (string.IsNullOrEmpty(e.TryGetWebMessageAsString()) || !RequestProcessor.IsValidRequest(e.TryGetWebMessageAsString()))
            {
                return false;
            }
            return true;
        }

        protected virtual RequestProcessor initRequestProcessor()
        {
            var translator = ServiceLocator.Current.GetInstance<ICcmTranslator>();
            var processor = new RequestProcessor(EntryPoint, translator, _htmlReport?.HTMLReport);
            processor.CurrentObject = _currentObject;
            return processor;
        }

        /// <summary>
        /// A new processor is built for each message, so no processor state carries over from one
        /// message to the next.
        /// </summary>
        protected virtual async void scriptNotify(CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (!validateScriptNotifyRequest(e))
            {
                return;
            }
            string request = e.TryGetWebMessageAsString();
            var processor = initRequestProcessor();
            await processor.RunApiRequest(request, Webview);
        }
    }
}
