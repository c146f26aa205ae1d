/*
 * Prepares a report page for display by turning an OrderReport into a navigation address or an
 * error message. Init must be called before use: it stores the report, raises Title, picks the
 * current object, fills the URL token table only for page-URL reports, and then builds the
 * address. For page-URL reports, each token is substituted into the page URL in escaped form, and
 * the result is kept only if the network is up and it is an absolute http or https address. Other
 * reports get their address from HTMLReportsUtils. Subclasses can override the token table, the
 * current object and the request processor.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.UI;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using Prism.Regions;
using SeltaVo.Utils.JavaScriptHandler;

namespace SeltaVo.ViewModel.MyInsights
{
    public class VMXPageBasicPage : TortenexObservableObject
    {
        // Template tokens available for X-page
        protected const string UserIdToken = "{{userId}}";
        protected const string AccountIdToken = "{{account__v.id}}";
        protected const string AccountPlanIdToken = "{{account_plan__v.id}}";
        protected const string OrderIdToken = "{{order__v.id}}";
        protected const string InventoryMonitoringIdToken = "{{inventory_monitoring__v.id}}";
        protected const string SpeakerIdToken = "{{speaker__v.id}}";
        protected const string CallIdToken = "{{call2__v.id}}";
        protected const string ReportIdToken = "{{html_report__v.id}}";
        protected const string ReportNameToken = "{{html_report__v.name__v}}";
        protected const string PlatformToken = "{{platform}}";
        protected const string WindowsPlatformValue = "windows";

        // Hidden Query param
        protected const string UriPathToken = "{{uriPath}}";

        private System.Uri _navigationUri;
        private OrderReport _report;
        /// <summary>
        /// Maps template tokens to the values substituted into the page URL. The base fills only
        /// the user id and platform, and every other token becomes an empty string.
        /// </summary>
        protected Dictionary<string, string> PageUrlTokenDictionary = new();
        private string _errorMessage = string.Empty;

        public VMXPageBasicPage()
        {
        }

        public virtual string Title
        {
            get { return Report?.Title ?? string.Empty; }
        }

        public string ErrorTitle
        {
            get { return XPagesMessageManager.PageLoadErrorTitleMessage; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }
        
        public System.Uri NavigationUri
        {
            get { return _navigationUri; }
            private set
            {
                SetProperty(ref _navigationUri, value);
            }
        }

        public OrderReport Report
        {
            get { return _report; }
            private set
            {
                SetProperty(ref _report, value);
            }
        }

        public SObject CurrentObject { get; set; }

        public EntryPoints XPageEntryPoint { get; protected set; }

        public RelayCommand<OrderReport> OpenMyInsightTabCommand { get; set; }

        public virtual void Init(OrderReport report)
        {
            Report = report;
            // Title is derived from Report, so bindings are told to read it again after the report
            // changes.
            RaisePropertyChanged("Title");
            
            CurrentObject = GetXPageCurrentObject();

            if (Report?.HasPageUrl == true)
            {
                InitPageUrlTokenDictionary();
            }
            
            InitXPageUri();

        }

        protected virtual void InitPageUrlTokenDictionary()
        {
            // Cleared first because Dictionary.Add throws on a duplicate key, which would
            // otherwise happen on a second Init.
            PageUrlTokenDictionary.Clear();
            PageUrlTokenDictionary.Add(UserIdToken, MUser.LoginUser.id);
            PageUrlTokenDictionary.Add(PlatformToken, WindowsPlatformValue);
            PageUrlTokenDictionary.Add(AccountIdToken, string.Empty);
            PageUrlTokenDictionary.Add(AccountPlanIdToken, string.Empty);
            PageUrlTokenDictionary.Add(OrderIdToken, string.Empty);
            PageUrlTokenDictionary.Add(InventoryMonitoringIdToken, string.Empty);
            PageUrlTokenDictionary.Add(SpeakerIdToken, string.Empty);
            PageUrlTokenDictionary.Add(CallIdToken, string.Empty);
            PageUrlTokenDictionary.Add(ReportIdToken, string.Empty);
            PageUrlTokenDictionary.Add(ReportNameToken, string.Empty);
            PageUrlTokenDictionary.Add(UriPathToken, string.Empty);
        }
        
        /// <summary>
        /// Returns the report's HTML report object, first adding the logged-in user under
        /// "user__vr" when its references exist but lack that key. When References is null, the
        /// null-conditional comparison is false and nothing is added.
        /// </summary>
        protected virtual SObject GetXPageCurrentObject()
        {
            var report = Report?.HTMLReport;
            if (report != null && report.References?.ContainsKey("user__vr") == false)
            {
                report.References["user__vr"] = MUser.LoginUser;
            }
            return report;
        }

        /// <summary>
        /// Builds a new processor on every call, passing the entry point, translator, HTML report,
        /// current object and tab command.
        /// </summary>
        public virtual RequestProcessor GetRequestProcessor()
        {
            return new RequestProcessor(XPageEntryPoint,
                                        ServiceLocator.Current.GetInstance<ICcmTranslator>(),  
                                        Report?.HTMLReport)
            {
                CurrentObject = CurrentObject,
                OpenMyInsightTabCommand = OpenMyInsightTabCommand
            };
        }

        /// <summary>
        /// Each failure sets ErrorMessage, logs and returns without touching NavigationUri.
        /// </summary>
        private void InitXPageUri()
        {
            if (Report == null)
            {
                ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
                Logger.Error(nameof(InitXPageUri), $"{GetType().Name}: Report not found. Cannot load X-Page content.");
                return;
            }

            if (Report.HasPageUrl)
            {
                if (!ServiceLocator.Current.GetInstance<INetworkWrapper>().IsNetworkAvailable())
                {
                    ErrorMessage = XPagesMessageManager.NoNetworkMessage;
                    Logger.Error(nameof(InitXPageUri), $"{GetType().Name}: No network available. Cannot load X-Page URL content.");
                    return;
                }
                string pageUrl = Report.HTMLReport.page_url__v;
                // Every token is replaced by its escaped value, so an id containing a space
                // appears as %20. Tokens mapped to empty strings are simply removed from the URL.
                foreach ((string key, string value) in PageUrlTokenDictionary)
                {
                    pageUrl = pageUrl.Replace(key, Uri.EscapeDataString(value));
                }

                // Rejects relative addresses and any scheme other than http or https, even when
                // substitution produced a well-formed URI.
                if (!Uri.TryCreate(pageUrl, UriKind.Absolute, out Uri validatedPageUri)
                    || validatedPageUri.Scheme is not ("http" or "https"))
                {
                    ErrorMessage = XPagesMessageManager.InvalidPageUrlMessage;
                    Logger.Error(nameof(InitXPageUri), $"{GetType().Name}: Invalid page URL '{pageUrl}'. Cannot load X-Page URL content.");
                    return;
                }
                NavigationUri = validatedPageUri;
            }
            else
            {
                NavigationUri = HTMLReportsUtils.GetReportUri(Report, true);
            }
        }
    }
}
