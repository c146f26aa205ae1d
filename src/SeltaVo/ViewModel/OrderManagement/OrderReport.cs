/*
 * Exposes one stored HTML report for binding. Setting HTMLReport also raises change notifications
 * for Title and SourceData, because both are computed from it. SourceData is a relative path built
 * from the current user identifier, the reports folder name and the report id; for identifier U,
 * folder F and id R it is vod/U/F/R/index.html.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// Wrapper for an HTML report suitable for viewing in a WebBrowser.
    /// Note that we do not show the title, we rely on the TabBar to give the "title" to the page.
    /// </summary>
    public class OrderReport : TortenexObservableObject
    {
        private ICommonFolderPathProvider _commonFolderPathProvider;

        private ICommonFolderPathProvider CommonFolderPathProvider
        {
            // Resolved from the service locator on first use and then kept.
            get { return _commonFolderPathProvider ?? (_commonFolderPathProvider = ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>()); }
        }

        private MHTMLReport _report;

        private const string URIFORMAT = @"vod/{0}/{1}/{2}/index.html";

        public OrderReport() { }
        public OrderReport(MHTMLReport report)
        {
            HTMLReport = report;
        }

        public MHTMLReport HTMLReport
        {
            get { return _report; }
            set
            {
                // Assigning the same instance raises no notifications.
                if (_report != value)
                {
                    _report = value;
                    RaisePropertyChanged("HTMLReport");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("SourceData");
                }
            }
        }

        public string Title
        {
            // Empty rather than null when there is no report or no translated tab name.
            get { return _report?.TranslatedTabName ?? string.Empty; }
        }

        public bool HasPageUrl
        {
            get { return _report != null && _report.page_url__v.IsSomething(true); }
        }

        public string SourceData
        {
            get
            {
                if (_report == null) return null;
                
                return string.Format(URIFORMAT, CommonFolderPathProvider.UserIdentifier, CommonFolderPathProvider.HtmlReportsFolderName, _report.id);
            }
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
