/*
 * Loads suggestion records once, from the constructor, and splits them by priority into urgent and
 * normal lists that decide which of two columns is shown and how wide each is. getData queries the
 * suggestion object with the shared common where clause. It adds a no_homepage__v filter only when
 * that field is defined, then sorts each returned record into UrgentData or NormalData. Titles and
 * texts come from object metadata and the message catalog. An exception during loading is
 * swallowed, and records added before the failure stay in the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using System.Collections.ObjectModel;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;


namespace SeltaVo.ViewModel.HomePage
{
    class HPDataSuggestions : TortenexObservableObject, IHomePageVM
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        private ObservableCollection<MSuggestion> _suggestionData = new ObservableCollection<MSuggestion>();
        /// <summary>
        /// getData adds to these lists in place rather than through the setters, so no property
        /// change is raised while they fill.
        /// </summary>
        private List<MSuggestion> _urgentData = new List<MSuggestion>();
        private List<MSuggestion> _normalData = new List<MSuggestion>();
        private IHomePageWidget _hpWidget;

        #region Public Properties
        public List<MSuggestion> UrgentData
        {
            get
            {
                return _urgentData;
            }
            set
            {
                _urgentData = value;
                RaisePropertyChanged(nameof(UrgentData));
            }
        }
        public List<MSuggestion> NormalData
        {
            get
            {
                return _normalData;
            }
            set
            {
                _normalData = value;
                RaisePropertyChanged(nameof(NormalData));
            }
        }

        /// <summary>
        /// Returns Visible when the list has items and Collapsed when it is empty. It is recomputed
        /// on each read and is never notified on its own.
        /// </summary>
        public Visibility HideUrgentColumn
        {
            get
            {
                if (UrgentData.Count != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility HideNormalColumn
        {
            get
            {
                if (NormalData.Count != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Each non-empty column takes 0.5 star and an empty one takes 0 pixels. When only urgent
        /// items exist, the urgent column is the only star column and so takes all the remaining
        /// width; with both lists filled, they split it evenly.
        /// </summary>
        public GridLength UrgentColumnWidth
        {
            get
            {
                if (UrgentData.Count != 0)
                    return new GridLength(0.5, GridUnitType.Star);
                else
                    return new GridLength(0);
            }
        }
        public GridLength NormalColumnWidth
        {
            get
            {
                if (NormalData.Count != 0)
                    return new GridLength(0.5, GridUnitType.Star);
                else
                    return new GridLength(0);
            }
        }
        #endregion
        #region Public Labels

        public string LabelTitle
        {
            get
            {
                // Uses the plural label of the suggestion object, or an empty string when no
                // description is available.
                global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult descSuggestionObj = _metadataProvider.GetDescribeObjectResult("suggestion__v", null);
                if (descSuggestionObj == null)
                {
                    return string.Empty;
                }
                else
                {
                    return descSuggestionObj.LabelPlural;
                }
            }
        }
        public string LabelNone
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("HOME_SUGGESTIONS_NO_ROWS", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "No Suggestions");
            }
        }
        public string LabelPriorityNormal
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("PRIORITY_NORMAL", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Normal");
            }
        }
        public string LabelPriorityUrgent
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("PRIORITY_URGENT", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Urgent");
            }
        }
        #endregion
        #region Interface Implemented
        public IHomePageWidget HomePageWidget
        {
            get { return _hpWidget; }
            set { _hpWidget = value; }
        }
        /// <summary>
        /// Both members return fixed values, width 0 and false, whatever was loaded.
        /// </summary>
        public double SectionWidth
        {
            get { return 0; }
        }
        public bool IsAnyData
        {
            get { return false; }
        }
        #endregion
        #region Others
        public string BackName
        {
            get
            {
                // Reads the current page name from the navigation service registered in the
                // locator, cast to the concrete NavigationService type.
                return (ServiceLocator.Current.GetInstance<Service.INavigationService>() as SeltaVo.Service.NavigationService).GetCurrentPageName();
            }
        }
        #endregion

        #region Constructors
        public HPDataSuggestions()
        {
            LoadData();
        }
        #endregion

        /// <summary>
        /// If any exception occurs, _suggestionData keeps the empty collection it was initialized
        /// with.
        /// </summary>
        private void LoadData()
        {
            try
            {
                _suggestionData = getData();
            }
            catch (Exception)
            {
                
            }
        }
        private ObservableCollection<MSuggestion> getData()
        {
            var suggestionData = new ObservableCollection<MSuggestion>();


            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "suggestion__v";
            // Selects the fields that the metadata provider lists for querying suggestions.
            ds.SelectFields = _metadataProvider.GetQueryFields("suggestion__v");
            
            StringBuilder whereClause = new StringBuilder();
            whereClause.Append(RepoSuggestions.GetSuggestionsCommonQuery());

            // The homepage filter is added only when the field definition exists, so the query
            // never names a field the object lacks.
            if (_metadataProvider.GetFieldDefn("suggestion__v", "no_homepage__v", true) != null)
            {
                // "and" is added only when the common clause produced text. An empty common clause
                // gives " no_homepage__v = 'false' "; otherwise the result is the common clause
                // followed by " and no_homepage__v = 'false' ".
                if (whereClause.Length == 0)
                    whereClause.Append(" no_homepage__v = 'false' ");
                else
                    whereClause.Append(" and no_homepage__v = 'false' ");
            }

            ds.WhereClause = whereClause.ToString();
            
            ds.Execute(true);
            
            foreach (MSuggestion suggestion in ds.GetSObjects())
            {
                // Priority is matched exactly. Records with any other or a null priority go into
                // neither list, so they affect neither column.
                if (suggestion.priority__v == "urgent__v")
                {
                    UrgentData.Add(suggestion);
                }
                else if (suggestion.priority__v == "normal__v")
                {
                    NormalData.Add(suggestion);
                }
            }
            return suggestionData;
        }
    }
}
