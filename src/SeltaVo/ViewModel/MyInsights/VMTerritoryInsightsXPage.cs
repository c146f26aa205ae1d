/*
 * Backs the Territory Insights XPage and the home-page MyInsights area. The territory_insights__v
 * reports are loaded once into a static cache shared by all instances, and HasReports remembers
 * whether any exist until ClearReportCache resets both. Init falls back to the saved default
 * report or the first cached one, then saves its choice as the option. The default-view and
 * home-page helpers query the report service on each call instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Model.Log;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel.MyInsights;

internal class VMTerritoryInsightsXPage : VMXPageBasicPage
{
	private IRepoHTMLReportsService _repoHTMLReportsService;

	private IHomeMyInsightsSunrisebar _homePageSunrisebar;

	private IHomeMyInsightsTitlebarBase _homePageTitlebar;

	private string _title;

	private string _reportsError;

	private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

	public IHomeMyInsightsSunrisebar HomePageSunrisebar
	{
		get
		{
			// Created on first access and reused afterwards; the titlebar works the same way.
			return _homePageSunrisebar ?? (_homePageSunrisebar = new VMHomeMyInsightsSunrisebarBase());
		}
	}

	public IHomeMyInsightsTitlebarBase HomePageTitlebar
	{
		get
		{
			return _homePageTitlebar ?? (_homePageTitlebar = new VMHomeMyInsightsTitlebarBase());
		}
	}

	private static List<OrderReport> _staticReports = new List<OrderReport>();

	public static List<OrderReport> StaticReports => _staticReports;

	public string Title
	{
		get
		{
			if (string.IsNullOrEmpty(_title))
			{
				Title = Settings.MessageManager.getMessageCatalogWithDefault("MYINSIGHTS", Settings.MessageCatalogConstants.MSG_CAT_FIELD_REPORTING, "MyInsights");
			}
			return _title;
		}
		set
		{
			_title = value;
			RaisePropertyChanged("Title");
		}
	}

	public string ReportsError
	{
		get
		{
			if (string.IsNullOrEmpty(_reportsError))
			{
				_reportsError = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_HTML_PAGE_ERROR, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "No page found");
			}
			return _reportsError;
		}
	}

	public VMTerritoryInsightsXPage()
	{
		_repoHTMLReportsService = new RepoHTMLReportsService();
		// Reading HomePageSunrisebar here creates the sunrisebar view model, whose report command
		// becomes this page's tab command.
		OpenMyInsightTabCommand = HomePageSunrisebar.CommandMyInsightReport;
		XPageEntryPoint = Utils.JavaScriptHandler.EntryPoints.Territory_Insights;
	}

	/// <summary>
	/// The given service is used only by the default-view and home-page helpers; the static report
	/// cache does not use it.
	/// </summary>
	public VMTerritoryInsightsXPage(IRepoHTMLReportsService repoHTMLReportsService)
	{
		_repoHTMLReportsService = repoHTMLReportsService;
		OpenMyInsightTabCommand = HomePageSunrisebar.CommandMyInsightReport;
		XPageEntryPoint = Utils.JavaScriptHandler.EntryPoints.Territory_Insights;
	}

	public static bool IsMyInsightsCustomReportsEnabled()
	{
		IMetadataProvider metadataProvider = MetadataProvider;
		// True only when html_report__v is described, either record type is active, and the cache
		// holds reports; because HasReports counts only territory_insights__v reports, an active
		// default type alone is not enough.
		if (metadataProvider.GetDescribeObjectResult("html_report__v") != null && (metadataProvider.GetObjectTypeByApiName(HTMLReportTypes.territory_insights__v.ToString(), "html_report__v", ObjectTypeFilter.ReturnOnlyActive) != null || metadataProvider.GetObjectTypeByApiName(HTMLReportTypes.territory_insights_default__v.ToString(), "html_report__v", ObjectTypeFilter.ReturnOnlyActive) != null))
		{
			return HasReports;
		}
		return false;
	}

	private static bool? _hasReports = null;

	public static void ClearReportCache()
	{
		_staticReports.Clear();
		_hasReports = null;
	}

	private static void fetchReports()
	{
		// Runs only while the cache is empty; an exception is logged and swallowed, and any
		// reports added before it are kept.
		if (_staticReports.Count == 0)
		{
			try
			{
				foreach (MHTMLReport report in HTMLReportsUtils.SortByXPageOrder(RepoHTMLReports.GetReportsForType(HTMLReportTypes.territory_insights__v)).ToList())
				{
					_staticReports.Add(new OrderReport(report));
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException("fetchReports", ex);
			}
		}
	}

	public static bool HasReports
	{
		get
		{
			if (!_hasReports.HasValue)
			{
				fetchReports();
				// The answer is remembered, so an empty or failed load stays false until
				// ClearReportCache.
				_hasReports = _staticReports.Count > 0;
			}
			return _hasReports.Value;
		}
	}

	public override void Init(OrderReport report)
	{
		OrderReport orderReport = report;
		if (orderReport == null)
		{
			if (!HasReports)
			{
				ErrorMessage = Localization.XPagesMessageManager.PageMisconfiguredMessage;
				return;
			}
			string reportId = Settings.TortenexOptions.getVodOption(Settings.TortenexOptions.DEFAULTMYINSIGHTSHTMLREPORT);
			// The saved default id picks the matching cached report, otherwise the first one; e.g.
			// a saved id that matches nothing falls back to the first report in XPage order.
			orderReport = ((!string.IsNullOrEmpty(reportId)) ? _staticReports.FirstOrDefault((OrderReport x) => x.HTMLReport.id == reportId, _staticReports.ElementAtOrDefault(0)) : _staticReports.ElementAtOrDefault(0));
		}
		Settings.TortenexOptions.updateVodOption(Settings.TortenexOptions.DEFAULTMYINSIGHTSHTMLREPORT, orderReport?.HTMLReport?.id);
		if (orderReport == null)
		{
			ErrorMessage = Localization.XPagesMessageManager.PageMisconfiguredMessage;
		}
		else
		{
			base.Init(orderReport);
		}
	}

	public bool IsHomePageDefaultViewEnabled()
	{
		// True only when the service returns at least one territory_insights_default__v report; a
		// null service or null list gives false.
		List<MHTMLReport> reportsForType = _repoHTMLReportsService?.GetReportsForType(HTMLReportTypes.territory_insights_default__v);
		if (reportsForType != null)
		{
			return reportsForType.Count > 0;
		}
		return false;
	}

	public MHTMLReport GetTerritoryInsightsDefaultReport()
	{
		return _repoHTMLReportsService?.GetReportsForType(HTMLReportTypes.territory_insights_default__v).OrderByDescending((MHTMLReport x) => x.modified_date__v).FirstOrDefault();
	}

	public List<MHTMLReport> GetTerritoryInsightsDefaultReports()
	{
		return HTMLReportsUtils.SortByXPageOrder(_repoHTMLReportsService?.GetReportsForType(HTMLReportTypes.territory_insights_default__v)).ToList();
	}

	public MHTMLReport GetHomePageSelectedReport()
	{
		// Default reports are searched before regular ones for the saved home-page id, giving the
		// first match or null.
		string selectedItem = Settings.TortenexOptions.getVodOption(Settings.TortenexOptions.HOMEPAGESELECTEDITEM);
		if (string.IsNullOrEmpty(selectedItem))
		{
			return null;
		}
		return _repoHTMLReportsService.GetReportsForType(HTMLReportTypes.territory_insights_default__v).Concat(_repoHTMLReportsService.GetReportsForType(HTMLReportTypes.territory_insights__v)).FirstOrDefault((MHTMLReport x) => x.id.Equals(selectedItem));
	}
}
